// Stands in for UnityEngine.SystemInfo: the device's model, name, id and operating system. The
// model is an iPhone 7 Plus, whose screen is the 1080x1920 that Screen reports.
using StandIn;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get { return "iPhone9,4"; } }
        public static string deviceName { get { return "iPhone"; } }
        public static string deviceUniqueIdentifier { get { return Settings.DeviceId; } }
        public static string operatingSystem { get { return "iOS 12.5.7"; } }
    }
}
