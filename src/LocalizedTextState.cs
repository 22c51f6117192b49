/*
 * Swaps a UI Text between localized strings, fading out and back in unless FadeTime is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LocalizedTextState : MonoBehaviour
{

    public LocalizedString[] States;

    private bool m_stateChanged;
    public float FadeTime = 0.1f;

    private void Start()
    {
        if (States.Length == 0)
        {
            Debug.LogError("Localized Text State doesn't have any strings!", gameObject);
            return;
        }

        // Skips the default when ChangeState ran before Start, so an early state is not
        // overwritten.
        if (!m_stateChanged)
        {
            Text text = GetComponent<Text>();
            if (text)
            {
                text.text = this.States[0].Text;
            }
        }
    }

    public void ChangeState(int newState)
    {
        m_stateChanged = true;
        // An exact zero switches at once. newState must be a valid index into States.
        if (FadeTime == 0)
        {
            Text text = GetComponent<Text>();
            text.text = this.States[newState].Text;
        }
        else
        {
            StartCoroutine(DoTransitiom(newState));
        }
    }

    private IEnumerator DoTransitiom(int newState)
    {
        Text curText = GetComponent<Text>();
        curText.CrossFadeAlpha(0, FadeTime, false);
        // With FadeTime 0.1, the text is swapped at 0.15 s, after the fade-out has ended, and is
        // fully visible again at about 0.25 s.
        yield return new WaitForSeconds(FadeTime + 0.05f);
        curText.text = States[newState].Text;
        curText.CrossFadeAlpha(1.0f, FadeTime, false);

    }
}
