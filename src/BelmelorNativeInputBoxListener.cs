/*
 * Keeps the on-screen keyboard's area in a static Rect that any script reads through KeyboardArea,
 * updated by FromNative_KeyboardChange from a string of four pipe-separated numbers.
 */
using UnityEngine;

public class BelmelorNativeInputBoxListener : MonoBehaviour
{
    private static Rect keyboard = new Rect();

    private void FromNative_KeyboardChange(string stringRect)
    {
        if (string.IsNullOrEmpty(stringRect))
        {
            keyboard = new Rect(0, 0, 0, 0);
        }
        else
        {
            string[] values = stringRect.Split('|');
            // Values are x, y, width and height in that order, so "0|400|1080|600" gives a 1080 by
            // 600 rect at y 400; a null or empty string resets to a zero rect.
            keyboard = new Rect(float.Parse(values[0]), float.Parse(values[1]), float.Parse(values[2]), float.Parse(values[3]));
        }
    }

    public static Rect KeyboardArea { get { return keyboard; } }
}
