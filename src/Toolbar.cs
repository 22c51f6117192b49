/*
 * The main UIManager for its scene. It exposes itself as Instance and chooses a calculator window
 * as the default state based on screen shape and device. Its push methods are called by toolbar
 * buttons to open each window, and several of them act as toggles that return to the default state
 * when their window is already on top. It disables the store button once both HasPro and
 * HasFastingPro are true, checking at Start, after account verification and on Refresh. Other
 * scripts use Instance to reach it; VerifyNutritionWindow, for example, opens the nutrition editor
 * through it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Toolbar : UIManager
{
    #region Singleton Access

        public static Toolbar Instance
        {
            get; private set;
        }

    #endregion Singleton Access

    /// <summary>
    /// Inspector-visible copies of the static AppID and Version; Awake writes DisplayVersion back
    /// into Version.
    /// </summary>
    public string BelmelorID = AppID;
    public string DisplayVersion = Version;

    #region Prefab References
        public CalculatorWindow IPadDefault;
        public CalculatorWindow iPhoneXCalcWindow;
        public RectTransform ToolbarPanel;
        public RectTransform TutorialPanel;
        public GoalWindow GoalWindowPrefab;
        public FoodLogWindow FoodReviewPrefab;
        public IAPMenu IAPMenuPrefab;
        public CustomFoodWindow CustomFoodPrefab;
        public MainMenu MainMenuPrefab;
        public AccountSetupMenu AccountMenuPrefab;
        public StatsWindow StatsWindowPrefab;
        public CanvasGroup StoreButton;
        public HelpMenu TutorialPrefab;
        public AdLoadingWindow AdWindowPrefab;
        public UIState BarcodeScannerPrefab;
        public MealCreatorWindow MealCreatorPrefab;
        public NutritionEditorWindow NutritionEditorPrefab;
        public VerifyNutritionWindow VerifyNutritionPrefab;
        public SelfieWindow SelfieWindowPrefab;
        public BeforeAfter BeforeAfterPrefab;
        public IntroTutorial IntroTutorialPrefab;
        public IconPickerWindow IconPickerPrefab;
        public SettingsMenu SettingsMenuPrefab;
        public FoodGridEditorWindow GridEditorPrefab;

    #endregion Prefab References

    public bool RunningTimer
    {
        get;
        set;
    }

    void Awake()
    {
        // Set in Awake so that other scripts can reach Instance by the time their Start runs.
        Instance = this;

        // A 768x1024 screen gives 0.75 and takes the first branch, while 1125x2436 gives about
        // 0.46 and does not.
        float aspect = (float)Screen.width / (float)Screen.height;

        if (aspect > 0.66f)
        {
            DefaultState = IPadDefault;
            // Wide screens also shrink the toolbar panel to 83% of its current height.
            ToolbarPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ToolbarPanel.rect.height * 0.83f);
        }
        else if (!LocalUser.Instance.HasPro && SystemInfo.deviceModel.StartsWith("iPhone1"))
        {
            // Otherwise, without Pro, a device model starting with "iPhone1" gets its own
            // calculator window; every other case keeps the inherited DefaultState.
            DefaultState = iPhoneXCalcWindow;
        }

        Version = DisplayVersion;
    }

	// Use this for initialization
	protected override void Start ()
    {
        base.Start();
        
        // An AppID containing "SDK" stops here, skipping the store-button check, the event
        // subscription and the LastSceneLoaded update.
        if(AppID.Contains("SDK"))
        {
            return;
        }

	    // Both upgrades must be owned before the store button is disabled and relabelled.
	    if(LocalUser.Instance.HasPro && LocalUser.Instance.HasFastingPro)
        {
            StoreButton.interactable = false;
            
            Text buttonText = StoreButton.GetComponentInChildren<Text>();
            
            if (buttonText)
            {
                buttonText.text = "Upgraded";
            }
        }

        // Runs the same store check again whenever the account is verified after startup.
        FitnessUser.Instance.OnAccountVerified += FitnessUser_Instance_OnAccountVerified;

        LocalUser.Instance.LastSceneLoaded = 1;
    }


    private void FitnessUser_Instance_OnAccountVerified(object sender, System.EventArgs e)
    {
        // Null checks are needed because the event can fire after this object or LocalUser has
        // gone away.
        if(LocalUser.Instance != null && LocalUser.Instance.HasPro && StoreButton != null && LocalUser.Instance.HasFastingPro)
        {
            StoreButton.interactable = false;

            Text buttonText = StoreButton.GetComponentInChildren<Text>();

            if (buttonText)
            {
                buttonText.text = "Upgraded";
            }
        }
    }

    public void Refresh()
    {
        if (LocalUser.Instance != null && LocalUser.Instance.HasPro && LocalUser.Instance.HasFastingPro)
        {
            StoreButton.interactable = false;

            Text buttonText = StoreButton.GetComponentInChildren<Text>();

            if (buttonText)
            {
                buttonText.text = "Upgraded";
            }
        }

        // Refresh also redraws the calculator, passing false to RefreshValues.
        if(CalculatorWindow.Instance != null)
        {
            CalculatorWindow.Instance.RefreshValues(false);
        }
    }

    public override void PopToDefault()
    {
        // Leaving the default window clears its search filter first, so it reopens unfiltered.
        if (CurrentState == DefaultInstance)
        {
            (CurrentState as CalculatorWindow).Filter = string.Empty;
        }

        base.PopToDefault();
    }

    #region Private Button Methods

    public void PushGoalWindow()
    {
        Push(GoalWindowPrefab);
    }

    public void PushMainMenu()
    {
        // Toggle: tapping while MainMenu is already on top goes back to the default state instead
        // of pushing it again.
        if (CurrentState.GetType() != typeof(MainMenu))
        {
            Push(MainMenuPrefab);
        }
        else
        {
            PopToDefault();
        }
    }

    public void PushFoodReview()
    {
        if (CurrentState.GetType() != typeof(FoodLogWindow))
        {
            Push(FoodReviewPrefab);
        }
        else
        {
            PopToDefault();
        }
    }

    public void PushIAPMenu()
    {
        if (CurrentState.GetType() != typeof(IAPMenu))
        {
            Push(IAPMenuPrefab);
        }
        else
        {
            PopToDefault();
        }
    }
    
    public void ShareApp()
    {

    }

    public void PushCustomFood()
    {
        Push(CustomFoodPrefab);
    }

    public void PushAccountMenu()
    {
        Push(AccountMenuPrefab);
    }
    
    public void PushStatsWindow()
    {
        if (CurrentState.GetType() != typeof(StatsWindow))
        {
            Push(StatsWindowPrefab);
        }
        else
        {
            PopToDefault();
        }
    }
    
    public void PushTutorial()
    {
        // The button version always opens the tutorial without the FAQ.
        PushTutorial(false);
    }

    public HelpMenu PushTutorial(bool showFAQ)
    {
        // The HelpMenu returned by Push is used directly, so TutorialPrefab must hold a HelpMenu.
        var result = Push(TutorialPrefab) as HelpMenu;

        result.ShowFAQ(showFAQ);           
        
        return result;
    }

    public void PushAdWindow()
    {
        Push(AdWindowPrefab);
    }

    public void PushBarcodeScanner()
    {
        Push(BarcodeScannerPrefab);
    }

    public MealCreatorWindow PushMealCreator()
    {
        return Push(MealCreatorPrefab) as MealCreatorWindow;
    }

    public NutritionEditorWindow PushNutritionEditor()
    {
        return Push(NutritionEditorPrefab) as NutritionEditorWindow;
    }

    public VerifyNutritionWindow PushVerifyNutritionWindow()
    {
        return Push(VerifyNutritionPrefab) as VerifyNutritionWindow;
    }

    public SelfieWindow PushSelfieWindow()
    {
        return Push(SelfieWindowPrefab) as SelfieWindow;
    }

    public BeforeAfter PushBeforeAfterWindow()
    {
        return Push(BeforeAfterPrefab) as BeforeAfter;
    }

    public IntroTutorial PushIntroTutorial()
    {
        return Push(IntroTutorialPrefab) as IntroTutorial;
    }

    public void PushNotesPopup()
    {
        Push(NotesPopupPrefab);
    }

    public void PushIconPicker(IconPickerWindow.ImagePickedFunction picCallback)
    {
        IconPickerWindow win = Push(IconPickerPrefab) as IconPickerWindow;

        // The callback is attached only after the window is pushed.
        win.ImagePickedCallback = picCallback;
    }

    public void PushSettingsMenu()
    {
        Push(SettingsMenuPrefab);
    }

    public void PushFoodGridEditor()
    {
        Push(GridEditorPrefab);
    }
    #endregion Private Button Methods
}
