using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Lip
{
    public class ContentInfoData
    {
        public List<ContentInfo> Contents { get; set; }
    }

    /// <summary>
    /// The catalogue persists to a file named "contentinfo", so the menu can open offline.
    /// </summary>
    public class ContentInfoRepository : DataRepository<ContentInfoData>
    {
        public ContentInfoRepository()
        {
        }

        protected override string fileName
        {
            get
            {
                return "contentinfo";
            }
        }

        protected override ContentInfoData defaultData
        {
            get
            {
                return new ContentInfoData();
            }
        }

        public static ContentInfoRepository Instance { get; } = new ContentInfoRepository();

        /// <summary>
        /// Fetches the catalogue, stores it, and emits the stored data once.
        /// </summary>
        public static IObservable<ContentInfoData> SyncFromServer()
        {
            return GetContentInfo.RequestAsync().Select(res =>
            {
                Instance.Store(new ContentInfoData { Contents = res.Content.Contents });
                return Instance.Value;
            });
        }

        public static ContentInfo GetContent(int number)
        {
            return Instance.Value.Contents?.FirstOrDefault(c => c.Number == number);
        }

        public static string GetContentID(int number)
        {
            return GetContent(number)?.Data?.ContentID;
        }
    }
}
