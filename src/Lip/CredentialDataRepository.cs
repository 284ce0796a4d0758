using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UniRx;

namespace Lip
{
    public class CredentialData
    {
        public string Identify { get; set; }
        public long? CustomerID { get; set; }
        public string Nicname { get; set; }
    }

    /// <summary>
    /// The signed-in user persists to a file named "credential"; a blank Identify means logged out.
    /// </summary>
    public class CredentialDataRepository : DataRepository<CredentialData>
    {
        public CredentialDataRepository()
        {
        }

        protected override string fileName
        {
            get
            {
                return "credential";
            }
        }

        protected override CredentialData defaultData
        {
            get
            {
                return new CredentialData();
            }
        }

        public static CredentialDataRepository Instance { get; } = new CredentialDataRepository();

        public static string Identify
        {
            get
            {
                return Instance.Value.Identify;
            }
        }

        public static bool IsLoggedIn
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Identify);
            }
        }

        /// <summary>
        /// Stores the identify, then runs auto-login and the key sync; errors pass to the caller.
        /// </summary>
        public static IObservable<bool> LoginAs(string identify)
        {
            Instance.Store(new CredentialData { Identify = identify });
            return login();
        }

        /// <summary>
        /// Always completes with one value: false when logged out or on any failure, and a NoAuth
        /// answer also logs out.
        /// </summary>
        public static IObservable<bool> TryAutoLogin()
        {
            if (!IsLoggedIn)
            {
                return Observable.Return(false);
            }
            return login()
                .Catch((RestUnauthorizedException ex) =>
                {
                    ex.Warn();
                    Logout();
                    return Observable.Return(false);
                })
                .Catch((Exception ex) =>
                {
                    ex.Warn();
                    return Observable.Return(false);
                });
        }

        static IObservable<bool> login()
        {
            return AutoLogin.RequestAsync()
                .ContinueWith(res =>
                {
                    Instance.Store(new CredentialData
                    {
                        Identify = res.Content.Identify,
                        CustomerID = res.Content.CustomerID,
                        Nicname = res.Content.Nicname,
                    });
                    return ContentKeysDataRepository.SyncFromServer();
                })
                .Select(_ => true);
        }

        /// <summary>
        /// The credential and the content keys are both cleared before this returns.
        /// </summary>
        public static Task Logout()
        {
            Instance.Clear();
            ContentKeysDataRepository.Instance.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// For an IV, an AES-128-CBC decryptor whose key is the first 16 bytes of SHA-256 of the
        /// UTF-8 Identify.
        /// </summary>
        public static Func<byte[], ICryptoTransform> GetDecryptor()
        {
            byte[] key;
            using (var sha = SHA256.Create())
            {
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(Identify ?? string.Empty)).Take(16).ToArray();
            }
            return iv =>
            {
                using (var aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    return aes.CreateDecryptor(key, iv);
                }
            };
        }
    }
}
