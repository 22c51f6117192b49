/*
 * Displays one logged food entry as a row with its icon, a portion-prefixed name, and its calorie,
 * carb, fat and protein values. The row also lets the user edit the portion, delete the entry and
 * change its meal label. Each edit opens a toolbar popup, and its callback writes the change back
 * to the current log. If the row sits inside a meal creator window, the change goes to that window
 * instead. The callback then redraws the row or its parent list. The "quickwater" entry is handled
 * separately throughout: its amount lives in the log's water cup count rather than in the entry's
 * portion, and its macros display as zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class EatenFoodButton : MonoBehaviour
{

    /// <summary>
    /// Entry shown by this row. Start renders it once, and UpdateDisplay returns early while it is
    /// null, so it should be set before Start runs.
    /// </summary>
    public EatenFood ConsumedItem { get; set; }
    public Image Icon;
    public Text DisplayName;
    public Text CalorieText;
    public Text CarbText;
    public Text FatText;
    public Text ProteinText;


    /// <summary>
    /// Looked up once in Start. It is null when the row is not under a meal creator, and then
    /// UpdateDisplay skips the nutrition re-total.
    /// </summary>
    private MealCreatorWindow m_mealCreator;

    // Use this for initialization
    void Start()
    {
        m_mealCreator = GetComponentInParent<MealCreatorWindow>();
        UpdateDisplay();

    }

    private void UpdateDisplay()
    {
        // Rendering is skipped when the entry or its food is missing, or when the food has neither
        // an icon object nor an icon name. In that case the row's fields keep whatever they showed
        // before.
        if (ConsumedItem == null || ConsumedItem.Food == null || (ConsumedItem.Food.Icon == null  && ConsumedItem.Food.IconName == string.Empty))
        {
            return;
        }

        Icon.sprite = ConsumedItem.Food.IconSprite;
        // The "Quick Add " prefix is stripped so the label reads as the portion string followed by
        // the food name.
        DisplayName.text = ConsumedItem.GetPortionString() + ConsumedItem.DisplayName.Replace("Quick Add ", string.Empty);

        if(ConsumedItem.FoodID == "quickwater")
        {
            // The water amount comes from the log, not the entry. For example, 8 cups divided by
            // 4.22675 is about 1.89 liters, and the formats below append "8 Cups  (1.9 Liters)".
            float cups = LocalUser.Instance.CurrentLog.WaterDrankCups;
            float liters = cups/4.22675f;

            DisplayName.text += cups.ToString("##0.# Cups  (") + liters.ToString("#####.0 Liters)");
            CalorieText.text = "0";
            CarbText.text = "0";
            FatText.text = "0";
            ProteinText.text = "0";
        }
        else
        {
            CalorieText.text = ConsumedItem.Calories.ToString();
            CarbText.text = ConsumedItem.Carbs.ToString();
            FatText.text = ConsumedItem.Fat.ToString();
            ProteinText.text = ConsumedItem.Protein.ToString();

        }
        // After any redraw the meal creator re-totals its nutrition so its sums match this row.
        if (m_mealCreator != null)
        {

            m_mealCreator.UpdateNutrition();
        }
    }


    public void EditPortion()
    {
        if (ConsumedItem == null || ConsumedItem.Food == null)
        {
            Toolbar.Instance.ShowMessage("It looks like you have a missing food. Please try restarting the app while connected to the internet.", "OK", string.Empty);
            return;
        }

        // Opens a numeric popup seeded with the current portion. EditPortionFormatter renders each
        // value shown, and PortionSetCallback receives the chosen value when the popup closes.
        NumericPopup p = Toolbar.Instance.PushNumericPopup("Adjust " + ConsumedItem.DisplayName + " portion.", null);
        p.FloatFormatNumberFunction = EditPortionFormatter;
        p.Min = 0.0f;
        p.Max = 0.0f;
        // The step is 0.1 divided by the food's serving weight, so a serving weight of 50 gives
        // steps of 0.002 portions.
        p.IncrementAmount = (0.1f / ConsumedItem.Food.ServingSizeWeight);
        p.OnClosedCallbackFloat = PortionSetCallback;
        p.StartingValue = ConsumedItem.Portion;
        p.AllowKeyboard = false;

    }

    public string EditPortionFormatter(float value)
    {
        return ConsumedItem.GetPortionString(value);

    }

    void PortionSetCallback(float result)
    {
        if (ConsumedItem.FoodID == "quickwater")
        {
            // Water is stored as whole cups, so a result of 2.6 is saved as 3.
            LocalUser.Instance.CurrentLog.WaterDrankCups = Mathf.RoundToInt(result);
        }
        else
        {
            // Other entries keep the fractional portion and push the changed entry into the
            // current log before the row redraws.
            ConsumedItem.Portion = result;
            LocalUser.Instance.CurrentLog.UpdateFood(ConsumedItem);
        }
        UpdateDisplay();
    }

    public void PromptDeletion()
    {
        // The dialog's answer is passed to DeleteFood.
        Toolbar.Instance.ShowYesNoDialog("Delete " + ConsumedItem.DisplayName + "?", DeleteFood, string.Empty);
    }

    public void DeleteFood(int result)
    {
        // A result of 1 leaves the entry untouched; any other value goes on with the deletion.
        if (result == 1)
        {
            return;
        }
        if (ConsumedItem != null)
        {
            if (ConsumedItem.FoodID == "quickwater")
            {
                // Deleting the water row only zeroes the log's cup count.
                LocalUser.Instance.CurrentLog.WaterDrankCups = 0;
            }
            else
            {
                // Inside a meal creator, the food is removed from that window and this row is
                // destroyed. It then returns before the log-level removal and the list refreshes
                // below.
                MealCreatorWindow w = GetComponentInParent<MealCreatorWindow>();

                if (w)
                {
                    w.RemoveFood(ConsumedItem);
                    Destroy(gameObject);
                    return;
                }
                LocalUser.Instance.RemoveFood(ConsumedItem);
            }
        }

        // Any parent food log or meal creator list is rebuilt so the removed entry disappears.
        FoodLogWindow f = GetComponentInParent<FoodLogWindow>();
        if (f)
        {
            f.Refresh();
        }

        MealCreatorWindow m = GetComponentInParent<MealCreatorWindow>();
        if (m)
        {
            m.RefreshEatenFood();
        }

    }

    /// <summary>
    /// Walks the sibling rows in display order, where each MealButton starts a group. Every entry
    /// row after it, up to the next MealButton, gets that meal's ID as its group, is saved to the
    /// log and is appended to the meal. The meal is then marked dirty and its button refreshed.
    /// Entry rows that come before any MealButton get an empty group.
    /// </summary>
    void AssignMeals()
    {
        RectTransform cols = this.transform.parent as RectTransform;
        int count = cols.childCount;

        Meal parent = null;
        MealButton parentButton = null;
        for (int i = 0; i < count; i++)
        {
            GameObject child = cols.GetChild(i).gameObject;
            MealButton mb = child.GetComponent<MealButton>();
            if (mb)
            {
                parent = mb.Meal;
                parentButton = mb;
            }
            else
            {
                EatenFoodButton efb = child.GetComponent<EatenFoodButton>();
                if (efb && efb.ConsumedItem != null)
                {
                    if (parent != null)
                    {
                        efb.ConsumedItem.Group = parent.ID;
                        LocalUser.Instance.CurrentLog.UpdateFood(efb.ConsumedItem);
                        parent.AddFood(efb.ConsumedItem);
                        parent.Dirty = true;
                        parentButton.Refresh();
                    }
                    else
                    {
                        efb.ConsumedItem.Group = string.Empty;
                    }
                }
            }

        }
    }


    public void ChangeMealLabel()
    {
        // Offers four meal names plus "None", which maps to an empty label. Each option is flagged
        // as selected when it equals the entry's current label.
        ListSelectionPopup p = Toolbar.Instance.PushSelectionPopup("Select New Meal Label");
        p.AddData("None", string.Empty, ConsumedItem.MealLabel == string.Empty);
        p.AddData("Breakfast", "Breakfast", ConsumedItem.MealLabel == "Breakfast");
        p.AddData("Lunch", "Lunch", ConsumedItem.MealLabel == "Lunch");
        p.AddData("Snack", "Snack", ConsumedItem.MealLabel == "Snack");
        p.AddData("Dinner", "Dinner", ConsumedItem.MealLabel == "Dinner");
        p.ItemSelectedCallback = MealLabelSelected; 
        
    }

    void MealLabelSelected(object value)
    {
        if (value != null)
        {
            Debug.LogError("NEW MEAL LABEL = " + value.ToString());
            // The chosen value's string becomes the label, and the entry is saved back into the
            // current log.
            ConsumedItem.MealLabel = value.ToString();
            LocalUser.Instance.CurrentLog.UpdateFood(ConsumedItem);
        }
        else
        {
            Debug.LogError("ERROR NULL AT MEAL LABEL SELECTED");
        }

        // The parent food log is refreshed whether or not a value was chosen.
        FoodLogWindow f = GetComponentInParent<FoodLogWindow>();
        if (f)
        {
            f.Refresh();
        }
    }
}
