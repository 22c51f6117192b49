// Stands in for UnityEngine.TouchScreenKeyboard and TouchScreenKeyboardType: the on-screen
// keyboard. What the user types comes from StandIn.Device (`give TEXT`); an opened keyboard keeps
// that text and stays open until the code closes it. Only one keyboard is open at a time, as on a
// phone.
using StandIn;

namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard s_Open;
        bool m_active;

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
        {
            if (s_Open != null)
                s_Open.active = false;
            TouchScreenKeyboard keyboard = new TouchScreenKeyboard { text = text, active = true };
            s_Open = keyboard;
            Device.Ask("keyboard", typed => keyboard.text = typed ?? string.Empty);
            return keyboard;
        }

        public static bool hideInput { get; set; }

        public static bool isSupported { get { return true; } }

        public static bool visible { get { return s_Open != null && s_Open.active; } }

        /// <summary>Closing the keyboard stops it asking for text.</summary>
        public bool active
        {
            get { return m_active; }
            set
            {
                if (m_active && !value && s_Open == this)
                    Device.Withdraw("keyboard");
                m_active = value;
            }
        }

        public string text { get; private set; }
    }

    public enum TouchScreenKeyboardType
    {
        NumberPad = 4,
    }
}
