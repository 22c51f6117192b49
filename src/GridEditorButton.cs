/*
 * Shows one food as a grid button: its name, or a placeholder when the name is empty, then a line
 * of calories and carb, fat and protein grams. It also exposes the food's ID and treats a child
 * Toggle as its visibility flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridEditorButton : MonoBehaviour
{
    public Text DisplayText;

    private BaseFood m_food;

    public string ID
    {
        get
        {
            if (m_food == null)
            {
                Debug.LogError("FOOD WAS NULL!!");
                return string.Empty;
            }
            return m_food.UniqueID;
        }
    }

    public bool IsVisible
    {
        get
        {
            // Without a child Toggle, visibility reads as false and setting it does nothing.
            Toggle toggle = GetComponentInChildren<Toggle>();
            if (toggle)
                return toggle.isOn;

            return false;
        }
        set
        {
            Toggle toggle = GetComponentInChildren<Toggle>();
            if (toggle)
                toggle.isOn = value;
        }
    }

    public void SetFood(BaseFood f)
    {
        m_food = f;

        DisplayText.text = f.DisplayName;
        if (f.DisplayName == string.Empty)
        {
            DisplayText.text =  "Missing Name";
        }
        // Grams show at most one decimal: 12.0 appears as 12, and 3.14 as 3.1.
        DisplayText.text = DisplayText.text +
            "\r\n" +
            f.Calories + " Cal  |  " +
            f.Carbs.ToString("###0.#") + "g Carbs  |  " +
            f.Fat.ToString("###0.#") + "g Fat  |  " +
            f.Protein.ToString("###0.#") + "g Protein";
    }
}
