// Stands in for UnityEngine.Application and its enums RuntimePlatform, NetworkReachability and
// SystemLanguage: what the app learns about the build and the device.
using System.IO;
using StandIn;

namespace UnityEngine
{
    public static class Application
    {
        // An iPhone: the only branches on the platform in src/ are the store's (restore runs
        // through the Apple extension, which fires its events; on Android it does nothing),
        // the store ids (iOS_ID) and UIManager's back key (Quit instead of the Java activity).
        // The Android plug-in calls in BelmelorNative are made on every platform.
        public static RuntimePlatform platform { get { return RuntimePlatform.IPhonePlayer; } }

        public static bool isEditor { get { return false; } }

        // The engine stand-in may clear it while the host has the app paused.
        public static bool isFocused { get; internal set; } = true;

        // <DataFolder>/data, made when first asked for.
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Settings.DataFolder, "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string productName { get { return Settings.ProductName; } }

        public static string version { get { return "1.0"; } }

        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        // Kept for the host to print: there is no browser here.
        public static void OpenURL(string url)
        {
            Kept.Keep("url", url);
        }

        public static void Quit()
        {
            Kept.Keep("quit", string.Empty);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum SystemLanguage
    {
        English = 10,
    }
}
