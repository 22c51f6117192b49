using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// UI window that shows a user their custom foods.
/// </summary>
public class CustomFoodWindow : UIState
{
	public GameObject UpgradePanel;
	
	/// <summary>
	/// The prefab of a single food button.
	/// </summary>
	public CustomFoodEntry FoodPrefab;

	/// <summary>
	/// The image shown when a new food is spawned.
	/// This is only shown when the user hasn't
	/// picked an icon for their food.
	/// </summary>
	public Texture2D CustomFoodIcon;

	/// <summary>
	/// The transform holding all the different food
	/// entries.
	/// </summary>
	public RectTransform FoodGrid;

	/// <summary>
	/// UI text that shows when no custom foods
	/// exist for a user.
	/// </summary>
	public GameObject NoFoodMessage;

	/// <summary>
	/// The food the user has currently selected
	/// for addition/editing.
	/// </summary>
	private BaseFood MyFood;

	/// <summary>
	/// Is the user editing a food currently or creating a
	/// new one?
	/// </summary>
	private bool IsEditing;

	//Whole Bunch of UI references used later.
	private RectTransform TopButtons;
	private RectTransform FoodLabel;
	private RectTransform MealLabel;
	private RectTransform ScanLabel;

	//The "backer" is an image behind the icons. This just changes it's size
	//to show all of the icons.
	public RectTransform m_customBacker;
	public RectTransform m_mealBacker;
	public RectTransform m_scanBacker;

	/// <summary>
	/// Size and position of the custom backer are captured once in Start and reused as the base for
	/// all three backers.
	/// </summary>
	float OriginalBackerSizeY;
	float OriginalBackerPosY;

	void Start()
	{
		//Save off original backer's size for later modification.
		OriginalBackerSizeY = m_customBacker.sizeDelta.y;
		OriginalBackerPosY = m_customBacker.anchoredPosition.y;

		//Subscribe to event. We want to auto refresh when a food is added.
		FoodDatabase.Instance.OnItemAdded += (object sender, System.EventArgs e) => {if(!Supressed) RefreshUI();};
	}

	/// <summary>
	/// Ads return to the banner whenever another window covers this one, and are hidden again in
	/// OnUnsupressed.
	/// </summary>
	protected override void OnSupression()
	{
		base.OnSupression();

		//Show the banner ad again.
		BelmelorNative.Instance.AdsShowBanner();
	}

	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();

		BelmelorNative.Instance.AdsHideBanner();
		
		//Calculate buttons/labels if not done already.
		if(FoodLabel == null && MealLabel == null)
		{
			TopButtons = FoodGrid.transform.GetChild(0) as RectTransform;
			FoodLabel = FoodGrid.transform.GetChild(1) as RectTransform;
			MealLabel = FoodGrid.transform.GetChild(2) as RectTransform;
			ScanLabel = FoodGrid.transform.GetChild(3) as RectTransform;
		}

