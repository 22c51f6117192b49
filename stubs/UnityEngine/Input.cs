// Stands in for UnityEngine.Input and UnityEngine.KeyCode: the host calls the handlers instead of
// touching the screen, so the first button is down only while a tap's handler runs
// (StandIn.Device.Touching), and no key is ever pressed.
namespace UnityEngine
{
    public class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && StandIn.Device.Touching;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }
    }

    public enum KeyCode
    {
        Escape = 27,
    }
}
