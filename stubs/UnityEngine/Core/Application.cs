// Stand-in for the Unity engine: Application, SystemInfo, Screen and platform enums.
using System;
using System.IO;
using UnityStub;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }
    public enum SystemLanguage { Chinese = 6, English = 10, Unknown = 42, ChineseSimplified = 40, ChineseTraditional = 41 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public sealed partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static volatile bool s_Quit;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb == null) return;
            // Unity raises this event only for main-thread logs; here logs from other threads are
            // posted and delivered later on the main thread.
            if (MainThread.IsMain) cb(condition, stackTrace, type);
            else MainThread.Post(() => cb(condition, stackTrace, type));
        }

        // logMessageReceived stays: handlers added by static constructors (IxvaLin.Debug) live as long as the process.
        internal static void ClearEvents() { s_Quit = false; }

        private static string Dir(string sub)
        {
            string p = sub == null ? Settings.Data : Path.Combine(Settings.Data, sub);
            Directory.CreateDirectory(p);
            return p;
        }

        public static string persistentDataPath => Dir("files");
        public static string temporaryCachePath => Dir("cache");
        public static string dataPath => Dir("data");
        public static string streamingAssetsPath => Dir("streaming");
        /// <summary>
        /// Always Android here; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool genuine => true;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Store;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => Settings.Language;
        public static string version => Settings.Version;
        public static string unityVersion => "5.6.0f3";
        public static string bundleIdentifier => Settings.BundleIdentifier;
        public static string identifier => Settings.BundleIdentifier;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Only sets a flag; Unity's player quits the application.
        /// </summary>
        public static void Quit()
        {
            s_Quit = true;
        }

        /// <summary>
        /// Only logs the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public sealed partial class SystemInfo
    {
        public static string deviceUniqueIdentifier => Settings.DeviceId;
        public static string deviceModel => "Stub Phone";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Handheld;
        public static string operatingSystem => "Android OS 7.0 / API-24 (" + Environment.OSVersion + ")";
        public static string processorType => "ARMv7 VFPv3 NEON";
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => 2048;
        public static int graphicsMemorySize => 512;
        public static string graphicsDeviceName => "Stub GPU";
        public static string graphicsDeviceVendor => "Stub";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.OpenGLES3;
        public static int maxTextureSize => 4096;
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public sealed partial class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 440;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}
