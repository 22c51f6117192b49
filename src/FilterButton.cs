/*
 * Category filter button that toggles its filter on the enclosing meal creator window. When there
 * is no meal creator, it toggles the calculator window's filter instead. Clicked tints the button
 * with the selected color, and Update sets it back to normal once the window's filter no longer
 * matches. Clicking the active filter again clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FilterButton : MonoBehaviour
{

    Button m_button;
    Image m_image;
    MealCreatorWindow m_mealCreator;

    public string m_filter = string.Empty;
    public Color NormalColor = Color.blue;
    public Color SelectedColor = Color.red;
    // Use this for initialization
    void Start()
    {
        m_button = GetComponent<Button>();
        m_image = GetComponent<Image>();
        m_mealCreator = GetComponentInParent<MealCreatorWindow>();

        // Runs one second after Start rather than immediately. Buttons whose category is absent
        // from the food database are hidden.
        Invoke("CheckCategories", 1);
    }

    void CheckCategories()
    {

        // The empty, "custom" and "favorites" filters are not database categories, so these
        // buttons stay visible.
        if(Filter == string.Empty || Filter == "custom" || Filter == "favorites")
        {
            return;
        }
        if (!FoodDatabase.Instance.Categories.Contains(Filter))
        {
            gameObject.SetActive(false);
        }
    }
    public string Filter
    {
        get
        {
            return m_filter;
        }
        set
        {
            m_filter = value;
            // Setting the filter also relabels the child Text.
            GetComponentInChildren<Text>().text = value;
        }
    }

    public void Clicked()
    {
        if (m_mealCreator)
        {

            bool selected = m_mealCreator.Filter == Filter;
            // The filter is cleared first and set only if it was not already active, so a second
            // click switches it off.
            m_mealCreator.Filter = string.Empty;
            if (!selected)
            {
                m_mealCreator.Filter = this.Filter;
            }
        }
        else if (CalculatorWindow.Instance != null)
        {
            bool selected = CalculatorWindow.Instance.Filter == Filter;
            CalculatorWindow.Instance.Filter = string.Empty;
            if(!selected)
            {
                CalculatorWindow.Instance.Filter = this.Filter;
            }
        }

        if (m_button)
        {
            m_button.image.color = SelectedColor;
        }

    }

    void Deselect()
    {
        if (m_button)
        {
        }

    }

    void Update()
    {

        if(m_button == null)
        {
            return;
        }

        if(m_mealCreator)
        {
            // Only a button still tinted as selected whose filter is no longer active gets reset.
            // Clicking another button therefore deselects this one on the next frame.
            if(m_mealCreator.Filter != Filter && m_button.image.color == SelectedColor)
            {
                m_button.image.color = NormalColor;
            }
        }
        else if(CalculatorWindow.Instance != null && m_button.image != null)
        {
            if(CalculatorWindow.Instance.Filter != Filter && m_button.image.color == SelectedColor)
            {
                m_button.image.color = NormalColor;
            }
        }
    }
}
