/*
 * Fades a column of title and body text pairs in, one pair after another, each time the object is
 * enabled, and makes them transparent again when it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FadeBodyText : MonoBehaviour
{
    public bool FadeInTitles;
    public Color TitleColor;
    public Color BodyColor;

    Text[] allTextTitles;
    Text[] allTextBodies;

	/// <summary>
	/// Each direct child must carry a Text used as a title, and that child's first child must carry
	/// a Text used as its body.
	/// </summary>
	void Start ()
    {
        allTextTitles = new Text[transform.childCount];
        allTextBodies = new Text[allTextTitles.Length];

        for (int i = 0; i < allTextTitles.Length; i++)
        {
            allTextTitles[i] = transform.GetChild(i).GetComponent<Text>();
            allTextBodies[i] = allTextTitles[i].transform.GetChild(0).GetComponent<Text>();
        }
	}

    void OnEnable()
    {
        StartCoroutine("TextFades");
    }

    void OnDisable()
    {
        ResetFades();
    }

    IEnumerator TextFades()
    {
        // OnEnable runs before Start on the first enable, so waiting a frame lets Start fill the
        // arrays before they are read.
        yield return null;

        for (int i = 0; i < allTextBodies.Length; i++)
        {
            // Each frame the color moves 10% of the remaining distance, so a body going from alpha
            // 0 to a fully opaque BodyColor takes about 29 frames to pass 0.95 before the next
            // pair starts.
            while (allTextBodies[i].color.a < .95f)
            {
                yield return new WaitForEndOfFrame();

                if (FadeInTitles)
                {
                    allTextTitles[i].color = Color.Lerp(allTextTitles[i].color, TitleColor, .1f);
                }

                allTextBodies[i].color = Color.Lerp(allTextBodies[i].color, BodyColor, .1f);
            }

            // The end colors are set exactly, and the title is set even when FadeInTitles is off.
            allTextBodies[i].color = BodyColor;
            allTextTitles[i].color = TitleColor;
        }
    }

    /// <summary>
    /// Stops the running fade and clears the colors so the next enable fades in from transparent;
    /// titles are cleared only when FadeInTitles is on.
    /// </summary>
    public void ResetFades()
    {
        Debug.Log("Resetting Fades");
        StopAllCoroutines();

        for (int i = 0; i < allTextBodies.Length; i++)
        {
            if (FadeInTitles)
            {
                allTextTitles[i].color = Color.clear;
            }

            allTextBodies[i].color = Color.clear;
        }
    }
}
