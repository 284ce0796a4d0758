/*
 * Holds the user's settings, which SettingDataRepository stores as JSON. GetBool and SetBool reach
 * the two flags by property name, and each accepted SetBool writes the whole object to the
 * settings file at once.
 */
namespace Lip
{
    public class SettingData
    {
        public SettingData()
        {
        }

        public bool AllowAirStreaming { get; set; }

        public bool AllowAirDownload { get; set; }

        public long AgreedLicenseVersion { get; set; }

        /// <summary>
        /// Unknown names, AgreedLicenseVersion included, read as false.
        /// </summary>
        public bool GetBool(string field)
        {
            switch (field)
            {
                case nameof(AllowAirStreaming):
                    return AllowAirStreaming;
                case nameof(AllowAirDownload):
                    return AllowAirDownload;
                default:
                    return false;
            }
        }

        public void SetBool(string field, bool value)
        {
            switch (field)
            {
                case nameof(AllowAirStreaming):
                    AllowAirStreaming = value;
                    break;
                case nameof(AllowAirDownload):
                    AllowAirDownload = value;
                    break;
                default:
                    // Unknown names change nothing and skip the save.
                    return;
            }
            SettingDataRepository.Instance.Store(this);
        }
    }
}
