/*
 * A list row that shows a food's icon and serving size, adding an approximate gram figure for
 * ounce, cup and tablespoon servings. Checking its toggle adds the food once to the enclosing
 * MealCreatorWindow, after which the check mark fades and the toggle resets itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FoodSelectionToggle : MonoBehaviour
{
    public Image Icon;
    public Text Text;
    public Toggle ToggleBox;
    public Image CheckMark;

    /// <summary>
    /// Set just before the toggle is reset in code, so the next AddFood call is ignored once.
    /// Setting Toggle.isOn raises its change event.
    /// </summary>
    bool m_ignoreToggle;

    public BaseFood MyFood
    {
        get;
        private set;
    }

    public void SetFood(BaseFood f)
    {
        MyFood = f;
        if (f.Icon != null&&f.Icon.AsTexture!=null)
        {
            // Takes the 64 by 64 region at the texture origin, with the pivot centred.
            Icon.sprite = Sprite.Create(f.Icon.AsTexture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        }

        string gramLabel = string.Empty;
        // If we try to convert more units, do so here!
        if (f.ServingSizeLabelWeight.ToLower() == "oz")
        {
            // For example, 2 oz gives 56.699, which rounds to 57g. Other units get no gram note.
            gramLabel = " (" + Mathf.RoundToInt(f.ServingSizeWeight * 28.3495f) + "g)";
        }
        else if (f.ServingSizeLabelWeight.ToLower() == "cup" || f.ServingSizeLabelWeight.ToLower() == "cups")
        {
            gramLabel = " (" + Mathf.RoundToInt(f.ServingSizeWeight * 225) + "g)";
        }
        else if (f.ServingSizeLabelWeight.ToLower() == "tbsp")
        {
            gramLabel = " (" + Mathf.RoundToInt(f.ServingSizeWeight * 14.0625f) + "g)";
        }
        Text.text = f.DisplayName + " [" + f.ServingSizeWeight + " " + f.ServingSizeLabelWeight + gramLabel + "]";
    }

    public bool Selected
    {
        get
        {
            return ToggleBox.isOn;
        }
    }

    public void AddFood()
    {
        if (m_ignoreToggle)
        {
            m_ignoreToggle = false;
            return;
        }
        if (!ToggleBox.isOn)
        {
            return;
        }
        Color c = CheckMark.color;
        c.a = 1;
        CheckMark.color = c;
        GetComponentInParent<MealCreatorWindow>().AddFood(MyFood,1);
        StartCoroutine(FadeOutCheck());
    }

    IEnumerator FadeOutCheck()
    {
        Color c = CheckMark.color;
        // Alpha drops by 0.05 each frame, so a full check mark fades in about 20 frames.
        while (c.a > 0)
        {
            c.a -= 0.05f;
            CheckMark.color = c;
            yield return null;
        }
        if (ToggleBox.isOn)
        {
            m_ignoreToggle = true;
            ToggleBox.isOn = false;
        }
    }
}
