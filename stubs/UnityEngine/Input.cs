// Stands in for UnityEngine.Input and UnityEngine.KeyCode: nobody touches this screen or presses a
// key (the host calls the handlers instead), so no button is ever down.
namespace UnityEngine
{
    public class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetMouseButton(int button)
        {
            return false;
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
