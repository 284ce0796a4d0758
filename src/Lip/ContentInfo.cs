using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Lip
{
    /// <summary>
    /// The server's description of one chapter number; Number is ContentNumber * 10 + ChapterNumber,
    /// e.g. 10 for the trial and 11 to 14 for the chapters of story 1.
    /// </summary>
    public class ContentInfo
    {
        const float MegaByte = 1024 * 1024;

        public int Number { get; set; }
        public Item Data { get; set; }
        public Item Illust { get; set; }
        public Item Sound { get; set; }
        public Item Vr { get; set; }
        public Item Asset { get; set; }

        [JsonIgnore]
        public bool IsIllustDownloaded => Illust.IsDownloaded;

        [JsonIgnore]
        public bool IsSoundDownloaded => Sound.IsDownloaded;

        /// <summary>
        /// VR is downloaded together with its asset, unless the asset has no ID.
        /// </summary>
        [JsonIgnore]
        public bool IsVrDownloaded => Vr.IsDownloaded && (string.IsNullOrWhiteSpace(Asset.ContentID) || Asset.IsDownloaded);

        [JsonIgnore]
        public float IllustDownloadSizeMB => Illust.Size / MegaByte;

        [JsonIgnore]
        public float SoundDownloadSizeMB => Sound.Size / MegaByte;

        [JsonIgnore]
        public float VrDownloadSizeMB => (Vr.Size + Asset.Size) / MegaByte;

        public class Item
        {
            public string ContentID { get; set; }
            public long Size { get; set; }
            public List<string> Files { get; set; }

            /// <summary>
            /// The file URL of this item's download folder, with a trailing slash.
            /// </summary>
            [JsonIgnore]
            public string BasePath => DeviceInfoService.GetContentUrl(ContentID) + "/";

            /// <summary>
            /// True only when every listed file is complete in the download folder; a blank ID is never
            /// downloaded.
            /// </summary>
            [JsonIgnore]
            public bool IsDownloaded => !string.IsNullOrWhiteSpace(ContentID) &&
                (Files ?? new List<string>()).All(f => File.Exists(Path.Combine(DeviceInfoService.ContentsPath, ContentID, f)));
        }
    }
}
