// Stands in for UnityEngine.Screen and UnityEngine.SleepTimeout: a phone-sized portrait screen.
namespace UnityEngine
{
    public class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; }
    }

    public class SleepTimeout
    {
        public const int NeverSleep = -1;
    }
}
