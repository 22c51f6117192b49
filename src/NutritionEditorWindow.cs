/*
 * Edits one food's nutrition values through popups and saves it. SetValue opens a popup for the
 * named field, and each setter writes the value to EditedFood and refreshes the NutritionLabel. A
 * search can pull values from a remote nutrition database and show up to five results in a verify
 * window. Save checks fiber against carbs and updates favorites. Offline, it only stores the food
 * locally. Online, it waits for a registered food to sync, or registers a new food with
 * FoodCreated as the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class NutritionEditorWindow : UIState {
	
	public NutritionLabel Label;
	public Text FoodName;
	public GameObject NutritionixLabel;

	/// <summary>
	/// Set by SetName; Save then asks an open CalculatorWindow to reload the food.
	/// </summary>
	private bool m_nameChanged;
	private BaseFood m_food;

	/// <summary>
	/// Setting this pushes the food into the label first, which may strip a serving suffix from the
	/// name, and then shows the resulting name.
	/// </summary>
	public BaseFood EditedFood {
		get { return m_food; }
		set {
			m_food = value;
			Label.SetFood(value);
			FoodName.text = m_food.DisplayName;
		}
	}

	/// <summary>
	/// When true, Save also registers a BrandedFood copy of a CustomFood.
	/// </summary>
	public bool CreateNewBrandedFood { get; set; }

	protected override void Awake()
	{
		base.Awake();
		
		float aspectRatio = (float)Screen.width / Screen.height;
		
		// An aspect ratio above 0.6 (1080x1620 gives 0.667) makes the canvas match height.
		if (aspectRatio > 0.6f) {
			CanvasScaler cs = GetComponent<CanvasScaler>();
			if (cs) {
				cs.matchWidthOrHeight = 1;
			}
		}
	}

	void Start() {
		if (EditedFood == null) return;
		
		// A food without a name opens the name popup straight away.
		if (EditedFood.DisplayName == string.Empty) 
			SetValue("DisplayName");
	}
	
	
	/// <summary>
	/// Chooses a popup by field name; any other name does nothing. ServingSize and ServingType
	/// share a chain: this popup asks for the amount, then SetServingSize asks for the unit.
	/// </summary>
	public void SetValue(string name)
	{
		if (name == "DisplayName")
		{
			StringPopup sp = Toolbar.Instance.PushStringPopup("Food Name");
			sp.StartingString = EditedFood.DisplayName;
			sp.OnClosedCallback = SetName;
			sp.OnCancelledCallback = NameCancelled;
		}
		else if (name == "ServingSize" || name == "ServingType")
		{
			NumericPopup np = Toolbar.Instance.PushNumericPopup();
			np.Message = "Serving Size";
			np.StartingValue = EditedFood.ServingSizeWeight;
			np.Min = 0;
			np.Max = 9999;
			np.IncrementAmount = (float)0.1;
			np.OnClosedCallbackFloat = SetServingSize;
		}
		else if (name == "Calories")
		{
			NumericPopup np = Toolbar.Instance.PushNumericPopup();
			np.Message = name;
			np.StartingValue = EditedFood.Calories;
			np.Min = 0;
			np.Max = 99999;
			// Calories are whole numbers, so this popup uses the int callback.
			np.OnClosedCallback = SetCalories;
		}
		else if (name == "Fat")
		{
			NumericPopup np = Toolbar.Instance.PushNumericPopup();
			np.Message = name;
			np.StartingValue = EditedFood.Fat;
			np.Min = 0;
			np.Max = 9999;
			np.IncrementAmount = (float)0.1;
			np.OnClosedCallbackFloat = SetFat;
		}
		else if (name == "Carbs")
		{
			NumericPopup np = Toolbar.Instance.PushNumericPopup();
			np.Message = "Carbohydrates";
			np.StartingValue = EditedFood.Carbs;
			np.Min = 0;
			np.Max = 9999;
			np.IncrementAmount = (float)0.1;
			np.OnClosedCallbackFloat = SetCarbs;
		}
		else if (name == "Fiber")
		{
			NumericPopup np = Toolbar.Instance.PushNumericPopup();
			np.Message = name;
			np.StartingValue = EditedFood.Fiber;
			np.Min = 0;
			np.Max = 9999;
			np.IncrementAmount = (float)0.1;
			np.OnClosedCallbackFloat = SetFiber;
		}
		else if (name == "Protein")
		{
			NumericPopup np = Toolbar.Instance.PushNumericPopup();
			np.Message = name;
			np.StartingValue = EditedFood.Protein;
			np.Min = 0;
			np.Max = 9999;
			np.IncrementAmount = (float)0.1;
			np.OnClosedCallbackFloat = SetProtein;
		}
		else if (name == "Category")
		{
			ListSelectionPopup lp = Toolbar.Instance.PushSelectionPopup("Food Category");
			lp.ItemSelectedCallback = SetCategory;
			
			// "quick" is never offered, and "custom" is shown as "My Foods" only for foods that
			// are not BrandedFood; the food's current category is preselected.
			foreach (string cat in FoodDatabase.Instance.Categories) {
				if (cat == "quick")
					continue;
				if (cat == "custom") {
					if (!(EditedFood is BrandedFood))
						lp.AddData("My Foods", cat, (EditedFood.Category == cat));
				}
				else
					lp.AddData(cat, cat, (EditedFood.Category == cat));
			}
		}
	}

	void SetCategory (object val)
	{
		EditedFood.Category = val.ToString();
		Label.Refresh();
	}

	void NameCancelled()
	{
		if (FoodName.text == string.Empty)
			FoodName.text = "Missing Name";
	}

	/// <summary>
	/// An empty entry keeps the old name but displays "Missing Name"; m_nameChanged is set either
	/// way.
	/// </summary>
	void SetName(string val)
	{
		if (val != string.Empty)
			EditedFood.DisplayName = val;
		else
			val = "Missing Name";

		FoodName.text = val;
		
		m_nameChanged = true;
	}

	public void SearchDatabase()
	{
		// Without a real name on screen, the user is asked for a search term first.
		if (FoodName.text == string.Empty || FoodName.text == "Missing Name") {
			StringPopup sp = Toolbar.Instance.PushStringPopup("Enter the food name to search for...");
			sp.OnClosedCallback += delegate(string value) {
				StartCoroutine(FindFoodValues(value));
			};
		}
		else {
			StartCoroutine(FindFoodValues(FoodName.text));
		}
	}

	IEnumerator FindFoodValues(string name)
	{
		IsLoading = true;
		LoadingMessage = "Searching Extended Database...";
		
		// Requests the first results, limited to the nutrition fields parsed below, with the name
		// URL-escaped.
		string url = "https://api.nutritionix.com/v1_1/search/" + WWW.EscapeURL(name) + "?results=0%3A5&fields=item_name%2Cnf_calories%2Cnf_total_carbohydrate%2Cnf_protein%2Cnf_total_fat%2Cnf_dietary_fiber%2Cnf_serving_size_qty%2Cnf_serving_size_unit%2Citem_id&appId=YOUR_APP_ID&appKey=YOUR_APP_KEY";
		WWW w = new WWW(url);
		
		yield return w;
		
		// A request error ends the search with only a log entry.
		if (w.error != null && w.error != string.Empty && w.error.Length > 0) {
			Debug.LogError("Nutritionix Error: " + w.error);
			IsLoading = false;
			yield break;
		}
		
		SimpleJSON.JSONClass parsedData = SimpleJSON.JSON.Parse(w.text) as SimpleJSON.JSONClass;
		
		if (parsedData == null) {
			Debug.LogError("Parsing data error!!");
			Debug.LogError(w.text);
			PopToDefault();
			IsLoading = false;
			yield break;
		}
		
		List<BaseFood> results = new List<BaseFood>();

		// Items come from any array at the top level of the response; items with no fields object
		// are skipped.
		foreach (SimpleJSON.JSONNode child in parsedData.Childs)
		{	
			if (child is SimpleJSON.JSONArray) {
				SimpleJSON.JSONArray items = child as SimpleJSON.JSONArray;
				
				foreach (SimpleJSON.JSONClass item in items.Childs) {
					SimpleJSON.JSONClass fields = item["fields"] as SimpleJSON.JSONClass;
          
					if (fields == null) continue;

					CustomFood food = new CustomFood();

					food.ID = Guid.NewGuid().ToString();
					food.DisplayName = BarcodeScanner.HtmlDecode(fields["item_name"]);
					// Calories are truncated to an int.
					food.Calories = (int)fields["nf_calories"].AsFloat;
					food.Fat = fields["nf_total_fat"].AsFloat;
					food.Carbs = fields["nf_total_carbohydrate"].AsFloat;
					food.Fiber = fields["nf_dietary_fiber"].AsFloat;
					food.Protein = fields["nf_protein"].AsFloat;
					food.ServingSizeWeight = fields["nf_serving_size_qty"].AsFloat;
					food.ServingSizeLabelWeight = fields["nf_serving_size_unit"].Value;


					// Missing calories are estimated as 9 per gram of fat plus 4 per gram of
					// protein and of net carbs, e.g. 10 g fat, 5 g protein, 30 g carbs and 6 g
					// fiber give 90 + 20 + 96 = 206.
					if (food.Calories == 0)
					{
						food.Calories = (int)((food.Fat*9) + (food.Protein*4) + ((food.Carbs - food.Fiber)*4));
					}

					results.Add(food);
					
				}
			}
		}

		IsLoading = false;
		
		// With no results the editor stays as it is.
		if (results.Count > 0)
		{
			VerifyNutritionWindow verify = Toolbar.Instance.PushVerifyNutritionWindow();
			verify.ShowBackButton = true;
			verify.LoadResults(results);
		}
	}

	void PickItemResults(object result)
	{
		if (result == null)
			return;

		EditedFood = result as CustomFood;

		NutritionixLabel.SetActive(true);
	}

	void SetCalories(int val)
	{
		EditedFood.Calories = val;
		Label.Refresh();
	}

	void SetServingSize(float val)
	{
		EditedFood.ServingSizeWeight = val;

		StringPopup sp = Toolbar.Instance.PushStringPopup("Serving Size Type");
		sp.StartingString = EditedFood.ServingSizeLabelWeight;
		(sp.TextField.placeholder as Text).text = "Ex. Tbsp";

		sp.OnClosedCallback = SetServingType;

		Label.Refresh();
	}

	void SetServingType(string val)
	{
		if (val != string.Empty)
			EditedFood.ServingSizeLabelWeight = val;

		Label.Refresh();
	}

	void SetFat(float val)
	{
		EditedFood.Fat = val;
		Label.Refresh();
	}

	void SetCarbs(float val)
	{
		EditedFood.Carbs = val;
		Label.Refresh();
	}

	/// <summary>
	/// Fiber that exceeds carbs by less than 0.1 g, e.g. 12.05 against 12, is set equal to carbs so
	/// that net carbs come out as 0.
	/// </summary>
	void SetFiber(float val)
	{
		float diff = val - EditedFood.Carbs;

		if (diff < 0.1f && diff > 0.0f) // Fiber and Carbs are very close, use carbs as the Fiber number to make net carb 0
		{
			EditedFood.Fiber = EditedFood.Carbs;
		}
		else {
			EditedFood.Fiber = val;
		}
		
		Label.Refresh();
	}

	void SetProtein(float val)
	{
		EditedFood.Protein = val;
		Label.Refresh();
	}

	public void Save()
	{
		// Fiber up to 0.1 g above carbs passes; with 10 g carbs, fiber of 10.2 blocks the save.
		if (EditedFood.Fiber - 0.1f > EditedFood.Carbs) {
			Toolbar.Instance.ShowMessage("Fiber needs to be equal to or less than the number of carbs. Net carbs will automatically be calculated, please enter the total carbs.", "OK", string.Empty);
			return;
		}
		
		EditedFood.IsDeleted = false;
		
		if (Label.FavoriteToggle.isOn)
			LocalUser.Instance.AddFavorite(EditedFood.ID);
		else
			LocalUser.Instance.RemoveFavorite(EditedFood.ID);
		
		// Offline, the food is only stored locally and the window closes.
		if (!ConnectionMonitor.IsOnline) {
			FoodDatabase.Instance.AddObject(EditedFood);
			PopFromStack();
			Toolbar.Instance.ShowMessage("You are working offline. This food will be synchronized to the cloud next time you connect.", "OK", string.Empty);
			return;
		}

		// this is the updated of a food we were adding a portion of!
		if (m_nameChanged && CalculatorWindow.Instance != null)
			CalculatorWindow.Instance.ReloadFood();
		
		if (EditedFood.Registered) {
			EditedFood.Dirty = true;
			
			StartCoroutine(MonitorSave());
		}
		else {
			IsLoading = true;
			LoadingMessage = "Saving...";
			
			// FoodCreated runs when registration finishes.
			EditedFood.Register(FoodCreated);
		}
		
		if (CreateNewBrandedFood && EditedFood is CustomFood) {
			BrandedFood newBranded = new BrandedFood(EditedFood as CustomFood);
			
			// don't wait around for this, just fire it off
			newBranded.Register();
		}
	}
	
	/// <summary>
	/// Adds the food to the database first, then keeps the loading screen up until syncing clears
	/// Dirty and Syncing.
	/// </summary>
	IEnumerator MonitorSave()
	{
		IsLoading = true;
		LoadingMessage = "Saving...";
		
		FoodDatabase.Instance.AddObject(EditedFood);
		
		while (EditedFood.Dirty || EditedFood.Syncing)
			yield return null;
		
		IsLoading = false;
		PopFromStack();
	}
	
	/// <summary>
	/// The food is stored locally whether or not registration failed; only the message differs,
	/// with "custom" shown as "My Foods".
	/// </summary>
	void FoodCreated(SyncObject appObj, bool failed)
	{
		FoodDatabase.Instance.AddObject(EditedFood);
		IsLoading = false;
		
		if (failed) {
			PopFromStack();
			Toolbar.Instance.ShowMessage("There was a network error saving this food to the cloud. It will sync next time you start the app.", "OK", string.Empty);
		}
		else {
			PopFromStack();
			string cat = EditedFood.Category;
			if (cat == "custom") cat = "My Foods";
			
			Toolbar.Instance.ShowMessage(EditedFood.DisplayName +" has been added to the " + cat + " category.", "OK", string.Empty);
		}
	}

	public void NutritionixTapped()
	{
		Application.OpenURL("https://www.nutritionix.com/business/api");
	}

	/// <summary>
	/// After this window is popped, an editor now on top is popped too. Each such pop runs this
	/// override again, so every editor stacked directly beneath closes as well.
	/// </summary>
	public override void PopFromStack()
	{
		base.PopFromStack();
		
		if (Manager.CurrentState is NutritionEditorWindow)
			Manager.CurrentState.PopFromStack();
	}
}
