/*
 * Shows candidate nutrition cards in a scrolling Grid so the user can pick the matching one.
 * LoadResults adds one card per food before the grid's existing first child, which is then moved
 * to the end. The branded overload also drops duplicate fingerprints and orders the cards by
 * Verified count. ViewScrolled tracks which card the scroll position is on and updates the "n of
 * m" label. AcceptCard turns the chosen card's food, or a blank food when the card has none, into
 * a CustomFood for the nutrition editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VerifyNutritionWindow : UIState
{
    public GameObject NutritionPrefab;
    public RectTransform Grid;

    public Text ViewingNumber;

    public Button BackButton;

    private NutritionLabel m_currentlyViewing;
    private ScrollRect m_scroller;
    private string m_upc = string.Empty;
    private DateTime m_lockTime = DateTime.MinValue;

	protected override void Awake()
	{
		base.Awake();

		float ratio = (float)Screen.width / Screen.height;

		// On screens wider than 0.7 the canvas scales by height (matchWidthOrHeight 1) instead of
		// width.
		if(ratio > 0.7f)
		{
			CanvasScaler scaler = GetComponent<CanvasScaler>();

			if(scaler != null)
			{
				scaler.matchWidthOrHeight = 1;
			}
		}
	}

    public void LoadResults(List<BaseFood> results)
    {
        // The grid's original first child is captured before any cards are added.
        RectTransform currentItem = Grid.GetChild(0) as RectTransform;

        foreach(BaseFood food in results)
        {
            GameObject next = Instantiate(NutritionPrefab);

            next.GetComponentInChildren<NutritionLabel>().SetFood(food);
            
            next.transform.SetParent(Grid);
            next.transform.localPosition = Vector3.zero;
            next.transform.localScale = Vector3.one;
        }

        // Moving that child to the end places every new card in front of it.
        currentItem.SetAsLastSibling();
    }

    public void LoadResults(List<BrandedFood> results)
    {
        SortedList<int, BrandedFood> Sorted = new SortedList<int, BrandedFood>();
        List<string> FingerprintList = new List<string>();
        RectTransform currentItem = Grid.GetChild(0) as RectTransform;

        Sorted.Clear();

        foreach(BrandedFood food in results)
        {
            // m_upc is set even for skipped duplicates, so it ends as the last result's ID.
            m_upc = food.ID;
            // Results whose Fingerprint was already seen are skipped.
            if(FingerprintList.Count > 0 && FingerprintList.Contains(food.Fingerprint))
            {
                continue;
            }
            
            // SortedList rejects duplicate keys, so clashing Verified counts are bumped on the
            // food itself. For example, counts 3, 3 and 4 become keys 3, 4 and 5.
            while(Sorted.ContainsKey(food.Verified))
            {
                food.Verified += 1;
            }

            Sorted.Add(food.Verified, food);

            FingerprintList.Add(food.Fingerprint);
        }

        // Cards come out in ascending Verified order.
        foreach(BrandedFood food in Sorted.Values)
        {
            GameObject next = Instantiate(NutritionPrefab);

            next.GetComponentInChildren<NutritionLabel>().SetFood(food);

            next.transform.SetParent(Grid);
            next.transform.localPosition = Vector3.zero;
            next.transform.localScale = Vector3.one;
        }

        currentItem.SetAsLastSibling();

        // The first card, the one with the lowest Verified count, starts as the current one.
        m_currentlyViewing = Grid.GetChild(0).GetComponentInChildren<NutritionLabel>();
        m_scroller = Grid.GetComponentInParent<ScrollRect>();
    }

    public void AcceptCard(NutritionCardButton button)
    {
        m_currentlyViewing = button.GetComponentInChildren<NutritionLabel>();

        // A card with no label or no food starts a blank CustomFood carrying the scanned UPC.
        if(m_currentlyViewing == null || m_currentlyViewing.MyFood == null)
        {
            CustomFood food = new CustomFood();

            food.ID = Guid.NewGuid().ToString();
            food.UPC = m_upc;

            PopFromStack();

            var window = Toolbar.Instance.PushNutritionEditor();

            window.EditedFood = food;
        }
        else
        {
            // Accepting a branded card counts as one more verification and marks it Dirty.
            if(m_currentlyViewing.MyFood is BrandedFood)
            {
                (m_currentlyViewing.MyFood as BrandedFood).Verified++;
                (m_currentlyViewing.MyFood as BrandedFood).Dirty = true;
            }

            // The copy gets a fresh ID, separate from the source food.
            CustomFood food = new CustomFood(m_currentlyViewing.MyFood);

            food.ID = Guid.NewGuid().ToString();

            PopFromStack();

            // After this window is popped, an editor already on top is reused; otherwise a new one
            // is pushed.
            var window = Manager.CurrentState as NutritionEditorWindow;

            if (window == null)
            {
                window = Toolbar.Instance.PushNutritionEditor();
            }

            if (window.EditedFood == null)
            {
                window.EditedFood = food;
            }
            else
            {
                // An editor that already has a food keeps its own ID and UPC and only takes the
                // name, serving sizes and macro values from the chosen card.
                window.EditedFood.DisplayName = food.DisplayName;
                window.EditedFood.ServingSizeWeight = food.ServingSizeWeight;
                window.EditedFood.ServingSizeLabelWeight = food.ServingSizeLabelWeight;
                window.EditedFood.Calories = food.Calories;
                window.EditedFood.Carbs = food.Carbs;
                window.EditedFood.Fiber = food.Fiber;
                window.EditedFood.Fat = food.Fat;
                window.EditedFood.Protein = food.Protein;

                window.EditedFood = window.EditedFood;
            }
        }
    }

    public void NutritionixTapped()
    {
        Application.OpenURL("https://www.nutritionix.com/business/api");
    }

    public void ViewScrolled(Vector2 position)
    {
        try
        {
            // position.x runs from 0 to 1. With 4 children each section is 0.25. At x 0.6 the
            // index is round(2.4) = 2. At x 0.8 it is 3, but because that is the last card and x
            // is below 0.9 it drops to 2. At x 1.0 it is 4, which is out of range and drops to 3.
            float singleSection = 1f / Grid.childCount;

            int current = Mathf.RoundToInt(position.x / singleSection);

            if(current == Grid.childCount - 1 && position.x < 0.9f)
            {
                current--;
            }
            else if(current >= Grid.childCount)
            {
                current--;
            }

            m_currentlyViewing = Grid.GetChild(current).GetComponentInChildren<NutritionLabel>();
            
            if(m_currentlyViewing != null)
            {
                ViewingNumber.text = (current + 1).ToString() + " of " + Grid.childCount.ToString();
            }
            else
            {
                ViewingNumber.text = string.Empty;
            }
        }
        catch(Exception)
        {
        }
    }

    public bool ShowBackButton
    {
        get
        {
            // Reads activeInHierarchy, so it stays false while a parent is inactive even after
            // setting true.
            return BackButton.gameObject.activeInHierarchy;
        }
        set
        {
            BackButton.gameObject.SetActive(value);
            
        }
    }
}
