// Stand-in for the phone as the Unity engine sees it (screen, network, input, camera, XR, the Android bridge, UniAndroidPermission); the host sets its values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Screen
    {
        /// <summary>The phone's screen held upright; a landscape orientation swaps the two.</summary>
        public static int PortraitWidth { get; set; } = 1080;
        public static int PortraitHeight { get; set; } = 1920;
        static Rect? safe;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        static bool Landscape => orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
        public static int width => Landscape ? PortraitHeight : PortraitWidth;
        public static int height => Landscape ? PortraitWidth : PortraitHeight;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Rect safeArea
        {
            get { return safe ?? new Rect(0, 0, width, height); }
            set { safe = value; }
        }
    }

    public static class Application
    {
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "app-data");
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static void OpenURL(string url)
        {
            // Only logs the address, where Unity would open it outside the app.
            Console.WriteLine($"[OpenURL] {url}");
        }

        public static void Quit()
        {
            // Only logs, and the program carries on, where Unity closes the player.
            Console.WriteLine("[Quit]");
        }
    }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position;
        public Vector2 deltaPosition;
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
    }

    public static class Input
    {
        static Vector2? finger;
        static bool down, lifting, touching;
        static Touch touch;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static int touchCount => touching ? 1 : 0;
        public static Gyroscope gyro { get; } = new Gyroscope();

        public static Touch GetTouch(int index)
        {
            // The index is ignored and the single tracked touch comes back even when touchCount is
            // 0, unlike Unity, which gives the touch at that index.
            return touch;
        }

        /// <summary>Android turns the first finger into mouse button 0.</summary>
        public static bool GetMouseButton(int button)
        {
            return button == 0 && touching;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key);
        }

        /// <summary>One finger on the screen at that point (host).</summary>
        public static void SetTouch(float x, float y)
        {
            finger = new Vector2(x, y);
        }

        /// <summary>The finger lifts (host).</summary>
        public static void ReleaseTouch()
        {
            if (finger == null) return;
            finger = null;
            lifting = true;
        }

        /// <summary>A key goes down in the next frame (host).</summary>
        public static void PressKey(KeyCode key)
        {
            pressed.Add(key);
        }

        internal static void BeginFrame()
        {
            keys.Clear();
            keys.UnionWith(pressed);
            pressed.Clear();
            touching = finger != null || lifting;
            if (finger is Vector2 p)
            {
                touch.phase = !down ? TouchPhase.Began : p != touch.position ? TouchPhase.Moved : TouchPhase.Stationary;
                touch.deltaPosition = down ? p - touch.position : Vector2.zero;
                touch.position = p;
                down = true;
            }
            else if (lifting)
            {
                touch.phase = TouchPhase.Ended;
                touch.deltaPosition = Vector2.zero;
                lifting = down = false;
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public struct WebCamDevice
    {
        public WebCamDevice(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    /// <summary>The camera sees the frames the host shows it; a playing texture takes each new one once.</summary>
    public class WebCamTexture : Texture
    {
        static Color32[] framePixels;
        static int frameWidth, frameHeight, frameVersion;
        int seenVersion;

        public static WebCamDevice[] devices { get; set; } = { new WebCamDevice("camera") };

        /// <summary>
        /// deviceName and requestedFPS are ignored, and width and height stay at the requested size
        /// until a shown frame is taken, where Unity opens the named camera.
        /// </summary>
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            width = requestedWidth;
            height = requestedHeight;
        }

        public static void ShowFrame(Color32[] pixels, int width, int height)
        {
            framePixels = pixels;
            frameWidth = width;
            frameHeight = height;
            frameVersion++;
        }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public bool didUpdateThisFrame
        {
            get
            {
                if (!isPlaying || seenVersion == frameVersion) return false;
                seenVersion = frameVersion;
                width = frameWidth;
                height = frameHeight;
                return true;
            }
        }

        public Color32[] GetPixels32()
        {
            return framePixels ?? new Color32[width * height];
        }
    }

    /// <summary>
    /// Camera.main here skips the MainCamera tag check that Unity applies.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>The first active camera of the scene.</summary>
        public static Camera main => Engine.AllObjects().Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.isActiveAndEnabled);

        /// <summary>
        /// Empty here; Unity makes the aspect follow the screen again.
        /// </summary>
        public void ResetAspect() { }
    }

    /// <summary>The Android bridge, answering only the calls that read device facts and folders.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public static string AndroidId { get; set; } = "0123456789abcdef";
        public static int VersionCode { get; set; } = 1;

        readonly string kind;
        readonly object value;

        public AndroidJavaObject(string className) : this(className, null) { }

        AndroidJavaObject(string kind, object value)
        {
            this.kind = kind;
            this.value = value;
        }

        static AndroidJavaObject Folder(string path)
        {
            Directory.CreateDirectory(path);
            return new AndroidJavaObject("java.io.File", path);
        }

        /// <summary>
        /// Answers come from the fixed table in Answer, not from Java.
        /// </summary>
        public T Call<T>(string methodName, params object[] args)
        {
            return (T)Answer(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return (T)Answer(methodName, args);
        }

        public T Get<T>(string fieldName)
        {
            return (T)Answer(fieldName, null);
        }

        public T GetStatic<T>(string fieldName)
        {
            return (T)Answer(fieldName, null);
        }

        object Answer(string member, object[] args)
        {
            var data = Application.persistentDataPath;
            switch (kind + "." + member)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity":
                case "activity.getApplicationContext":
                    return new AndroidJavaObject("activity");
                case "activity.getContentResolver":
                case "activity.getPackageManager":
                    return new AndroidJavaObject(member);
                case "android.provider.Settings$Secure.getString":
                    return AndroidId;
                case "activity.getPackageName":
                    return "app";
                case "android.content.pm.PackageManager.GET_ACTIVITIES":
                    return 1;
                case "getPackageManager.getPackageInfo":
                    return new AndroidJavaObject("packageInfo");
                case "packageInfo.versionCode":
                    return VersionCode;
                case "activity.getDir":
                    return Folder(Path.Combine(data, "app_" + args[0]));
                case "activity.getExternalFilesDir":
                    return Folder(data);
                case "activity.getExternalFilesDirs":
                    return new AndroidJavaObject("array", new[] { Folder(data) });
                case "java.io.File.getCanonicalPath":
                    return Path.GetFullPath((string)value);
                case "java.lang.reflect.Array.getLength":
                    return ((AndroidJavaObject[])((AndroidJavaObject)args[0]).value).Length;
                case "java.lang.reflect.Array.get":
                    return ((AndroidJavaObject[])((AndroidJavaObject)args[0]).value)[(int)args[1]];
                default:
                    // Unity throws AndroidJavaException for an unknown member; this throws
                    // InvalidOperationException, so a catch of the former misses it.
                    throw new InvalidOperationException($"AndroidJavaException: no {member} on {kind}");
            }
        }

        /// <summary>
        /// Empty here; Unity frees the Java reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static string loadedDeviceName { get; private set; } = string.Empty;

        public static void LoadDeviceByName(string deviceName)
        {
            // Sets the name at once, where Unity loads the device at the next frame.
            loadedDeviceName = deviceName;
        }
    }

    public static class InputTracking
    {
        /// <summary>
        /// Empty here; Unity recenters the tracked pose.
        /// </summary>
        public static void Recenter() { }
    }
}

/// <summary>Stand-in for the UniAndroidPermission plug-in: the phone's user answers as the host set.</summary>
public enum AndroidPermission { CAMERA }

public static class UniAndroidPermission
{
    static readonly HashSet<AndroidPermission> granted = new HashSet<AndroidPermission>();
    static bool answer = true;

    /// <summary>What the phone's user answers to the next request; a new answer forgets the old grant.</summary>
    public static bool Answer
    {
        get { return answer; }
        set
        {
            answer = value;
            granted.Clear();
        }
    }

    public static bool IsPermitted(AndroidPermission permission)
    {
        return granted.Contains(permission);
    }

    public static void RequestPermission(AndroidPermission permission)
    {
        if (answer) granted.Add(permission);
    }
}
