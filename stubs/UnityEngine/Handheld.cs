// Stands in for UnityEngine.Handheld: a vibration is kept for the host to print.
using StandIn;

namespace UnityEngine
{
    public class Handheld
    {
        public static void Vibrate()
        {
            Kept.Keep("vibrate", string.Empty);
        }
    }
}
