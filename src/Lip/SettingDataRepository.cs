/*
 * Binds SettingData to a file named settings under the data folder; a missing or unreadable file
 * yields a fresh SettingData with both flags false and version 0.
 */
namespace Lip
{
    public class SettingDataRepository : DataRepository<SettingData>
    {
        public SettingDataRepository()
        {
        }

        protected override string fileName
        {
            get
            {
                return "settings";
            }
        }

        protected override SettingData defaultData
        {
            get
            {
                return new SettingData();
            }
        }

        /// <summary>
        /// The one shared instance, which SettingData.SetBool saves through.
        /// </summary>
        public static SettingDataRepository Instance { get; } = new SettingDataRepository();
    }
}
