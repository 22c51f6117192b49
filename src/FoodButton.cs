/*
 * A grid button for one food. It shows the food's name and nutrition, tints its background when
 * the food would exceed the user's remaining carbs, protein or fat, and logs the food to the
 * calculator, or to a MealCreatorWindow when that is its parent UIState. LoadFood or
 * RefreshDislpay copies a BaseFood into the public fields that the preview text and colouring
 * read. If Start finds no food loaded, it builds one from those inspector fields instead. Tapped
 * handles a tap: quick IDs ask for an amount, and other foods may first ask about ending an active
 * fast, then either eat at once (one-touch) or open a preview. Only one preview is open at a time,
 * tracked by the static s_displayingButton, and the portion panel writes the chosen portion back
 * through PortionFormatter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class FoodButton : MonoBehaviour {

    public string Category;

    public int Calories;
    public float Carbs;
    public float Fiber;
    public float Fat;
    public float Protein;
    public float PortionSize;

    public string ID = string.Empty;
    public string PortionInfo = string.Empty;

    public bool IsEatenFood {
        get;
        set;
    }

    public Image IconHolder;
    public Image IconPreview;
    public Text DisplayName;

    public RectTransform PreviewPanel;
    public GameObject ButtonPreviewPanel;

    public Text PreviewTitle;
    public Text NutritionText;
    public Text AmountText;

    public Text EatButtonText;
    public Text MealButtonText;

    public Image Background;
    public Image FavoriteStar;

    public BaseFood Food {
        get;
        protected set;
    }

    public EatenFood EatenFood {
        get;
        private set;
    }

    public Color TooMuchCarbsColor = Color.red;
    public Color TooMuchFatColor = Color.green;
    public Color TooMuchProteinColor = Color.yellow;

    /// <summary>
    /// Shared by every button. ShowPreviewPanel closes the previous holder first, and EatFood does
    /// nothing while any button's preview is open.
    /// </summary>
    protected static FoodButton s_displayingButton = null;
    /// <summary>
    /// Keyed by food ID and filled in RefreshDislpay. The first button registered for an ID is kept
    /// and later ones are not added.
    /// </summary>
    public static Dictionary<string, FoodButton> ButtonList = new Dictionary<string, FoodButton>();

    public static bool PreviewOpen {
        get { return s_displayingButton != null; }
    }

    private const float HOLD_TIME = 0.04f;

    /// <summary>
    /// Set while a hold is active in one-touch mode, so ClosePreviewWindow is ignored until the
    /// button is released.
    /// </summary>
    private bool m_lockPreview = false;
    private bool m_previewOn = false;
    private Color m_normalColor = Color.white;
    private bool m_colorChanged = false;
    /// <summary>
    /// Multiplier applied to the food's values. It is set by the portion panel through
    /// PortionFormatter or by the quick-add popup, and reset to 1 after each eat.
    /// </summary>
    private float m_portion = 1;
    private UIState m_parent;
    private MealCreatorWindow m_mealCreator;

    /// <summary>
    /// Example: Carbs 20 and Fiber 5 give 15.
    /// </summary>
    public float NetCarbs {
        get { return Carbs - Fiber;}
    }

	// Use this for initialization
	protected void Start () 
    {
        // The parent decides the mode. Under a MealCreatorWindow the eat label becomes "Add" and
        // the meal selector's parent object is hidden.
        m_parent = GetComponentInParent<UIState>();
        if (m_parent is MealCreatorWindow) {
            m_mealCreator = m_parent as MealCreatorWindow;
            if (EatButtonText)
                EatButtonText.text = "Add";
            if (MealButtonText)
                MealButtonText.rectTransform.parent.gameObject.SetActive(false);
        }

        // Returning here also skips the event subscriptions and the hold setup below.
        if(FoodDatabase.Instance == null)
            return;

        // If new quick add
        if (Food == null) {
            BaseFood food = new BaseFood();
            food.ID = ID;
            food.DisplayName = DisplayName.text;
            food.Calories = Calories;
            food.Fat = Fat;
            food.Carbs = Carbs;
            food.Protein = Protein;
            food.Fiber = Fiber;
            food.ServingSizeWeight = PortionSize;
            food.ServingSizeLabelWeight = PortionInfo;
            FoodDatabase.Instance.AddObjectLocal(food);
            Food = food;
        }

        // Both subscriptions are removed again in OnDestroy.
        LocalUser.Instance.OnNutritionUpdated += LocalUser_Instance_OnNutritionUpdated;
        FoodDatabase.Instance.OnItemUpdated += Instance_OnItemUpdated;
        HandleHold();
	}

    /// <summary>
    /// Subscribes to this food's own update and removal events before copying its data into the
    /// button.
    /// </summary>
    public void LoadFood(BaseFood food) {
        Food = food;
        Food.OnUpdated += OnFoodUpdated;
        Food.OnRemoved += OnFoodRemoved;
        RefreshDislpay(food);
    }

    /// <summary>
    /// The database raises this for every item, so it is filtered by reference equality with this
    /// button's Food.
    /// </summary>
    void Instance_OnItemUpdated(object sender, EventArgs e)
    { 
        if(sender == Food)
            OnFoodUpdated(sender,e);
    }

    /// <summary>
    /// Does nothing without a HoldButton component. Releasing only unlocks the preview and does not
    /// close it.
    /// </summary>
    private void HandleHold() {
        HoldButton holdButton = GetComponent<HoldButton>();
        if (holdButton) {
            holdButton.OnButtonHeld += (object sender, EventArgs e) => {
                if (LocalUser.Instance.UsesOneTouchEat) {
                    ShowPreviewPanel();
                    m_lockPreview = true;
                }
            };
            holdButton.OnButtonReleased += (object sender, EventArgs e) => {
                m_lockPreview = false;
            };
        }
    }

    void OnDisable()
    {}

    void OnDestroy()
    {
        if (Food != null) {
            Food.OnRemoved -= OnFoodRemoved;
            Food.OnUpdated -= OnFoodUpdated;
        }
        LocalUser.Instance.OnNutritionUpdated -= LocalUser_Instance_OnNutritionUpdated;
        FoodDatabase.Instance.OnItemUpdated -= Instance_OnItemUpdated;
    }

    /// <summary>
    /// Destroying the object runs OnDestroy, which unsubscribes from the food and global events.
    /// </summary>
    void OnFoodRemoved(object sender, EventArgs e) {
        BaseFood food = sender as BaseFood;
        if (food.ID == ID) {
            Destroy(gameObject);
        }
    }

    void LocalUser_Instance_OnNutritionUpdated(object sender, EventArgs e)
    {
        UpdateColors();
    }

    void OnFoodUpdated(object sender, EventArgs e)
    {
        BaseFood food = sender as BaseFood;
        if(food != null)
            RefreshDislpay(food);
    }

    /// <summary>
    /// Example with m_portion 0.5, Calories 150, NetCarbs 15, Fat 3 and Protein 10: the text reads
    /// "75 Calories" and "7.5g Net Carbs • 1.5g Fat • 5g Protein", with rich-text colour tags
    /// around the bullets.
    /// </summary>
    void UpdatePreviewPanel()
    {
        float multiplier = m_portion;
        PreviewTitle.text = DisplayName.text;
        NutritionText.text = GetConvertedString(multiplier) + "\r\n" + (Calories * multiplier).ToString("####0") + " Calories";
        AmountText.text = (NetCarbs * multiplier).ToString("####0.#") + "g Net Carbs <color=blue>•</color> " + (Fat * multiplier).ToString("####0.#") + "g Fat <color=blue>•</color> " + (Protein * multiplier).ToString("####0.#") + "g Protein";
    }

    void OnEnable()
    {
        UpdateDisplay();
    }

    /// <summary>
    /// Changes the name only for eaten portions below 0.9. Exact matches get a fraction prefix, so
    /// 0.5 gives "1/2 Name", and any other value is printed with "0.##", so 0.6 gives "0.6 Name".
    /// </summary>
    public void UpdateDisplay()
    {
        if (EatenFood != null && EatenFood.Portion < .9f) {
            if ((float)EatenFood.Portion == .75f)
                DisplayName.text = "3/4 " + EatenFood.Food.DisplayName;
            else if ((float)EatenFood.Portion == .5f)
                DisplayName.text = "1/2 " + EatenFood.Food.DisplayName;
            else if ((float)EatenFood.Portion == .33f)
                DisplayName.text = "1/3 " + EatenFood.Food.DisplayName;
            else if ((float)EatenFood.Portion == .25f)
                DisplayName.text = "1/4 " + EatenFood.Food.DisplayName;
            else
                DisplayName.text = EatenFood.Portion.ToString("0.##") + " " + EatenFood.Food.DisplayName;
        }	
    }

    public void RefreshDislpay(BaseFood food)
    {
        // Besides the UI, this also renames the GameObject after the food.
        ID = food.ID;
        name = food.DisplayName;
        Category = food.Category;
        Calories = food.Calories;
        Carbs = food.Carbs;
        Fiber = food.Fiber;
        Protein = food.Protein;
        Fat = food.Fat;
        PortionSize = food.ServingSizeWeight;
        PortionInfo = food.ServingSizeLabelWeight;

        if (IconHolder != null)
        {
            IconHolder.sprite = food.IconSprite;
            IconPreview.sprite = IconHolder.sprite;
        }

        DisplayName.text = food.DisplayName;
        Food = food;

        if (!ButtonList.ContainsKey(ID))
            ButtonList.Add(ID, this);

        UpdateDisplay();
        UpdateColors();
    }

    public void EatFood() {
        
        // Blocked when the parent is missing or suppressed, or while any preview is open.
        if(m_parent == null || s_displayingButton != null || m_parent.Supressed) 
            return;

        if (!m_previewOn) {
            string currentMeal = CalculatorWindow.Instance.CurrentMeal;
            // Quick items other than "quickwater" are logged with no meal. CurrentMeal is cleared
            // around the call and restored afterwards.
            if (ID.StartsWith("quick") && ID != "quickwater")
                CalculatorWindow.Instance.CurrentMeal = string.Empty;

            if (m_mealCreator) {
                m_mealCreator.AddFood(Food, m_portion);
            } else {
                CalculatorWindow.Instance.EatFood (Food, m_portion);
            }

            if (ID.StartsWith("quick") && ID != "quickwater")
                CalculatorWindow.Instance.CurrentMeal = currentMeal;

            m_portion = 1;
            UpdatePreviewPanel();
        }
    }

    /// <summary>
    /// The star colour is set to match the new state: yellow for added, white for removed.
    /// </summary>
    public void ToggleFavorite()
    {
        bool isFavorited = LocalUser.Instance.IsFavorite(Food.ID);
        if (isFavorited)
        {
            FavoriteStar.color = Color.white;
            LocalUser.Instance.RemoveFavorite(Food.ID);
        }
        else
        {
            FavoriteStar.color = Color.yellow;
            LocalUser.Instance.AddFavorite(Food.ID);
        }
    }

    /// <summary>
    /// Closes this button's preview as soon as its parent is gone or suppressed.
    /// </summary>
    void Update()
    {
        if (m_parent == null || m_parent.Supressed) {
            if (m_previewOn)
                ClosePreviewWindow();
            return;
        }
    }

    /// <summary>
    /// Checks carbs, then protein, then fat, and only the first one exceeded is shown. Values under
    /// 1 never tint. Example: NetCarbs 15 with CarbsLeft 10 shows the carbs colour even if the fat
    /// is also over. White is restored only after an earlier tint.
    /// </summary>
    public void UpdateColors()
    {
        if (m_mealCreator != null) {
            // We're in the meal creator, don't do any coloring
            Debug.LogError("Meal creator is active");
            return;
        }
        
        if (NetCarbs >= 1 && NetCarbs > LocalUser.Instance.CarbsLeft)
        {
            Background.color = TooMuchCarbsColor;
            m_colorChanged = true;
        }
        else if (Protein >= 1 && Protein > LocalUser.Instance.ProteinLeft)
        {
            Background.color = TooMuchProteinColor;
            m_colorChanged = true;
        }
        else if (Fat >= 1 &&  Fat > LocalUser.Instance.FatLeft)
        {
            Background.color = TooMuchFatColor;
            m_colorChanged = true;
        }
        else if(m_colorChanged)
        {
            Background.color = m_normalColor;  
            m_colorChanged = false;
        }
    }

    public void Tapped() {
        if (ID.StartsWith("quick") && ID != "quickwater") {
            HandleQuickFoodTap();
        } else {
            LocalUser localUser = LocalUser.Instance;
            // The dialog is skipped while LastAskedEatFastTime is still in the future.
            if(LocalUser.Instance.HasFastingPro && localUser.CurrentFast != null && localUser.CurrentFast.FastActive && localUser.LastAskedEatFastTime <= System.DateTime.UtcNow)
                Toolbar.Instance.ShowYesNoDialog("It looks like you have a fast currently going!\n\nDo you want to end your Fast now?",EndFastResult,"Fast Active!");
            else
                FoodActivate();
        }
    }

    /// <summary>
    /// A second tap closes an open preview. In one-touch mode it eats a full portion with no meal
    /// set, and otherwise it opens the preview.
    /// </summary>
    private void FoodActivate()
    {
        if(m_previewOn)
            ClosePreviewWindow();
        else if(LocalUser.Instance.UsesOneTouchEat)
        {
            if (!m_previewOn)
            {
                string currentMeal = CalculatorWindow.Instance.CurrentMeal;
                CalculatorWindow.Instance.CurrentMeal = string.Empty;
                m_portion = 1;
                EatFood();
                CalculatorWindow.Instance.CurrentMeal = currentMeal;
            }
        }
        else
            ShowPreviewPanel();
    }

    /// <summary>
    /// Response 2 ends the fast now and marks it dirty. Response 1 postpones the next prompt by one
    /// hour. After any response the fast check runs and the original tap continues through
    /// FoodActivate.
    /// </summary>
    private void EndFastResult(int response_)
    {
        if(response_ == 2)
        {
            FastLog currentFast = LocalUser.Instance.CurrentFast;
            currentFast.Set("EndDate",DateTime.UtcNow);
            currentFast.FastActive = false;
            currentFast.Dirty = true;
        }
        else if(response_ == 1)
        {
            LocalUser.Instance.LastAskedEatFastTime = DateTime.UtcNow.AddHours(1);
        }

        CalculatorWindow.Instance.EndOfFastCheck();
        FoodActivate();
    }

    /// <summary>
    /// The popup value becomes m_portion, so the quick food is scaled by the amount entered.
    /// EatFood is called by name through Invoke after 0.03 seconds, so renaming it breaks this
    /// path. IDs other than quickcarbs and quickfat get the protein message.
    /// </summary>
    private void HandleQuickFoodTap() {
        NumericPopup popup = Toolbar.Instance.PushNumericPopup();
        popup.StartingValue = 1;
        popup.IncrementAmount = .1f;
        popup.Min = 0;
        popup.Max = 0;
        popup.OnClosedCallbackFloat = (float value) => {
            m_portion = value;
            Invoke ("EatFood", .03f);
        };

        if (ID == "quickcarbs")
            popup.Message = "Grams of carbs to add...";
        else if (ID == "quickfat")
            popup.Message = "Grams of fat to add...";
        else 
            popup.Message = "Grams of protein to add...";
    }

    public void ShowPreviewPanel()
    {
        if(s_displayingButton != null)
            s_displayingButton.ClosePreviewWindow();
        
        UpdatePreviewPanel();
        PreviewPanel.gameObject.SetActive(true);
        ButtonPreviewPanel.SetActive(true);
        
        if (m_mealCreator) {
            // The portion panel gets 1/ServingSizeWeight here and 0.1/ServingSizeWeight for the
            // calculator. With a serving weight of 100 that is 0.01 or 0.001. The panel calls
            // PortionFormatter back.
            m_mealCreator.PortionPanel.Show(1f / Food.ServingSizeWeight, PortionFormatter);
        }
        else {
            CalculatorWindow.Instance.PortionPanel.Show(0.1f / Food.ServingSizeWeight, PortionFormatter);
            Debug.LogError("Show calc portions");
        }

        m_previewOn = true;
        s_displayingButton = this;

		// Aligns the panel's x with the grid scroll rect plus 22.5, keeping its own y and z, and
		// clears any inherited rotation.
		PreviewPanel.position = new Vector3(
            CalculatorWindow.Instance.GridScrollRect.gameObject.transform.position.x + 22.5f,
                             PreviewPanel.position.y, PreviewPanel.position.z);
		PreviewPanel.rotation = Quaternion.identity;
		
        if (m_mealCreator != null) {
            ScrollRectEnsureVisible scrollRectEnsureVisible = m_mealCreator.FoodGrid.GetComponentInParent<ScrollRectEnsureVisible>();
            // Screens under 900 pixels tall use a vertical offset of 150 when centring.
            if (Screen.height < 900)
                scrollRectEnsureVisible.YOffset = 150;
            scrollRectEnsureVisible.CenterOnItem((RectTransform)transform);
            scrollRectEnsureVisible.CenterOnItem((RectTransform)transform);
        } else {
            ScrollRectEnsureVisible scrollRectEnsureVisible = CalculatorWindow.Instance.GridScrollRect.GetComponent<ScrollRectEnsureVisible>();
            if (Screen.height < 900)
                scrollRectEnsureVisible.YOffset = 150;
            scrollRectEnsureVisible.CenterOnItem((RectTransform)transform);
        }

        // The star colour is refreshed only when a FitnessLibrary instance exists.
        if (FitnessLibrary.Instance != null) {
            if (LocalUser.Instance.IsFavorite(ID))
                FavoriteStar.color = Color.yellow;
            else
                FavoriteStar.color = Color.white;
        }

        MealButtonText.text = CalculatorWindow.Instance.CurrentMeal;
        // An empty meal is shown as "None".
        if (MealButtonText.text == string.Empty)
            MealButtonText.text = "None";
    }

    /// <summary>
    /// Ignored while a hold lock is active. Only the calculator path also unlocks scrolling.
    /// </summary>
    public void ClosePreviewWindow() {

        if(m_lockPreview)
            return;
        
        if(m_previewOn)
        {
            PreviewPanel.gameObject.SetActive(false);
            ButtonPreviewPanel.SetActive(false);
            m_previewOn = false;
            s_displayingButton = null;
            if (m_mealCreator) {
                m_mealCreator.PortionPanel.Hide();
            } else {
                CalculatorWindow.Instance.PortionPanel.Hide();
                CalculatorWindow.Instance.ScrollingLocked = false;
            }
        }
    }

    public void EditFoodClicked()
    {
    }

    public void PortionTapped(float value) 
    {
    }

    public string GetConvertedString(float multiplier) 
    {
        if (Food == null)
            return string.Empty;
        return Food.GetPortionString(multiplier);
    }

    /// <summary>
    /// This has a side effect: it stores the value as m_portion, so the next eat uses the portion
    /// shown in the panel.
    /// </summary>
    string PortionFormatter(float value) {
        m_portion = value;
        UpdatePreviewPanel();
        return GetConvertedString(value);
    }

    /// <summary>
    /// Cycles Breakfast, Lunch, Dinner, Snack, none, then back to Breakfast. Any other CurrentMeal
    /// value is left unchanged.
    /// </summary>
    public void SetMeal() {
        if (CalculatorWindow.Instance.CurrentMeal == "Breakfast") {
            CalculatorWindow.Instance.CurrentMeal = "Lunch";
            MealButtonText.text = "Lunch";
        } else if (CalculatorWindow.Instance.CurrentMeal == "Lunch") {
            CalculatorWindow.Instance.CurrentMeal = "Dinner";
            MealButtonText.text = "Dinner";
        } else if (CalculatorWindow.Instance.CurrentMeal == "Dinner") {
            CalculatorWindow.Instance.CurrentMeal = "Snack";
            MealButtonText.text = "Snack";
        } else if (CalculatorWindow.Instance.CurrentMeal == "Snack") {
            CalculatorWindow.Instance.CurrentMeal = string.Empty;
            MealButtonText.text = "None";
        } else if (CalculatorWindow.Instance.CurrentMeal == string.Empty) {
            CalculatorWindow.Instance.CurrentMeal = "Breakfast";
            MealButtonText.text = "Breakfast";
        }
    }
}
