/*
 * Counts focus gains per UniqueID in PlayerPrefs and shows the panel, with input enabled, on the
 * gain whose count equals ShowOnCount. CloseTutorial hides it again.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class TutorialPanel : UIState
{
    public RectTransform Panel;
    public int ShowOnCount = 1;
    public string UniqueID = string.Empty;

    private void OnApplicationFocus(bool focused)
    {
        if(focused)
        {
            // The count starts at 1 and rises on every focus gain, so with ShowOnCount 1 the panel
            // appears on the first gain and never again.
            int count = PlayerPrefs.GetInt(UniqueID, 1);

            if(ShowOnCount == count)
            {
                Panel.gameObject.SetActive(true);
                CanvasGroup cg = GetComponent<CanvasGroup>();
                if(cg)
                {
                    cg.interactable = true;
                    cg.blocksRaycasts = true;
                }
            }
            count++;
            PlayerPrefs.SetInt(UniqueID, count);
        }
    }

    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();
    }

    public void CloseTutorial()
    {
        Panel.gameObject.SetActive(false);
        CanvasGroup cg = GetComponent<CanvasGroup>();
        if (cg)
        {
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }
    }
}
