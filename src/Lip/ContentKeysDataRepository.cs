using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UniRx;

namespace Lip
{
    public class ContentKeysData
    {
        public List<AutoLogin.ContentKey> Keys { get; set; }
    }

    /// <summary>
    /// The content keys persist to a file named "contentkeys". A stored key is the right to play its
    /// content, and only the server's answer in SyncFromServer stores one.
    /// </summary>
    public class ContentKeysDataRepository : DataRepository<ContentKeysData>
    {
        public ContentKeysDataRepository()
        {
        }

        protected override string fileName
        {
            get
            {
                return "contentkeys";
            }
        }

        protected override ContentKeysData defaultData
        {
            get
            {
                return new ContentKeysData();
            }
        }

        public static ContentKeysDataRepository Instance { get; } = new ContentKeysDataRepository();

        /// <summary>
        /// Replaces the stored keys with the server's list and emits the stored data once.
        /// </summary>
        public static IObservable<ContentKeysData> SyncFromServer()
        {
            return GetContentKeys.GetContentKeys.RequestAsync().Select(res =>
            {
                Instance.Store(new ContentKeysData { Keys = res.Content.Keys });
                return Instance.Value;
            });
        }

        static AutoLogin.ContentKey find(string contentID)
        {
            return Instance.Value.Keys?.FirstOrDefault(k => k.ContentID == contentID && !string.IsNullOrWhiteSpace(k.key));
        }

        public static bool HasKey(string contentID)
        {
            return find(contentID) != null;
        }

        /// <summary>
        /// The stored key is hex of a 16-byte IV followed by the encrypted raw key, which the decryptor
        /// made for that IV opens; null when there is no key.
        /// </summary>
        public static byte[] GetRawKey(string contentID, Func<byte[], ICryptoTransform> decryptor)
        {
            var key = find(contentID);
            if (key == null)
            {
                return null;
            }
            var data = key.key.FromHex();
            using (var transform = decryptor(data.Take(16).ToArray()))
            {
                return transform.TransformFinalBlock(data, 16, data.Length - 16);
            }
        }
    }
}
