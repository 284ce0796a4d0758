/*
 * Answers device and storage questions for an Android Unity app by calling Java APIs through
 * AndroidJavaClass and AndroidJavaObject, each disposed by a using block. The three directory
 * paths are looked up on first access and kept in static fields once found. The device ID and app
 * version are queried anew on every read. Content URLs point into the external contents folder,
 * and streaming-asset URLs point into the assets inside the app package.
 */
using System.IO;
using UnityEngine;

namespace Lip
{
    public class DeviceInfoService
    {
        static string contentsPath;
        static string dataPath;
        static string drmHomePath = null;

        public DeviceInfoService()
        {
        }

        public static string DeviceID
        {
            get
            {
                return getDeviceID();
            }
        }

        public static string AppVersion
        {
            get
            {
                return getAppVersion();
            }
        }

        public static string DrmHomePath
        {
            get
            {
                // The ?? keeps the first lookup, so later reads return the stored string.
                return drmHomePath = drmHomePath ?? getInternalDirectory("wasabi");
            }
        }

        public static string ContentsPath
        {
            get
            {
                return contentsPath = contentsPath ?? getExternalDirectory("contents");
            }
        }

        public static string DataPath
        {
            get
            {
                return dataPath = dataPath ?? getInternalDirectory("data");
            }
        }

        public static string GetContentUrl(string filename)
        {
            return $"file://{Path.Combine(ContentsPath, filename)}";
        }

        public static string GetStreamingAssetUrl(string filename)
        {
            // On Android, Application.dataPath is the package file's path, so this addresses an
            // entry inside the package through a jar: URL.
            return $"jar:file://{Application.dataPath}!/assets/{filename}";
        }

        static string getDeviceID()
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var contentResolver = activity.Call<AndroidJavaObject>("getContentResolver"))
            using (var secure = new AndroidJavaClass("android.provider.Settings$Secure"))
            {
                // Reads the android_id value of Settings.Secure through the activity's content
                // resolver.
                return secure.CallStatic<string>("getString", contentResolver, "android_id");
            }
        }

        static string getAppVersion()
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var context = activity.Call<AndroidJavaObject>("getApplicationContext"))
            using (var packageManager = context.Call<AndroidJavaObject>("getPackageManager"))
            using (var packageManagerClass = new AndroidJavaClass("android.content.pm.PackageManager"))
            {
                // getActivities
                var pkg = context.Call<string>("getPackageName");
                // The GET_ACTIVITIES flag is read from the Java class rather than written as a
                // number; versionCode is returned as a decimal string.
                var getActivities = packageManagerClass.GetStatic<int>("GET_ACTIVITIES");
                using (var info = packageManager.Call<AndroidJavaObject>("getPackageInfo", pkg, getActivities))
                {
                    return info.Get<int>("versionCode").ToString();
                }
            }
        }

        static string getInternalDirectory(string folderName)
        {
            // getDir with mode 0 (private) returns the app's internal directory of that name,
            // creating it if needed; the canonical path resolves any links.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var dir = activity.Call<AndroidJavaObject>("getDir", folderName, 0))
            {
                return dir.Call<string>("getCanonicalPath");
            }
        }

        static string getExternalDirectory(string folderName)
        {
            string folderPath = Path.Combine(Application.persistentDataPath, folderName);
            // Each object[] { null } passes one null argument to the Java method; a bare null
            // would be taken as the argument array itself.
            using (var arr = new AndroidJavaClass("java.lang.reflect.Array"))
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var ext = activity.Call<AndroidJavaObject>("getExternalFilesDir", new object[] { null }))
            using (var exts = activity.Call<AndroidJavaObject>("getExternalFilesDirs", new object[] { null }))
            {
                var primaryPath = ext.Call<string>("getCanonicalPath");
                folderPath = Path.Combine(primaryPath, folderName);
                // Prefers another external storage root. The loop takes the first entry of
                // getExternalFilesDirs that is neither blank nor the primary path, such as a
                // removable card listed second. Null entries are skipped by ?., and if none
                // qualifies the primary path stays.
                int len = arr.CallStatic<int>("getLength", exts);
                for (int i = 0; i < len; i++)
                {
                    var otherPath = arr.CallStatic<AndroidJavaObject>("get", exts, i)?.Call<string>("getCanonicalPath");
                    if (!string.IsNullOrWhiteSpace(otherPath) && otherPath != primaryPath)
                    {
                        folderPath = Path.Combine(otherPath, folderName);
                        break;
                    }
                }
            };
            // Creates the folder and any missing parents, and does nothing if it already exists.
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }
    }
}