		//Update UI after a change.
		UpgradePanel.SetActive(!LocalUser.Instance.HasLite);
		RefreshUI();
	}

	/// <summary>
	/// Show IAP menu. Called from UI.
	/// </summary>
	public void UnlockFoods()
	{
		//Show the IAP menu!
		Toolbar.Instance.PushIAPMenu();
	}

	/// <summary>
	/// Edits a custom food.
	/// </summary>
	/// <param name="food">Food to edit.</param>
	public void EditFood(BaseFood food)
	{
		if(food as Meal != null)
		{
			//The food is a meal, push the meal editor.
			MealCreatorWindow window = Toolbar.Instance.PushMealCreator();
			window.LoadMeal(food as Meal);
		}
		else
		{
			MyFood = food;
			// Passing true keeps MyFood as the food to edit and uses its stored calories instead
			// of a computed estimate.
			AddFood(true);
		}
	}

	/// <summary>
	/// Adds the food. Called from UI.
	/// </summary>
	public void AddFood()
	{
		AddFood(false);
	}

	/// <summary>
	/// Called for meal food.
	/// </summary>
	public void AddMeal()
	{
		// Users without the unlock get a yes/no prompt; answer index 2 opens the store.
		if(!LocalUser.Instance.HasLite)
		{
			//Notify user that they needs the IAP!
			string message = "Meals let you combined foods into one icon, but require you to be a Pro user. Would you like to see the upgrade page?";
			Toolbar.Instance.ShowYesNoDialog(message, PurchaseResult, string.Empty);
			return;
		}
		Toolbar.Instance.PushMealCreator();
	}

	/// <summary>
	/// Adds the food.
	/// </summary>
	/// <param name="editing">Whether or not the user is editing the food.</param>
	public void AddFood(bool editing)
	{
		//Save if this is an edit.
		IsEditing = editing;

		//Can't continue if user is not pro.
		if(!LocalUser.Instance.HasLite)
		{
			//Notify user that they needs the IAP!
			string message = "Custom foods let you create your own items, but require you to be a Pro user. Would you like to see the upgrade page?";
			Toolbar.Instance.ShowYesNoDialog(message, PurchaseResult, string.Empty);
			return;
		}

		//Reset food is we're not editing.
		if(!editing)
		{
			MyFood = null;
		}

		//Create a new food if needed.
		if(MyFood == null)
		{
			MyFood = new CustomFood();
		}
		// A new or older food with an empty ID gets a GUID before editing starts.
		if(MyFood.ID == string.Empty)
		{
			MyFood.ID = System.Guid.NewGuid().ToString();
		}

		//Push nutrition editor.
		NutritionEditorWindow window = Toolbar.Instance.PushNutritionEditor();
		window.EditedFood = MyFood;
	}

	/// <summary>
	/// Adds the scanned food.
	/// </summary>
	public void AddScannedFood()
	{
		PopToDefault();
		CalculatorWindow.Instance.ScanBarcode();
	}

	/// <summary>
	/// Callback result for a purchase confirmation.
	/// </summary>
	/// <param name="result">Result index chosen by the user.</param>
	private void PurchaseResult(int result)
	{
		//Show the IAP menu!
		if (result == 2)
			Toolbar.Instance.PushIAPMenu();
	}

	/// <summary>
	/// Name entrered callback.
	/// </summary>
	/// <param name="value">Value.</param>
	private void NameEntered(string value)
	{
		//User cancelled food entry.
		if (value.ToLower() == "cancel" || value == string.Empty)
		{
			return;
		}

		MyFood.DisplayName = value;
		
		//Now request carbs.
		NumericPopup popup = Manager.Push(Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.Message = "Carbohydrates";
		popup.Min = 0;
		popup.Max = 9999;
		popup.IncrementAmount = 1;
		popup.StartingValue = MyFood.Carbs;
		popup.OnClosedCallback = CarbsEntered;
		popup.Setup("Next");
	}

	/// <summary>
	/// Carbs entered callback.
	/// </summary>
	/// <param name="value">Value.</param>
	private void CarbsEntered(int value)
	{
		MyFood.Carbs = value;

		//Now request fat.
		NumericPopup popup = Manager.Push(Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.Message = "Fat";
		popup.Min = 0;
		popup.Max = 9999;
		popup.IncrementAmount = 1;
		popup.StartingValue = MyFood.Fat;
		popup.OnClosedCallback = FatEntered;
		popup.Setup("Next");
	}

	/// <summary>
	/// Fat entered callback.
	/// </summary>
	/// <param name="value">Value.</param>
	private void FatEntered(int value)
	{
		MyFood.Fat = value;

		//Now request protein.
		NumericPopup popup = Manager.Push(Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.Message = "Protein";
		popup.Min = 0;
		popup.Max = 9999;
		popup.IncrementAmount = 1;
		popup.StartingValue = MyFood.Protein;
		popup.OnClosedCallback = ProteinEntered;
		popup.Setup("Next");
	}

	/// <summary>
	/// Protein entered callback.
	/// </summary>
	/// <param name="value">Value.</param>
	private void ProteinEntered(int value)
	{
		MyFood.Protein = value;

		//Now request calories.
		NumericPopup popup = Manager.Push(Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.Message = "Calories";
		popup.Min = 0;
		popup.Max = 9999;
		popup.IncrementAmount = 1;
		
		//Calculate starting calories if this isn't an edit.
		if(IsEditing)
		{
			popup.StartingValue = MyFood.Calories;
		}
		else
		{
			// Atwater estimate at 4/9/4 kcal per gram: 10 g carbs, 5 g fat and 20 g protein give
			// 40 + 45 + 80 = 165.
			popup.StartingValue = MyFood.Carbs * 4 + MyFood.Fat * 9 + MyFood.Protein * 4;
		}
		popup.OnClosedCallback = CaloriesEntered;
		popup.Setup("Next");
	}

	/// <summary>
	/// Calories entered callback.
	/// </summary>
	/// <param name="value">Value.</param>
	private void CaloriesEntered(int value)
	{
		MyFood.Calories = value;

		//Now request serving size.
		NumericPopup popup = Manager.Push(Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.Message = "Serving Size";
		popup.Min = 0;
		popup.Max = 9999;
		popup.IncrementAmount = 1;
		popup.StartingValue = 1;
		popup.OnClosedCallback = ServingSizeEntered;
		popup.Setup("Next");
	}

	/// <summary>
	/// Serving size entered callback.
	/// </summary>
	/// <param name="value">Value.</param>
	private void ServingSizeEntered(int value)
	{
		MyFood.ServingSizeWeight = value;

		//Request serving size label.
		StringPopup popup = Manager.Push(Toolbar.Instance.StringPopupPrefab) as StringPopup;
		popup.Message = "Serving Type?";
		popup.StartingString = MyFood.ServingSizeLabelWeight;
		(popup.TextField.placeholder as Text).text = "Ex. Tbsp";
		popup.OnClosedCallback = ServingLabelEntered;
	}

	/// <summary>
	/// Serving label entered callback.
	/// </summary>
	/// <param name="value">Value.</param>
	private void ServingLabelEntered(string value)
	{
		MyFood.ServingSizeLabelWeight = value;

		// The food is added to the database before its category is picked, so it exists even if
		// the category step is cancelled.
		FoodDatabase.Instance.AddObject(MyFood);

		//Get a list of all categories.
		List<string> categories = new List<string>();
		categories.AddRange(FoodDatabase.Instance.Categories);

		//Remove the quick added category.
		categories.Remove("quick");

		int index = 0;
		for(int i = 0; i < categories.Count; i++)
		{
			if(categories[i] == MyFood.Category)
			{
				// Preselects the food's current category; index stays 0 if there is no match.
				index = i;
			}
			if(categories[i] == "custom")
			{
				//Badging this bit here in the UI. Not the best, as it isn't exactly expansable.
				categories[i] = "My Foods";
			}
		}
		
		//Show a popup list!
		ListSelectionPopup popup = Toolbar.Instance.PushSelectionPopup("Select your food's category...");
		popup.ItemSelectedCallback = FoodEntryComplete;
		for(int i = 0; i < categories.Count; i++)
		{
			popup.AddData(categories[i], categories[i], index == i);
		}
	}

	/// <summary>
	/// Callback fired when a food category is selected.
	/// </summary>
	/// <param name="value">Selected value.</param>
	private void FoodEntryComplete(object value)
	{
		//Save food to server.
		MyFood.Category = value.ToString();

		// Foods already on the server are marked dirty for the next sync; new ones are registered,
		// and FoodCreated clears MyFood afterwards.
		if(MyFood.Registered)
		{
			MyFood.Dirty = true;

			//Adding new food, will force UI update.
			FoodDatabase.Instance.AddObject(MyFood);
			MyFood = null;
		}
		else
		{
			MyFood.Register(FoodCreated);
		}
		IsEditing = false;
	}

	/// <summary>
	/// Category cancelled callback.
	/// </summary>
	private void CategoryCancelled()
	{
		if(MyFood.Registered)
		{
			MyFood.Dirty = true;
			MyFood = null;
		}
		else
		{
			MyFood.Register(FoodCreated);
		}
		IsEditing = false;
	}

	/// <summary>
	/// Fired when food is saved to server.
	/// </summary>
	/// <param name="appObj">App object.</param>
	/// <param name="failed">Whether it failed to save or not.</param>
	private void FoodCreated(SyncObject appObj, bool failed)
	{
		MyFood = null;

		//Check for error.
		if (failed)
		{
			//Show error message.
			Debug.LogError("Error creating food!");
			
			return;
		}
	}

	public void RefreshUI()
	{
		//Can't refresh if we're not enabled.
		if(LocalUser.Instance == null || Supressed)
		{
			return;
		}

		//Forgot to add labels dummy.
		if(MealLabel == null || FoodLabel == null || ScanLabel == null)
		{
			return;
		}
		
		//Remove all old children.
		for(int i = 0; i < FoodGrid.transform.childCount; i++)
		{
			RectTransform child = FoodGrid.transform.GetChild(i) as RectTransform;
			
			//Continue if null.
			if(child == null)
			{
				continue;
			}
			//Don't delete label.
			if(child == FoodLabel)
			{
				continue;
			}
			if(child == MealLabel)
			{
				continue;
			}
			if(child == ScanLabel)
			{
				continue;
			}
			//Don't delete buttons.
			if(child == TopButtons)
			{
				continue;
			}
			
			// Every other child (the entries from earlier refreshes) is destroyed so the lists are
			// rebuilt from scratch.
			Destroy(child.gameObject);
		}

		//Move the label to the top effectively to the top of the buttons.
		bool foodExpanded = false;
		if(FoodLabel != null)
		{
			FoodLabel.SetAsFirstSibling();
			// Called after FoodLabel, so the grid order is buttons, food label, then entries.
			TopButtons.SetAsFirstSibling();
			
			foodExpanded = FoodLabel.GetComponent<Expandable>().Expanded;
		}
		
		//Get a list of foods.
		List<CustomFood> customFoods = new List<CustomFood>();
		customFoods.AddRange(FoodDatabase.Instance.CustomFoods);
		customFoods.Sort();

		bool hasScannedItems = false;
		foreach (CustomFood food in customFoods)
		{
			if (food == null)
				continue;

			if (food.UPC != string.Empty)
			{
				hasScannedItems = true;
				break;
			}
		}

		//Show custom food backer if expanded.
		m_customBacker.gameObject.SetActive(foodExpanded);
		// Counts from -1, so after n entries it holds n-1; -1 means nothing was added.
		int foodInstantiatedCount = -1;
		if(foodExpanded)
		{
			foreach (CustomFood food in customFoods)
			{
				//Deleted foods are technically not null so we have to test IsDeleted as well.
				if(food != null)
				{
					if(food.IsDeleted || food as Meal != null)
					{
						continue;
					}
				}
				//Skip on any with UPCs.
				if(food == null || food.UPC != string.Empty)
				{
					continue;
				}

				//Add the food UI entry.
				CustomFoodEntry entry = Instantiate(FoodPrefab) as CustomFoodEntry;
				entry.MyFood = food;
				entry.transform.SetParent(FoodGrid);
				entry.transform.localScale = Vector3.one;
				entry.transform.localPosition = Vector3.zero;
				foodInstantiatedCount++;
			}

			//Move backer as required.
			if(foodInstantiatedCount > -1)
			{
				// Each extra row adds 120 to the height and moves the backer down 60, keeping the
				// top edge fixed; three foods give +240 height and -120 position.
				m_customBacker.anchoredPosition = new Vector2(m_customBacker.anchoredPosition.x, OriginalBackerPosY - 60 * foodInstantiatedCount);
				m_customBacker.sizeDelta = new Vector2(m_customBacker.sizeDelta.x, OriginalBackerSizeY + (120 * foodInstantiatedCount));
			}
			else
			{
				m_customBacker.gameObject.SetActive(false);
			}
		}

		//Move label to buttom.
		bool mealExpanded = false;
		if(MealLabel)
		{
			// Put last so the meal entries that follow are placed after it.
			MealLabel.SetAsLastSibling();
			mealExpanded = MealLabel.GetComponent<Expandable>().Expanded;
		}

		//Change backer for meals if needed. Backer was just lazy.
		List<Meal> meals = FoodDatabase.Instance.Meals;
		meals.Sort();
		m_mealBacker.gameObject.SetActive(mealExpanded);
		if(mealExpanded)
		{
			int foodInstantiated = -1;
			foreach (Meal food in meals)
			{
				//Deleted foods are technically not null so we have to test IsDeleted as well.
				if(food != null)
				{
					if(food.IsDeleted)
					{
						continue;
					}
				}
				
				//Add the food UI entry.
				CustomFoodEntry entry = Instantiate(FoodPrefab) as CustomFoodEntry;
				entry.MyFood = food;
				entry.transform.SetParent(FoodGrid);
				entry.transform.localScale = Vector3.one;
				entry.transform.localPosition = Vector3.zero;
				foodInstantiated++;
			}
			
			//Move backer as required.
			if(foodInstantiated > -1)
			{
				// Uses the custom backer's original values as its base, so all backers are assumed
				// to start with the same layout.
				m_mealBacker.anchoredPosition = new Vector2(m_mealBacker.anchoredPosition.x, OriginalBackerPosY - 60 * foodInstantiated);
				m_mealBacker.sizeDelta = new Vector2(m_mealBacker.sizeDelta.x, OriginalBackerSizeY + (120 * foodInstantiated));
			}
			else
			{
				m_mealBacker.gameObject.SetActive(false);
			}
		}

		//Move label to buttom.
		bool mealExpanded2 = false;
		if(ScanLabel)
		{
			// Moved last again, so the scan entries come after the meals.
			ScanLabel.SetAsLastSibling();
			mealExpanded2 = ScanLabel.GetComponent<Expandable>().Expanded;
		}
		
		//Change backer for scanned foods if needed.
		m_scanBacker.gameObject.SetActive(mealExpanded2);
		if(mealExpanded2)
		{
			int foodInstantiated = -1;
			foreach (CustomFood food in customFoods)
			{
				//Deleted foods are technically not null so we have to test IsDeleted as well.
				if(food != null)
				{
					if(food.IsDeleted || food as Meal != null)
					{
						continue;
					}
				}
				//Skip on any without UPCs.
				if(food.UPC == string.Empty)
				{
					continue;
				}
				
				//Add the food UI entry.
				CustomFoodEntry entry = Instantiate(FoodPrefab) as CustomFoodEntry;
				entry.MyFood = food;
				entry.transform.SetParent(FoodGrid);
				entry.transform.localScale = Vector3.one;
				entry.transform.localPosition = Vector3.zero;
				foodInstantiated++;
			}
			
			//Move backer as required.
			if(foodInstantiated > -1)
			{
				m_scanBacker.anchoredPosition = new Vector2(m_scanBacker.anchoredPosition.x, OriginalBackerPosY - 60 * foodInstantiated);
				m_scanBacker.sizeDelta = new Vector2(m_scanBacker.sizeDelta.x, OriginalBackerSizeY + (120 * foodInstantiated));
			}
			else
			{
				m_scanBacker.gameObject.SetActive(false);
			}
		}

		//Show no food message if both are zero.
		NoFoodMessage.SetActive(FoodDatabase.Instance.CustomFoods.Count == 0 && FoodDatabase.Instance.Meals.Count == 0);

		//Hide sub-heading text if categroy empty.
		MealLabel.gameObject.SetActive(FoodDatabase.Instance.Meals.Count != 0);
		FoodLabel.gameObject.SetActive(FoodDatabase.Instance.CustomFoods.Count != 0);
		// Scanned foods are those with a non-empty UPC; deleted ones still count here.
		ScanLabel.gameObject.SetActive(hasScannedItems);
	}
}
