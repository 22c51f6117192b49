/*
 * Serves as the app's screen manager singleton: it holds the prefab for every screen and offers
 * Push methods that set the title text, update ad and toolbar visibility from the user's pro flag,
 * and push through the UIManager base. Top-level screens call Pop before Push. The recorder,
 * picker, tutorial, selfie, notes, edit and description screens are pushed without popping. At
 * start it resumes an active exercise log on the workout grid, or otherwise opens workout
 * selection. It also keeps the exercise log ID that the selfie and notes screens read back.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class WorkoutToolbar : UIManager
{
	[SerializeField] public WorkoutGrid WorkoutGridPrefab;
	[SerializeField] public ExerciseGoalWindow ExerciseRecorderPrefab;
	[SerializeField] public ExerciseLogsWindow ExerciseLogsWindowPrefab;
	[SerializeField] public ExercisePickerWindow PickerWindowPrefab;
	[SerializeField] public WorkoutMainMenu WorkoutMainMenuPrefab;
	[SerializeField] public WorkoutCustomerSupport WorkoutCustomerSupportPrefab;
	[SerializeField] public WorkoutSettings WorkoutSettingsPrefab;
    [SerializeField] public WorkoutUpgrade WorkoutUpgradePrefab;
    [SerializeField] public WorkoutSelectEditor WorkoutSelectEditorPrefab;
    [SerializeField] public WorkoutChangeEditor WorkoutChangeEditorPrefab;
    [SerializeField] public ExerciseStats ProgressReportPrefab;
    [SerializeField] public RoutinePicker RoutinePrefab;
    [SerializeField] public WorkoutSelfieWindow SelfieWindowPrefab;
    [SerializeField] public EditExerciseInstancePopup EditExerciseInstancePopupPrefab;
    [SerializeField] public ExerciseDescriptionPopup DescriptionPopupPrefab;
    [SerializeField] public IntroTutorial IntroTutorialPrefab;

	public Text ScreenNameText;
	public Image AppLogoImage;

	public RectTransform NoProToolbarParent;
	public RectTransform ProToolbarParent;

    public Text DebugText;

    public bool RunningTimer;

	public static WorkoutToolbar Instance
	{
		get; private set;
	}

    string SelectedExLogID;

    void Awake()
    {
        // Instance is set in Awake, so other components can reach it from their Start methods. A
        // second toolbar would overwrite it.
        Instance = this;
		// An AppID still equal to "default" is replaced by the product name.
		if(AppID == "default")
		{
			AppID = Application.productName;
		}
    }

    protected override void Start()
    {
        // An active latest log restores its workout as current and makes the workout grid the
        // default screen; otherwise the selection editor is the default. DefaultState is chosen
        // before base.Start runs.
        if (ExerciseLogManager.Instance.LatestExerciseLog != null && ExerciseLogManager.Instance.LatestExerciseLog.ExerciseLogActive)
        {
            LocalUser.Instance.CurrentWorkout = ExerciseDatabase.Instance.GetWorkout(ExerciseLogManager.Instance.LatestExerciseLog.MyWorkoutBlueprintID);
            DefaultState = WorkoutGridPrefab;
        } else
        {
            DefaultState = WorkoutSelectEditorPrefab;
        }
        base.Start();
		CheckProAndIcons(false);
    }

    public void CheckProAndIcons(bool hideAdsAnyway_)
    {
		Debug.LogError("HasPro = " + LocalUser.Instance.HasPro);
		// Either pro or the hide flag hides the banner and shows the title in white; otherwise the
		// title is made transparent and the banner shown. The toolbar choice depends on pro alone.
		// For example, a non-pro user in Settings gets no banner and a white title, but still sees
		// the non-pro toolbar.
		if(LocalUser.Instance.HasPro || hideAdsAnyway_)
		{
	        ScreenNameText.color = Color.white;
            BelmelorNative.Instance.AdsHideBanner ();
		}
		else
		{
	        ScreenNameText.color = Color.clear;
            BelmelorNative.Instance.AdsShowBanner ();
		}
		NoProToolbarParent.gameObject.SetActive(!LocalUser.Instance.HasPro);
		ProToolbarParent.gameObject.SetActive(LocalUser.Instance.HasPro);
    }
    public ExerciseGoalWindow PushExerciseRecorder(ExerciseBlueprint exercise)
    {
        ExerciseGoalWindow recorder = Push(ExerciseRecorderPrefab) as ExerciseGoalWindow;
        recorder.MyExerciseBlueprint = exercise;
        return recorder;
    }

    public void PushDayLogReview()
    {
        // The history screen hides the banner even for non-pro users.
        Pop();
        ScreenNameText.text = "Workout History";
        CheckProAndIcons(hideAdsAnyway_:true);
        Push(ExerciseLogsWindowPrefab);
    }

    public void PushExerciseSelector(WorkoutChangeEditor m_Editor_ = null)
    {
        ScreenNameText.text = "Pick Exercises";
        // The editor reference is set on the picker after Push; the default of null is allowed.
        var PickerWindow = Push(PickerWindowPrefab) as ExercisePickerWindow;
        PickerWindow.ChangeEditor = m_Editor_;
    }

    public void PushWorkoutSelect()
    {
        Pop();
        ScreenNameText.text = "Your Workouts";
		CheckProAndIcons(false);
        Push(WorkoutSelectEditorPrefab);
    }

    public void PushWorkoutChanger()
    {
        Pop();
        ScreenNameText.text = "Edit Your Workout";
		CheckProAndIcons(false);
        Push(WorkoutChangeEditorPrefab);
    }
    
    public void PushProgressReport()
    {
        Pop();
        ScreenNameText.text = "Progress Reports";
		CheckProAndIcons(false);
        Push(ProgressReportPrefab);
    }

    public void PushRoutinePicker()
    {
        Pop();
        ScreenNameText.text = "Routines";
		CheckProAndIcons(false);
        Push(RoutinePrefab);
    }

    public void PushWorkoutGrid()
    {
        Pop();
        ScreenNameText.text = "Workout In Progress";
		CheckProAndIcons(false);
        Push(WorkoutGridPrefab);
    }

    public void PushMainMenu()
    {
        Pop();
        ScreenNameText.text = "Menu";
		CheckProAndIcons(false);
        Push(WorkoutMainMenuPrefab);
    }

    public void PushSettings()
    {
        Pop();
        ScreenNameText.text = "Settings";
		CheckProAndIcons(hideAdsAnyway_:true);
        Push(WorkoutSettingsPrefab);
    }

    public void PushCustomerSupport()
    {
        Pop();
        ScreenNameText.text = "Support";
		CheckProAndIcons(false);
        Push(WorkoutCustomerSupportPrefab);
    }

    public void PushUpgradeScreen()
    {
        Pop();
        ScreenNameText.text = "Upgrade";
		CheckProAndIcons(false);
        Push(WorkoutUpgradePrefab);
    }

    public IntroTutorial PushIntroTutorial()
    {
        ScreenNameText.text = "Tutorial";
        return Push(IntroTutorialPrefab) as IntroTutorial;
    }

    public void PushWorkoutGridOrEditor()
    {
        // This checks LocalUser's current log, whereas Start checks the log manager's latest log.
        // A present, active log leads to the grid; otherwise the user goes to workout selection.
        if (LocalUser.Instance.CurrentExerciseLog != null && LocalUser.Instance.CurrentExerciseLog.ExerciseLogActive == true)
        {
            PushWorkoutGrid();
        } else
        {
            PushWorkoutSelect();
        }
    }

    public void PushSelfieWindow(string tempExLogID_)
    {
        // The ID must be stored before Push, because WorkoutSelfieWindow.Start reads it back
        // through GetSelectedExLogID.
        SelectedExLogID = tempExLogID_;
        Push(SelfieWindowPrefab);
    }

    public void PushNotesPopup(string tempExLogID_)
    {
        SelectedExLogID = tempExLogID_;
        Push(NotesPopupPrefab);
    }

    public void PushEditExerciseInstance(ExerciseInstance exInst)
    {
        EditExerciseInstancePopup temp = Push(EditExerciseInstancePopupPrefab) as EditExerciseInstancePopup;
        temp.FrameSetup(exInst);
    }
    public string GetSelectedExLogID()
    {
        return SelectedExLogID;
    }

    public void ShowExerciseDescription(BaseExercise myBase_)
    {
        ExerciseDescriptionPopup temp = Push(DescriptionPopupPrefab) as ExerciseDescriptionPopup;
        temp.SetUpDescription(myBase_.DisplayName, myBase_.Description, myBase_.Sprite);
    }
    public void SendWorkoutNotification(float hoursUntilNextMessage_, string title_, string message_)
    {
        // The delay is the difference between two UtcNow readings. So 1.5 hours gives a span of
        // about 1 h 30 min, a hair shorter because the second reading is later.
        var tempTimeSpan = DateTime.UtcNow.AddHours(hoursUntilNextMessage_) - DateTime.UtcNow;
        BelmelorNative.Instance.LocalNotificationSend(tempTimeSpan, title_, message_);
    }

    public void ShowDebugText(string newText_)
    {
        DebugText.text = newText_;
    }

    public void SetToolbarButtonsAs(bool active_)
    {
        // Only the toolbar matching the pro flag is changed. Every child of it must carry a
        // Button, since each one is dereferenced without a check.
        if (LocalUser.Instance.HasPro == false)
        {
            for (int i = 0; i < NoProToolbarParent.childCount; i++)
            {
                Button tempButton = NoProToolbarParent.GetChild(i).GetComponent<Button>();
                tempButton.interactable = active_;
            }
        } else
        {
            for (int i = 0; i < ProToolbarParent.childCount; i++)
            {
                Button tempButton = ProToolbarParent.GetChild(i).GetComponent<Button>();
                tempButton.interactable = active_;
            }
        }
    }
}
