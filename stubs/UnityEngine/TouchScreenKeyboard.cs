// Stands in for UnityEngine.TouchScreenKeyboard and TouchScreenKeyboardType: the on-screen
// keyboard. Nobody types here: an opened keyboard keeps the text it was opened with and stays open
// until the code closes it. Only one keyboard is open at a time, as on a phone.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard s_Open;

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
        {
            if (s_Open != null)
                s_Open.active = false;
            s_Open = new TouchScreenKeyboard { text = text, active = true };
            return s_Open;
        }

        public static bool hideInput { get; set; }

        public static bool isSupported { get { return true; } }

        public static bool visible { get { return s_Open != null && s_Open.active; } }

        public bool active { get; set; }

        public string text { get; private set; }
    }

    public enum TouchScreenKeyboardType
    {
        NumberPad = 4,
    }
}
