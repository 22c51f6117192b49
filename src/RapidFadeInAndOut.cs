/*
 * Spins a UI element and pulses the color of an icon or a text between two colors while the object
 * is enabled. Enabling starts one coroutine and disabling stops it; that coroutine does all of the
 * per-frame work.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class RapidFadeInAndOut : MonoBehaviour
{
    public Text MyText;
    public Image MyImageIcon;
    public RectTransform MyRect;

    public Color FadeInColor;
    public Color FadeOutColor;

    public float RotateSpeed;

    private void OnEnable()
    {
        Debug.LogError("Enabled rotation");
        StartCoroutine(RotateConsistently());
    }

    private void OnDisable()
    {
        Debug.LogError("Disabled rotation");
        StopAllCoroutines();
    }

    /// <summary>
    /// currentTime counts frames, not seconds: 51 frames easing toward FadeInColor, then 41 frames
    /// easing toward FadeOutColor, then back again. The rotation is RotateSpeed degrees per frame,
    /// so its real speed follows the frame rate.
    /// </summary>
    private IEnumerator RotateConsistently()
    {
        bool fadingIn = true;
        float currentTime = 0;
        while (this.gameObject.activeInHierarchy)
        {
            yield return null;

            if (MyRect != null)
            {
                MyRect.Rotate(new Vector3(0f, 0f, RotateSpeed));
            }
            if (fadingIn)
            {
                // The icon takes priority, and the text fades only when no icon is assigned. At
                // 15% per frame, 0.85^51 leaves about 0.03% of the color gap after one fade-in
                // phase.
                if (MyImageIcon != null)
                {
                    MyImageIcon.color = Color.Lerp(MyImageIcon.color, FadeInColor, 0.15f);
                }
                else if (MyText != null)
                {
                    MyText.color = Color.Lerp(MyText.color, FadeInColor, 0.15f);
                }

                currentTime++;

                if (currentTime > 50)
                {
                    fadingIn = false;
                    currentTime = 0;
                }
            }
            else
            {
                if (MyImageIcon != null)
                {
                    MyImageIcon.color = Color.Lerp(MyImageIcon.color, FadeOutColor, 0.1f);
                }
                else if (MyText != null)
                {
                    MyText.color = Color.Lerp(MyText.color, FadeOutColor, 0.1f);
                }

                currentTime++;

                if (currentTime > 40)
                {
                    fadingIn = true;
                    currentTime = 0;
                }
            }
        }
    }
}
