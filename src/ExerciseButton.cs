/*
 * A workout button for one ExerciseInstance. Load stores the instance and builds the set
 * recorders, or fills the cardio ones, then writes a goal line from the linked blueprint; fixed
 * defaults stand in when no blueprint is found. Each frame, while the parent UIState is found and
 * not suppressed, Update scans the child recorders to decide whether the exercise is complete and
 * all goals are met, and sets the frame sprite and checkmark to match. While the parent is
 * suppressed, a flag is set so goals are rebuilt once it is active again. Other public methods
 * open the recorder window, toggle skipping, add the blueprint to the workout or mark it dirty,
 * and CompareTo orders buttons by InstanceID.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ExerciseButton : MonoBehaviour, IComparable {
    public Text DisplayName;
    public Text GoalText;
    public Image Icon;
    public Image Frame;
    public Sprite BaseFrame;
    public Sprite DoneFrame;
    public Image CheckMarkImage;
    public SetRecorder RecorderPrefab;
    public RectTransform SetButtonPanel;
    public RectTransform CardioPanel;
    public RectTransform NewBlueprintIcon;
    public GridLayoutGroup MyGridLayout;
    public ScrollRect MyScrollRect;
    public Color GoalsMetCheckmarkColor;
    public Color GoalsNotMetCheckmarkColor;

    /// <summary>
    /// Set by Update from the recorders and read by ExerciseCompleteCheck and IsComplete.
    /// </summary>
    bool ExerciseComplete;
    bool GoalsAllMet;

	public ExerciseInstance MyInstance;
	/// <summary>
	/// The parent is cached here; Record and Update do nothing while it is null.
	/// </summary>
	void Start () {
        m_parent = GetComponentInParent<UIState>();
	}

    public bool GoalChanged { get; set; }
    public float GoalIncrement {
        // Each goal property asks the database for the blueprint by id and falls back to a fixed
        // default when none is found: increment 1, sets 3, reps 5, weight 45, distance 1, minutes
        // 10, intensity 1.
        get { if (ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID) != null) return ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID).IncrementAmount; else return 1.0f; }
    }
    public int GoalSets {
        get { if (ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID) != null) return ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID).GoalSets; else return 3; }
    }
    public int GoalReps {
        get { if (ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID) != null) return ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID).GoalReps; else return 5; }
    }
    public float GoalWeight {
        get { if (ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID) != null) return ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID).GoalWeight; else return 45; }
    }
    public float GoalDistance {
        get { if (ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID) != null) return ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID).GoalDistance; else return 1; }
    }
    public float GoalMinutes {
        get { if (ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID) != null) return ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID).GoalMinutes; else return 10; }
    }
    public float GoalIntensity {
        get { if (ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID) != null) return ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID).GoalIntensity; else return 1; }
    }


    public void Load(ExerciseInstance ex, bool activatePlus) {
        MyInstance = ex;
        UpdateGoals();

        // An instance with an empty base-exercise id gets no icon or update handler here; Update
        // fills a missing icon later.
        if (ex.MyBaseExerciseID != string.Empty) {
            Icon.sprite = MyInstance.Sprite;
            MyInstance.OnUpdated += (sender, e) => {
                // A destroyed Unity object compares equal to null, so the handler skips buttons
                // that are gone but still subscribed.
                if (this != null) {
                    Icon.sprite = (sender as BaseExercise).Sprite;
                }
            };
        }
        // Passing false for activatePlus shows the new-blueprint icon; AddToWorkout hides it
        // again.
        if (!activatePlus) {
            NewBlueprintIcon.gameObject.SetActive(true);
        }
        // A skipped instance loads faded to half alpha and non-interactive, the same look
        // ToggleSkip gives.
        if (MyInstance.Skipped) {
            CanvasGroup myCanvasGroup = GetComponent<CanvasGroup>() as CanvasGroup;
            if (myCanvasGroup.interactable) {
                myCanvasGroup.alpha = .5f;
                myCanvasGroup.interactable = false;
            }
        }
    }

    public void UpdateGoals() {
        if (MyInstance.IsCardio) {
            CardioPanel.gameObject.SetActive(true);
            // Cardio recorders already sit in the panel; each takes the instance value matching
            // its flag, and only a value above zero replaces what it shows.
            SetRecorder[] setRecs = CardioPanel.GetComponentsInChildren<SetRecorder>();
            foreach (SetRecorder sRec in setRecs) {
                if (sRec.Minutes && MyInstance.Time > 0) {
                    sRec.DisplayCount = MyInstance.Time;
                }
                else if (sRec.Distance && MyInstance.Distance > 0) {
                    sRec.DisplayCount = MyInstance.Distance;
                }
                else if (sRec.Intensity && MyInstance.Intensity > 0) {
                    sRec.DisplayCount = MyInstance.Intensity;
                }
            }
        }
        else {
            for (int i = 0; i < SetButtonPanel.childCount; i++) {
                // Destroy is deferred to the end of the frame, so the old children still count in
                // childCount until then.
                Destroy(SetButtonPanel.GetChild(i).gameObject);
            }
            // The recorder count comes from the blueprint's goal sets, not the recorded reps. With
            // GoalSets 3 and Reps ["8","6"], recorders 0 and 1 show 8 and 6, and recorder 2 keeps
            // the prefab's count.
            for (int i = 0; i < GoalSets; i++) {
                SetRecorder newButt = Instantiate(RecorderPrefab) as SetRecorder;
                newButt.PopupMessage = "Reps Performed";
                newButt.Parent = this;
                newButt.SetNumber = i;
                if (i < MyInstance.Reps.Length) {
                    newButt.DisplayCount = Int32.Parse(MyInstance.Reps[i]);
                }
                newButt.transform.SetParent(SetButtonPanel);
                newButt.transform.localScale = Vector3.one;
                newButt.transform.localPosition = Vector3.zero;
                if ((i + 1) < MyInstance.Reps.Length) {
                    newButt.DisplayCount = Int32.Parse(MyInstance.Reps[i]);
                }
            }

            // Past seven recorders the grid gets left padding and scrolling. The goal set count
            // is used, so recorders being removed this frame are not included.
            if (GoalSets > 7) {
                // The grid layout and scroll settings switch together at the seven-recorder limit.
                MyGridLayout.padding.left = 174;
                MyScrollRect.enabled = true;
            }
            else {
                MyGridLayout.padding.left = 0;
                MyScrollRect.enabled = false;
            }
        }
        UpdateText();
    }

    /// <summary>
    /// Set while the parent is suppressed; the next active Update rebuilds goals, and UpdateText
    /// clears it.
    /// </summary>
    bool m_textUpdate;
    void UpdateText() {
        m_textUpdate = false;
        DisplayName.text = MyInstance.DisplayName;

        if (MyInstance.IsCardio) {
            // There are three cardio forms: distance, minutes and intensity; distance and minutes
            // when intensity is not above zero; or minutes and intensity when distance is not
            // above zero.
            if (GoalDistance > 0) {
                if (GoalIntensity > 0) {
                    GoalText.text = "Goal: " + GoalWindow.MilesToLocalString(GoalDistance) + " in " + GoalMinutes + " Minutes at " + GoalIntensity + " Intensity";
                }
                else {
                    GoalText.text = "Goal: " + GoalWindow.MilesToLocalString(GoalDistance) + " in " + GoalMinutes + " Minutes.";
                }
            }
            else {
                GoalText.text = "Goal: " + GoalMinutes + " Minutes at " + GoalIntensity + " Intensity";
            }
        }
        else if (MyInstance.UsesBodyWeight) {
            GoalText.text = "Goal: " + GoalSets + " Sets of " + GoalReps + " Reps";
        }
        else {
            // Converts the weight to the user's unit and rounds down to the nearest half: 47.3
            // becomes floor(94.6) × 0.5 = 47.
            GoalText.text = "Goal: " + GoalSets + " Sets of " + GoalReps + " Reps at " + (Mathf.Floor(GoalWindow.LbsToLocal(GoalWeight) / .5f) * .5f);
            if (LocalUser.Instance.UsesMetric) {
                GoalText.text += " KG";
            }
            else {
                GoalText.text += " lbs";
            }
        }
    }

    public void Record() {
        // Taps are ignored while the parent is missing or suppressed.
        if (m_parent == null || m_parent.Supressed) {
            return;
        }

        if (!m_previewOn) {
            // The window is opened for the blueprint and gets this button as its parent.
            ExerciseGoalWindow egw = WorkoutToolbar.Instance.PushExerciseRecorder(ExerciseDatabase.Instance.GetBlueprint(MyInstance.MyBlueprintID));
            egw.Parent = this;
        }
    }

    public void SaveGoals() {
        foreach (ExerciseBlueprint blu in LocalUser.Instance.CurrentWorkout.Exercises) {
            // Only the first blueprint in the current workout with a matching ID is flagged.
            if (blu.ID == MyInstance.MyBlueprintID) {
                Debug.LogError("ExerciseBlueprint with ID: " + blu.ID + " set to Dirty");
                blu.Dirty = true;
                break;
            }
        }
    }

    const float HOLD_TIME = 1.25f;
    bool m_isDown;
    bool m_previewOn;
    UIState m_parent;

    void Update() {
        if (m_parent == null || m_parent.Supressed) {
            m_textUpdate = true;
            return;
        }

        // Fills in an icon that Load could not set.
        if (Icon.sprite == null && MyInstance != null) {
            Icon.sprite = MyInstance.Sprite;
        }

        if (m_textUpdate) {
            UpdateGoals();
        }

        bool isComplete = true;
        bool hasProgress = false;
        GoalsAllMet = true;

        SetRecorder[] setRecs = GetComponentsInChildren<SetRecorder>();
        // No recorders means not complete. Recorders hidden at zero alpha are skipped, and a "?"
        // label marks a set not yet recorded. With labels "8", "?", "6", the exercise is not
        // complete but has progress.
        isComplete = setRecs.Length > 0;
        foreach (SetRecorder sRec in setRecs) {
            CanvasGroup canv = sRec.GetComponent<CanvasGroup>() as CanvasGroup;
            if (canv != null && canv.alpha <= 0) continue;
            if (sRec.CountLabel.text == "?") {
                isComplete = false;
            }
            else {
                hasProgress = true;
            }
            if (!sRec.GoalMet) {
                GoalsAllMet = false;
            }
        }
        ExerciseComplete = isComplete;
        ExerciseCompleteCheck();

        // Once any set has a value, the swipe detector is moved right and disabled.
        if (hasProgress) {
            SwipeDetector swipe = GetComponentInChildren<SwipeDetector>();
            if (swipe != null) {
                swipe.GoRight();
                swipe.enabled = false;
            }
        }
    }

    void ExerciseCompleteCheck() {
        // A complete exercise shows the done frame and a checkmark coloured by whether every goal
        // was met; otherwise the base frame shows, the checkmark is hidden and its colour resets.
        if (ExerciseComplete) {
            Frame.sprite = DoneFrame;
            if (GoalsAllMet) {
                CheckMarkImage.color = GoalsMetCheckmarkColor;
            }
            else {
                CheckMarkImage.color = GoalsNotMetCheckmarkColor;

            }
        }
        else {
            Frame.sprite = BaseFrame;
            CheckMarkImage.color = GoalsMetCheckmarkColor;
        }
        CheckMarkImage.gameObject.SetActive(ExerciseComplete);
    }

    /// <summary>
    /// Hides the swipe detector's whole object, where Update only disables the component.
    /// </summary>
    void DeactivateSwiper() {
        SwipeDetector swipe = GetComponentInChildren<SwipeDetector>();
        if (swipe != null) {
            swipe.gameObject.SetActive(false);
        }
    }

    public void AddToWorkout() {
        WorkoutGrid workout = GetComponentInParent<WorkoutGrid>();
        // Acts only when the button sits under a WorkoutGrid; afterwards the new-blueprint icon is
        // hidden.
        if (workout != null) {
            workout.SaveSingleExerciseBlueprintToWorkout(MyInstance.MyBlueprintID);
            NewBlueprintIcon.gameObject.SetActive(false);
        }
    }

    public void ToggleSkip() {
        CanvasGroup myCanvasGroup = GetComponent<CanvasGroup>() as CanvasGroup;
        if (myCanvasGroup == null) return;
        // The canvas group's interactable state is the source of truth for skipping: a skipped
        // button is faded and locked, and either change marks the instance Dirty.
        if (myCanvasGroup.interactable) {
            myCanvasGroup.alpha = .5f;
            myCanvasGroup.interactable = false;
            MyInstance.Skipped = true;
        }
        else {
            myCanvasGroup.alpha = 1.0f;
            myCanvasGroup.interactable = true;

            MyInstance.Skipped = false;
        }
        MyInstance.Dirty = true;
        SwipeDetector swipe = GetComponentInChildren<SwipeDetector>();
        if (swipe != null) {
            swipe.GoRight();
        }
    }

    public void ShowDescription() {
        BaseExercise be = ExerciseDatabase.Instance.GetBase(MyInstance.MyBaseExerciseID);
        WorkoutToolbar.Instance.ShowExerciseDescription(be);
    }

    public bool IsComplete {
        get {
            // A skipped button, which is non-interactive, counts as complete even with no sets
            // recorded.
            return ExerciseComplete || !GetComponent<CanvasGroup>().interactable;
        }
    }

    public int CompareTo(object obj) {
        // A null instance or an object of another type logs and counts as equal.
        if (MyInstance != null && obj is ExerciseButton) {
            return MyInstance.InstanceID.CompareTo((obj as ExerciseButton).MyInstance.InstanceID);
        }

        Debug.LogError("Unable to sort");
        return 0;
    }
}
