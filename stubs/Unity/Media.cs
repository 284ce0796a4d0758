// Stand-in for Unity's media, asset bundles and web requests (real HTTP); nothing is rendered or heard.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    static class Http
    {
        public static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false });

        public static async Task<byte[]> GetBytes(string url, System.Collections.Generic.IDictionary<string, string> headers = null)
        {
            var uri = new Uri(url);
            if (uri.IsFile) return await File.ReadAllBytesAsync(uri.LocalPath);
            using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                foreach (var h in headers ?? new System.Collections.Generic.Dictionary<string, string>())
                    request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var response = await Client.SendAsync(request))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
        }
    }

    public class Material : Object { }

    public class MeshRenderer : Component
    {
        public Material[] materials { get; set; } = new Material[0];
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float time { get; set; }

        public void Play() { }

        public void Pause() { }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>An asset bundle's bytes are read as a zip whose entry names are the asset names.</summary>
    public class AssetBundle : Object
    {
        ZipArchive archive;

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || binary.Length == 0) return null;
            try
            {
                return new AssetBundle { archive = new ZipArchive(new MemoryStream(binary)) };
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        /// <summary>
        /// Empty here; Unity unloads every loaded bundle.
        /// </summary>
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            var entry = archive.Entries.FirstOrDefault(e => e.FullName == name);
            // Any matching entry comes back as an AudioClip whatever it holds, and done at once,
            // unlike Unity, which loads the stored asset's own type.
            return new AssetBundleRequest { asset = entry == null ? null : new AudioClip { name = name }, isDone = true };
        }
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        public Object playableAsset { get; set; }
        public double time { get; set; }

        /// <summary>
        /// Empty here, so time changes only when set, unlike Unity, where a playing director
        /// advances it.
        /// </summary>
        public void Play() { }

        public void Pause() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { }

    public class DownloadHandlerFile : DownloadHandler
    {
        internal readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>A real HTTP GET whose body goes to the download handler's file.</summary>
    public class UnityWebRequest
    {
        public const string kHttpVerbGET = "GET";
        readonly string url;
        readonly System.Collections.Generic.Dictionary<string, string> headers = new System.Collections.Generic.Dictionary<string, string>();
        readonly UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
        volatile string failure;

        /// <summary>
        /// The method is ignored: SendWebRequest always does a GET.
        /// </summary>
        public UnityWebRequest(string url, string method)
        {
            this.url = url;
        }

        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => operation.isDone;
        public string error => failure;

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(async () =>
            {
                try
                {
                    var data = await Http.GetBytes(url, headers);
                    if (downloadHandler is DownloadHandlerFile file) await File.WriteAllBytesAsync(file.path, data);
                }
                catch (Exception e)
                {
                    failure = e.Message;
                }
                operation.isDone = true;
            });
            return operation;
        }
    }
}
