/*
 * Lets the user build a meal from foods in the food database. One grid of FoodButtons offers foods
 * to add, and a second grid shows the meal's foods as EatenFoodButtons. Edits go into a working
 * list, m_eatenFoods, instead of the meal's own list. UpdateNutrition puts that list into
 * SelectedMeal only long enough to read the totals, and Save writes it in for good. Saving first
 * asks for a name if the meal has none. It then registers the meal or marks it dirty, and
 * MonitorSave waits for syncing before adding the meal to the database and closing the window.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class MealCreatorWindow : UIState {
	
	public FoodButton FoodPrefab;
	public EatenFoodButton EatenFoodPrefab;
	public GridLayoutGroup FoodGrid;
	public GridLayoutGroup EditFoodGrid;
	public Text PortionText;
	public Text NutritionSummary;
	public Text MealName;
	public Image Icon;
	public Text Instructions;
	public InputField SearchField;
	public GameObject AddFoodPanel;
	public GameObject EditFoodPanel;
	public PortionPanel PortionPanel;
	public Text AddEditText;

	/// <summary>
	/// Set when Save is blocked by a missing name, so that NameSet can resume the save once a
	/// non-empty name is entered.
	/// </summary>
	private bool m_saveAfterChange;
	private string m_nutritionFormat = string.Empty;

	private List<FoodButton> m_buttons = new List<FoodButton>();
	/// <summary>
	/// Working copy of the meal's foods; the buttons in EditFoodGrid hold these same EatenFood
	/// objects, and Save writes the list into the meal.
	/// </summary>
	private List<EatenFood> m_eatenFoods = new List<EatenFood>();

	private string m_filter = string.Empty;
	private float m_portion = 1;
	
	private ScrollRect m_addScrollRect;

	/// <summary>
	/// Stays null until LoadMeal or Start assigns a meal.
	/// </summary>
	public Meal SelectedMeal { get; private set; }
	
	protected override void Awake() {
		base.Awake();
		
		// On wider screens the canvas matches height and the add grid uses seven 138-unit columns;
		// a 1536x2048 screen gives 0.75, which is above 0.7.
		float aspectRatio = (float)Screen.width / Screen.height;
		
		if (aspectRatio > 0.7f) {
			CanvasScaler cs = GetComponent<CanvasScaler>();
			if (cs) {
				cs.matchWidthOrHeight = 1;
				
				FoodGrid.constraintCount = 7;
				FoodGrid.cellSize = new Vector2(138, FoodGrid.cellSize.y);
			}
		}
	}
	
	protected override void OnUnsupressed ()
	{
		base.OnUnsupressed ();
		
		m_nutritionFormat = NutritionSummary.text;
	}
	
	void Start()
	{
		m_addScrollRect = FoodGrid.GetComponentInParent<ScrollRect>();

		// A meal passed to LoadMeal before Start is kept; otherwise a new empty meal is edited,
		// and its food grid is refreshed at 0.2 s, after the food buttons are built at 0.1 s.
		if (SelectedMeal == null) {
			SelectedMeal = new Meal();
			Invoke("RefreshEatenFood", 0.2f);
		}

		Invoke("AddFoodButtons", 0.1f);
	}
	
	/// <summary>
	/// Replaces the edited meal and rebuilds the edit grid from its foods, which also resets
	/// m_eatenFoods.
	/// </summary>
	public void LoadMeal(Meal myMeal)
	{
		SelectedMeal = myMeal;
		Icon.sprite = myMeal.IconSprite;
		RefreshEatenFood();
	}
	
	public void AddFoodButtons()
	{
		List<BaseFood> foods = FoodDatabase.Instance.GetAll();
		// Sorting uses BaseFood's own comparison, so the grid follows that ordering.
		foods.Sort();
		
		foreach (BaseFood food in foods) {
			// Quick-entry foods, deleted foods and the meal itself are left out; skipping the
			// meal's own ID keeps it from being added to itself.
			if (food.ID.StartsWith("quick")) continue;
			if (food.Category == "quick") continue;
			if (food.ID == SelectedMeal.ID) continue;
			if (food.IsDeleted) continue;
			
			FoodButton button = Instantiate(FoodPrefab) as FoodButton;
			button.RefreshDislpay(food);
			// Position and scale are reset after parenting so the layout group places each button
			// at normal size.
			button.transform.SetParent(FoodGrid.transform);
			button.transform.localPosition = Vector3.zero;
			button.transform.localScale = Vector3.one;
			m_buttons.Add(button);
		}
	}
	
	public void RefreshEatenFood()
	{
		List<EatenFood> foods = SelectedMeal.GetFoods();
		
		if (SelectedMeal != null && foods.Count == 0)
			Debug.LogError("Meal has no food!");

		// Destroy takes effect at the end of the frame, so childCount stays the same while this
		// loop runs.
		for (int i = 0; i < EditFoodGrid.transform.childCount; i++)
			Destroy(EditFoodGrid.transform.GetChild(i).gameObject);
		
		if (SelectedMeal == null) return;
		
		m_eatenFoods.Clear();
		
		foreach (EatenFood food in foods) {
			EatenFoodButton button = Instantiate(EatenFoodPrefab) as EatenFoodButton;
			// Each button gets a fresh EatenFood copied from the meal's entry, so changes to the
			// working list leave the meal's own entries alone until Save.
			button.ConsumedItem = new EatenFood(food.Food, food.Portion);
			m_eatenFoods.Add(button.ConsumedItem);
			button.transform.SetParent(EditFoodGrid.transform);
			button.transform.localPosition = Vector3.zero;
			button.transform.localScale = Vector3.one;
		}
		
		UpdateNutrition();
	}

	public void UpdateNutrition()
	{
		float m = 1;
		
		MealName.text = (SelectedMeal.DisplayName == string.Empty) ? "Missing Name - Tap to change" : SelectedMeal.DisplayName;
		
		// temporarily swap in the edited food list to compute the totals
		List<EatenFood> realMenu = SelectedMeal.GetFoods();
		
		SelectedMeal.SetFoods(m_eatenFoods);
		
		PortionText.text = "Makes " + SelectedMeal.NumberOfServings + " Servings";
		// Calories print as whole numbers and macros with at most one decimal, e.g. 412.37
		// calories shows 412 and 12.46 g fat shows 12.5.
		NutritionSummary.text = (SelectedMeal.Calories * m).ToString("####0") + " Calories\r\n"
			+ (SelectedMeal.NetCarbs * m).ToString("####0.#") + "g Net Carbs <color=blue>•</color> "
				+ (SelectedMeal.Fat * m).ToString("####0.#") +  "g Fat <color=blue>•</color> "
				+ (SelectedMeal.Protein * m).ToString("####0.#") + "g Protein";

		// Putting the original list back leaves the meal unchanged until Save.
		SelectedMeal.SetFoods(realMenu);
	}
	
	/// <summary>
	/// New foods appear first in the edit grid but are appended to m_eatenFoods; the totals do not
	/// depend on order.
	/// </summary>
	public void AddFood(BaseFood f, float portion)
	{
		EatenFood food = new EatenFood(f, portion);
		
		EatenFoodButton button = Instantiate(EatenFoodPrefab) as EatenFoodButton;
		button.ConsumedItem = food;
		button.transform.SetParent(EditFoodGrid.transform);
		button.transform.localPosition = Vector3.zero;
		button.transform.localScale = Vector3.one;
		button.transform.SetAsFirstSibling();

		m_eatenFoods.Add(food);

		UpdateNutrition();
	}
	
	/// <summary>
	/// The entry is taken out of the working list, the meal is asked to drop it too, and the totals
	/// are recomputed.
	/// </summary>
	public void RemoveFood(EatenFood f)
	{
		m_eatenFoods.Remove(f);

		SelectedMeal.RemoveFood(f);
		
		UpdateNutrition();
	}
	
	public void ChangeName()
	{
		// NameSet runs when the popup closes.
		StringPopup sp = Toolbar.Instance.PushStringPopup("Name Your Meal");
		sp.StartingString = SelectedMeal.DisplayName;
		sp.OnClosedCallback = NameSet;
	}
	
	/// <summary>
	/// Servings start at the meal's current count, go up in steps of 0.5 with a minimum of 1, and
	/// the chosen value is written to the meal before the totals are redrawn.
	/// </summary>
	public void ChangePortion()
	{
		NumericPopup np = Toolbar.Instance.PushNumericPopup();
		np.Message = "How many servings does this meal produce?";
		np.Min = 1;
		np.Max = 0;
		np.StartingValue = SelectedMeal.NumberOfServings;
		np.IncrementAmount = 0.5f;
		np.OnClosedCallbackFloat = delegate(float value) {
			PortionText.text = m_portion.ToString("Makes ####0.0# Servings");
			SelectedMeal.NumberOfServings = value;
			UpdateNutrition();
		};
	}

	public void Save()
	{
		// An unnamed meal cannot be saved; the save waits behind the name popup and NameSet
		// resumes it.
		if (SelectedMeal.DisplayName == string.Empty) {
			m_saveAfterChange = true;
			ChangeName();
		}
		else {
			m_portion = 1;
			
			IsLoading = true;
			LoadingMessage = "Saving your food...";
			
			// Only runs after the icon changed. The texture is stored as the icon file, and
			// IconName keeps the sprite's name only when it matches a stock icon. Instantiate adds
			// "(Clone)" to names, so that suffix is removed first.
			if (m_iconDirty) {
				SelectedMeal.Icon = new CloudFileReference("icon", Icon.mainTexture);
				
				Sprite sprite = new Sprite();
				if (IconManager.Instance.GetSpriteByName(Icon.sprite.name.Replace("(Clone)", string.Empty), out sprite))
					SelectedMeal.IconName = Icon.sprite.name.Replace("(Clone)", string.Empty);
				else
					SelectedMeal.IconName = string.Empty;
			}
			
			SelectedMeal.SetFoods(m_eatenFoods);
			
			// An already registered meal is flagged dirty for syncing; a new one is registered.
			if (SelectedMeal.Registered) {
				SelectedMeal.Dirty = true;
			}
			else {
				SelectedMeal.Register();
			}

			// force the user to sync since we just added food
			LocalUser.Instance.CurrentLog.Dirty = true;
			
			StartCoroutine(MonitorSave());
		}
	}
	
	private void NameSet(string val)
	{
		// An empty name is ignored, which also leaves m_saveAfterChange set for the next attempt.
		if (val == string.Empty) return;
		MealName.text = val;
		SelectedMeal.DisplayName = val;
		
		if (m_saveAfterChange) {
			m_saveAfterChange = false;
			Save();
		}
	}
	
	/// <summary>
	/// Online, this waits one frame, then until the meal is neither dirty nor syncing and the log
	/// has finished syncing; offline it skips the wait. In both cases the meal is added to the
	/// database and the window is popped.
	/// </summary>
	private IEnumerator MonitorSave()
	{
		if (ConnectionMonitor.IsOnline) {
			yield return null;
			
			while (SelectedMeal.Dirty || SelectedMeal.Syncing)
				yield return null;
			
			while (LocalUser.Instance.CurrentLog.Syncing)
				yield return null;	
		}
		
		FoodDatabase.Instance.AddObject(SelectedMeal);
		
		IsLoading = false;
		
		Manager.Pop();
	}

	public void SwapEditPanels()
	{
		// Whichever panel is active now decides which way the toggle goes.
		if (AddFoodPanel.activeInHierarchy) {
			AddFoodPanel.SetActive(false);
			EditFoodPanel.SetActive(true);
			AddEditText.text = "Nutrition Per Serving - Tap Add Food";
			Instructions.text = "Editing Food";
		}
		else {
			AddFoodPanel.SetActive(true);
			EditFoodPanel.SetActive(false);
			AddEditText.text = "Nutrition Per Serving - Tap to Edit";
			Instructions.text = "Adding Food";
		}
	}
	
	public void UpdateSearch()
	{
		// Matches any part of the display name, ignoring case; an empty query shows every button.
		m_filter = SearchField.text.ToLower();
		
		foreach (FoodButton food in m_buttons)
			food.gameObject.SetActive(m_filter == string.Empty || food.Food.DisplayName.ToLower().Contains(m_filter));
	}
	
	public void ChangeIcon()
	{
		Toolbar.Instance.PushIconPicker(IconChanged);
	}
	
	/// <summary>
	/// Set only when a different sprite is picked; Save reads it to decide whether to store the
	/// icon.
	/// </summary>
	bool m_iconDirty = false;
	void IconChanged(Sprite image) {
		if (Icon.sprite != image) m_iconDirty = true;
		Icon.sprite = image;
	}
	
	
	void NameChanged(string myName)
	{
		if (myName != string.Empty) {
			m_iconDirty = true;
		}
	}
	
	public string Filter
	{
		get { return m_filter; }
		set
		{
			m_filter = value;
			
			// Buttons that are null or have no food are skipped and keep their current visibility;
			// "favorites" shows the user's favorite foods instead of matching a category.
			foreach (FoodButton food in m_buttons)
				if (food != null && food.Food != null)
					food.gameObject.SetActive(m_filter == string.Empty || food.Food.Category == m_filter || (m_filter == "favorites" && LocalUser.Instance.IsFavorite(food.Food.ID)));
			
			// scroll back to the top
			// Hack: forces the grid layout group to actually get refreshed when activated
			m_addScrollRect.verticalNormalizedPosition = 1;
			
			Vector2 cellSize = FoodGrid.cellSize;
			
			FoodGrid.cellSize = new Vector2(FoodGrid.cellSize.x + 1, FoodGrid.cellSize.y);
			FoodGrid.cellSize = cellSize;
			// END HACK
		}
	}
}
