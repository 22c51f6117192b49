/*
 * Drives a goal-editing screen for one exercise blueprint. Assigning MyExerciseBlueprint fills the
 * numeric inputs from the blueprint, and Start then picks the barbell weight and shows one of the
 * weight, body-weight or cardio panels. RecordExercise writes the inputs back through the
 * GoalWindow conversions and then notifies Parent. A plate calculator shares m_barbellWeight,
 * m_weightStack and m_OriginalWeight: OpenCalcWindow seeds them from the weight input, AddWeight,
 * UndoWeight and SwapBarbells change them, and RecalcWeights or RecalcMetricWeights rebuilds the
 * total and three plate-pair icons each time. A cardio stopwatch is started by StartTimer, drawn
 * by Update and written into the minutes field by StopTimer, while the increment controls cycle
 * the blueprint's progression type and slide their panel with a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class handling the user interface that lets you set training goals for an exercise.
/// </summary>
public class ExerciseGoalWindow : UIState
{
    #region Instance Variables
    [SerializeField] public Text TitleText;                         //Title
    [SerializeField] public Image ExerciseIcon;                     //Exercise icon
    [SerializeField] public GameObject BodyWeightPanel;             //Holds stuff that only exercises using body-weight use
    [SerializeField] public GameObject WeightsPanel;                //Holds stuff that only exercises with starting weights use
    [SerializeField] public GameObject CardioPanel;                 //Holds stuff only cardio exercises use
    [SerializeField] public GameObject TimerParent;
    [SerializeField] public Text TimerText;
    [SerializeField] public RectTransform SaveAndCancelButton;
    [Header("Imperial")]
    [SerializeField] public RectTransform WeightCalcWindow;         //Object with the plate calculator stuff
    [SerializeField] public Text CalculatorWeightText;              //Text displaying current weight on the calculator
    [SerializeField] public Text CalculatorBarbellWeightText;       //Text displaying what barbell is being used for the calculator
    [Header("Metric")]
    [SerializeField] public RectTransform WeightCalcWindowMetric;         //Object with the plate calculator stuff
    [SerializeField] public Text CalculatorWeightTextMetric;              //Text displaying current weight on the calculator
    [SerializeField] public Text CalculatorBarbellWeightTextMetric;       //Text displaying what barbell is being used for the calculator
    [SerializeField] public RectTransform WeightCalcBacking;              //Object with the plate calculator stuff

    [SerializeField] public GameObject CalculatorUndoButton;        //Imperial
    [SerializeField] public GameObject MetricCalculatorUndoButton;

    [SerializeField] public InlineNumericUpDown MainSets;                   //IMPERIAL+Weight inputs
    [SerializeField] public InlineNumericUpDown MainReps;
    [SerializeField] public InlineNumericUpDown MainWeight;
                                                                    
    [SerializeField] public InlineNumericUpDown BodySets;                   //Body inputs
    [SerializeField] public InlineNumericUpDown BodyReps;

    [SerializeField] public InlineNumericUpDown CardioMinutes;              //Cardio inputs
    [SerializeField] public InlineNumericUpDown CardioDistance;
    [SerializeField] public InlineNumericUpDown CardioIntensity;

    [SerializeField] public InlineNumericUpDown BlueprintIncrement;
    [SerializeField] public GameObject WeightIcons;
    [SerializeField] public GameObject MetricWeightIcons;
    [SerializeField] public RectTransform IncrementRect;
    [SerializeField] public Text IncrementName;
    [SerializeField] public Text IncrementLabel;
    /// <summary>
    /// Resting position of IncrementRect, captured in Start; ToggleIncrement slides the panel back
    /// here when it closes.
    /// </summary>
    private Vector2 IncrementStartPos;
    /// <summary>
    /// Flipped by ToggleIncrement; true while the panel is slid to (0, 21).
    /// </summary>
    private bool IncrementActive = false;

    /// <summary>
    /// Set by StartTimer; Update and StopTimer measure elapsed time from it against DateTime.Now.
    /// </summary>
    private DateTime m_timerStart;
    /// <summary>
    /// True between StartTimer and StopTimer; StartTimer reads it to act as a toggle and
    /// OnSupression to stop a running timer.
    /// </summary>
    private bool m_runTimer;

    private ExerciseBlueprint m_Blueprint;
    private int m_barbellWeight;            //How much does this barbell weigh, in the user's units
    /// <summary>
    /// Plates added with AddWeight on top of the greedy breakdown; last-in-first-out so UndoWeight
    /// removes the most recent. Cleared when the calculator opens or closes.
    /// </summary>
    private Stack<int> m_weightStack = new Stack<int>();
    /// <summary>
    /// Starting weight the calculator splits into plates; OpenCalcWindow sets it to at least the
    /// bar weight and UndoWeight resets it to the bar once no added plates remain.
    /// </summary>
    private float m_OriginalWeight;
    /// <summary>
    /// MainWeight.Value as it was when the calculator opened, restored by CancelCalc.
    /// </summary>
    private float m_preCalcWeight;
    #endregion

    // Use this for initialization
    private void Start()
    {

        // MyExerciseBlueprint must be assigned before Start runs; otherwise the barbell weight,
        // panels and IncrementStartPos are all left unset.
        if (m_Blueprint == null)
        {
            Debug.LogError("No Exercise Blueprint to load in ExerciseGoalWindow");
            return;
        }

        //If we originally used regular metrics...
        if (LocalUser.Instance.BarbellType.Contains("Standard"))
        {
            // The bar weight is kept in the user's units, so the same bar type maps to 20 kg or 45
            // lbs, and only the label for the active unit system is written.
            if(LocalUser.Instance.UsesMetric == true)
            {
                CalculatorBarbellWeightTextMetric.text = "Standard Barbell\r\n20 KG";
                m_barbellWeight = 20;
            }
            else
            {
                CalculatorBarbellWeightText.text = "Standard Barbell\r\n45 Lbs";
                m_barbellWeight = 45;
            }
        }
        //otherwise the barbell must've been smaller
        else if (LocalUser.Instance.BarbellType.Contains("Small"))
        {
            if (LocalUser.Instance.UsesMetric == true)
            {
                CalculatorBarbellWeightTextMetric.text = "Small Barbell\r\n10 KG";
                m_barbellWeight = 10;
            }
            else
            {
                CalculatorBarbellWeightText.text = "Small Barbell\r\n25 Lbs";
                m_barbellWeight = 25;
            }
        }
        //weird, probably in kids mode... so just simplify things
        else
        {
            // With no recognised bar type the weight is 0, so the calculator treats the whole
            // weight as plates.
            m_barbellWeight = 0;
            if (LocalUser.Instance.UsesMetric == true)
            {
                CalculatorBarbellWeightTextMetric.text = "No Barbell (0 KG)";
            }
            else
            {
                CalculatorBarbellWeightText.text = "No Barbell (0 Lbs)";
            }
        }

        //Hide certain panels and show other panels based on what the exercise contains
        SetUpPanels();

        // Captured after the panels are set up, as the point ToggleIncrement returns IncrementRect
        // to.
        IncrementStartPos = IncrementRect.localPosition;
    }

    /// <summary>
    /// The checks run in order, so Category "Cardio" wins even when UsesBodyWeight is also true;
    /// exactly one of the three panels ends up active.
    /// </summary>
    private void SetUpPanels()
    {
        //Cardio exercises use weights, yes, but no body weight, so delegate it to cardio
        if (m_Blueprint.Category == "Cardio")
        {
            WeightsPanel.SetActive(false);
            BodyWeightPanel.SetActive(false);
            CardioPanel.SetActive(true);
        }
        //body weight exercises use body weight
        else if (m_Blueprint.UsesBodyWeight == true)
        {
            WeightsPanel.SetActive(false);
            BodyWeightPanel.SetActive(true);
            CardioPanel.SetActive(false);
        }
        //else it must use weights
        else
        {
            WeightsPanel.SetActive(true);
            BodyWeightPanel.SetActive(false);
            CardioPanel.SetActive(false);

            // The weight input steps in half units, matching the 0.5 rounding used when loading
            // and saving weights.
            MainWeight.Increment = .5f;
        }
    }

    /// <summary>
    /// Stopping a running timer here writes its minutes into the cardio field, clears
    /// WorkoutToolbar.Instance.RunningTimer and restores the save and cancel buttons when the
    /// window is covered.
    /// </summary>
    protected override void OnSupression()
    {
        base.OnSupression();
        if(m_runTimer == true)
        {
            StopTimer();
        }
    }

    #region Properties
    /// <summary>
    /// When set, RecordExercise marks it changed and asks it to update and save goals.
    /// </summary>
    public ExerciseButton Parent
    {
        get;
        set;
    }

    public bool EditMode
    {
        get;
        set;
    }

    public ExerciseBlueprint MyExerciseBlueprint
    {
        get
        {
            return m_Blueprint;
        }

        set
        {
            // The blueprint is stored even when the rest of the setter is skipped, so Start can
            // still read it.
            m_Blueprint = value;
            //new premade entry
            if (m_Blueprint.UniqueID != string.Empty)
            {
                if (m_Blueprint.UsesBodyWeight == true)
                {
                    // Only the body-weight group or the main group is filled, chosen by
                    // UsesBodyWeight alone; the cardio inputs below are filled in every case.
                    BodySets.StartingValue = m_Blueprint.GoalSets;
                    BodyReps.StartingValue = m_Blueprint.GoalReps;
                    BodySets.Value = BodySets.StartingValue;
                    BodyReps.Value = BodyReps.StartingValue;
                }
                else
                {

                    MainSets.StartingValue = m_Blueprint.GoalSets;
                    MainReps.StartingValue = m_Blueprint.GoalReps;
                    // The goal weight is converted with GoalWindow.LbsToLocal and rounded down to
                    // 0.5; for example 62.8 becomes 62.5.
                    MainWeight.StartingValue = RoundDownToNearest(GoalWindow.LbsToLocal(m_Blueprint.GoalWeight), .5f);
                    MainSets.Value = MainSets.StartingValue;
                    MainReps.Value = MainReps.StartingValue;
                    MainWeight.Value = MainWeight.StartingValue;
                }

                CardioMinutes.StartingValue = m_Blueprint.GoalMinutes;
                // Distance is converted with GoalWindow.MilesToLocal; RecordExercise applies
                // GoalWindow.LocalToMiles on the way back.
                CardioDistance.StartingValue = GoalWindow.MilesToLocal(m_Blueprint.GoalDistance);
                CardioIntensity.StartingValue = m_Blueprint.GoalIntensity;
                CardioMinutes.Value = CardioMinutes.StartingValue;
                CardioDistance.Value = CardioDistance.StartingValue;
                CardioIntensity.Value = CardioIntensity.StartingValue;

                // The icon comes from the exercise database entry whose name matches the
                // blueprint's display name.
                ExerciseIcon.sprite = ExerciseDatabase.Instance.GetByName(MyExerciseBlueprint.DisplayName).Sprite;

                TitleText.text = m_Blueprint.DisplayName;

                // IncrementType decides the label, step size and text format below; a cardio type
                // other than Distance or Time leaves the label empty.
                BlueprintIncrement.Value = m_Blueprint.IncrementAmount;
                IncrementName.text = m_Blueprint.IncrementType;

                //Small amounts for things like weight, large amounts for things like sets/reps
                string incType = m_Blueprint.IncrementType;
                string incLabel = string.Empty;
                if(m_Blueprint.Category == "Cardio")
                {
                    if(incType == "Distance")
                    {
                        if (LocalUser.Instance.UsesMetric == true)
                        {
                            incLabel = "in km";
                        }
                        else
                        {
                            incLabel = "in miles";
                        }
                    }
                    else if(incType == "Time")
                    {
                        incLabel = "in minutes";
                    }

                    // Cardio increments step by 0.1 and show one decimal, so a value of 2 reads
                    // "2.0".
                    BlueprintIncrement.Increment = .1f;
                    BlueprintIncrement.TextField.text = BlueprintIncrement.Value.ToString("#####0.0");
                    
                }
                else if (incType == "Weight")
                {
                    if(LocalUser.Instance.UsesMetric == true)
                    {
                        incLabel = "in kg";
                    }
                    else
                    {
                        incLabel = "in lbs";
                    }
                    
                    // Weight increments step by 0.5 here, while ChangeIncrementType uses 0.1 when
                    // switching to Weight.
                    BlueprintIncrement.Increment = .5f;
                    BlueprintIncrement.TextField.text = BlueprintIncrement.Value.ToString("#####0.0");
                }
                else if (incType == "Sets")
                {
                    incLabel = "more Set(s)";
                    BlueprintIncrement.Increment = 1f;
                    // Only the text is truncated to a whole number; Value keeps any fraction,
                    // unlike ChangeIncrementType, which floors it. For example 2.7 displays as
                    // "2".
                    BlueprintIncrement.TextField.text = ((int)(BlueprintIncrement.Value)).ToString("#####0");

                }
                else
                {
                    // Any non-cardio type other than Weight or Sets, Reps included, gets the reps
                    // label.
                    incLabel = "more Reps per Set";
                    BlueprintIncrement.Increment = 1f;
                    BlueprintIncrement.TextField.text = ((int)(BlueprintIncrement.Value)).ToString("#####0");
                }

                IncrementLabel.text = incLabel;
            }
        }
    }
    #endregion

    #region Methods
    //called when save button is pressed
    public void RecordExercise()
    {
        //Based on the panel we're using
        if(m_Blueprint.UsesBodyWeight == true)
        {
            // Float inputs are truncated to whole reps and sets, so 8.9 saves as 8.
            MyExerciseBlueprint.GoalReps = (int)BodyReps.Value;
            MyExerciseBlueprint.GoalSets = (int)BodySets.Value;
        }
        else
        {
            MyExerciseBlueprint.GoalReps = (int)MainReps.Value;
            MyExerciseBlueprint.GoalSets = (int)MainSets.Value;
            //If we're metric let's round up to an acceptable value
            if(LocalUser.Instance.UsesMetric == true)
            {
                // Metric weights are rounded up to the next 0.5 before conversion, for example
                // 62.3 becomes 62.5; imperial weights are converted as entered.
                MyExerciseBlueprint.GoalWeight = GoalWindow.LocalToPounds(RoundUpToNearest(MainWeight.Value, .5f));
            }
            else
            {
                MyExerciseBlueprint.GoalWeight = GoalWindow.LocalToPounds(MainWeight.Value);
            }
        }
        
        MyExerciseBlueprint.GoalMinutes = CardioMinutes.Value;
        //Rounding it to the nearest tenth
        MyExerciseBlueprint.GoalDistance = float.Parse(GoalWindow.LocalToMiles(CardioDistance.Value).ToString("#####0.0"));
        MyExerciseBlueprint.GoalIntensity = CardioIntensity.Value;

        // Parent updates and saves goals here, before IncrementType, IncrementAmount and Dirty are
        // written below.
        if (Parent != null)
        {
            Parent.GoalChanged = true;
            Parent.UpdateGoals();
            Parent.SaveGoals();
        }

        MyExerciseBlueprint.IncrementType = IncrementName.text;
        // Same format-and-parse rounding as the distance, keeping one decimal.
        MyExerciseBlueprint.IncrementAmount = float.Parse(BlueprintIncrement.Value.ToString("####0.0"));
        MyExerciseBlueprint.Dirty = true;

        // Called last, after every blueprint field has been written.
        PopFromStack();
    }

    //called when we open a calculator window, only want to show the relevant panel in these cases
    public void HideGoals()
    {
        // Hides only the weights panel; the body-weight and cardio panels are untouched.
        WeightsPanel.SetActive(false);
    }

    /// <summary>
    /// Acts as a toggle: a second call while the timer runs goes to StopTimer.
    /// </summary>
    public void StartTimer()
    {
        if (m_runTimer == true)
        {
            StopTimer();
        }
        else
        {
            m_timerStart = DateTime.Now;
            m_runTimer = true;
            TimerParent.SetActive(true);
            WorkoutToolbar.Instance.RunningTimer = true;
            // Save and cancel stay hidden until StopTimer shows them again.
            SaveAndCancelButton.gameObject.SetActive(false);
        }
    }

    //called on button press as well as when the window gets suppressed
    public void StopTimer()
    {
        // The elapsed minutes go into the text field with one decimal, so 90 seconds becomes
        // "1.5"; this sets TextField.text, not CardioMinutes.Value.
        TimeSpan timeSincePress = DateTime.Now - m_timerStart;
        CardioMinutes.TextField.text = ((float)timeSincePress.TotalMinutes).ToString("#####0.0");
        TimerParent.SetActive(false);
        m_runTimer = false;
        WorkoutToolbar.Instance.RunningTimer = false;
        SaveAndCancelButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Redraws elapsed time every frame while the timer runs; milliseconds / 10 gives hundredths.
    /// </summary>
    void Update()
    {
        if (m_runTimer == true)
        {
            TimeSpan timeSincePress = DateTime.Now - m_timerStart;
            // Hours appear only from one hour up: 1 h 2 min 3.456 s reads "01:02:03:45", while 2
            // min 3.456 s reads "02:03:45".
            if (timeSincePress.Hours >= 1)
            {
                TimerText.text = (timeSincePress.Hours).ToString("#00") + ":" + (timeSincePress.Minutes).ToString("00") + ":" + (timeSincePress.Seconds).ToString("00") + ":" + (timeSincePress.Milliseconds / 10).ToString("00");
            }
            else
            {
                TimerText.text = (timeSincePress.Minutes).ToString("00") + ":" + (timeSincePress.Seconds).ToString("00") + ":" + (timeSincePress.Milliseconds / 10).ToString("00");
            }                
        }
    }

    //Plate breakdown methods
    public void AddWeight(int value)
    {
        // The pushed plate is added on top of the greedy breakdown, and the whole display is
        // recalculated in the user's units.
        m_weightStack.Push(value);
        if (LocalUser.Instance.UsesMetric == true)
        {
            RecalcMetricWeights();
        }
        else
        {
            RecalcWeights();
        }
    }

    public void UndoWeight()
    {
        // Removes the most recently added plate; only when none remain does it fall back to
        // resetting the starting weight.
        if (m_weightStack.Count > 0)
        {
            m_weightStack.Pop();
        }
        //if our original weight is larger than the bar, return to the bar
        else if(m_OriginalWeight > m_barbellWeight)
        {
            // Both branches reset the starting weight to the bar, so the next recalculation shows
            // the bare bar with no greedy plates.
            m_OriginalWeight = m_barbellWeight;
        }
        //or if we want to go back to the barbell, go with that
        else if(m_OriginalWeight < m_barbellWeight)
        {
            m_OriginalWeight = m_barbellWeight;
        }
        if (LocalUser.Instance.UsesMetric == true)
        {
            RecalcMetricWeights();
        }
        else
        {
            RecalcWeights();
        }
    }

    /// <summary>
    /// Metric counterpart of RecalcWeights, using plates of 40, 30, 20, 10 and 5 kg plus any
    /// leftover as one smaller plate. With a 20 kg bar and a start of 87.5, it gives 40, 20, 5 and
    /// 2.5 for a total of 87.5. Only three pair slots exist, so the icons show 40, 20 and 5, and
    /// the 2.5 is counted but not drawn.
    /// </summary>
    private void RecalcMetricWeights()
    {
        // User-added plates go in first, in stack order (newest first), ahead of the greedy
        // breakdown.
        List<float> weightList = new List<float>();
        float newWeightToPair;
        //transfer stack to list first
        foreach (int element in m_weightStack)
        {
            newWeightToPair = element;
            weightList.Add(newWeightToPair);
        }
        //Then count the plates
        int count40s = 0;
        int count30s = 0;
        int count20s = 0;
        int count10s = 0;
        int count5s = 0;
        int count2_5s = 0;

        // The starting weight is rounded down to 0.5 first; when it is below the bar weight, no
        // greedy plates are produced.
        float unpairedWeight = RoundDownToNearest(m_OriginalWeight, .5f);

        //First, remove barbell weight if it exceeds the bar weight
        if (unpairedWeight >= m_barbellWeight)
        {
            unpairedWeight -= m_barbellWeight;
        }
        else
        {
            unpairedWeight = 0;
        }

        //Then go through and pair from free-standing weight user provided
        while (unpairedWeight > 0f)
        {
            // Each pass takes the largest plate that fits; a remainder under 5 is added as one
            // plate of that exact size, which ends the loop.
            if (unpairedWeight >= 40f)
            {
                unpairedWeight -= 40;
                weightList.Add(40);
            }
            else if (unpairedWeight >= 30f)
            {
                unpairedWeight -= 30;
                weightList.Add(30);
            }
            else if (unpairedWeight >= 20f)
            {
                unpairedWeight -= 20;
                weightList.Add(20f);
            }
            else if (unpairedWeight >= 10f)
            {
                unpairedWeight -= 10;
                weightList.Add(10f);
            }
            else if (unpairedWeight >= 5f)
            {
                unpairedWeight -= 5;
                weightList.Add(5f);
            }
            else
            {
                weightList.Add(unpairedWeight);
                unpairedWeight = 0;
            }
        }

        //Sum and sum the weights to figure out how much weight the final weight is, and also find out how many plates are used
        float totalWeight = m_barbellWeight;
        // Each element adds to the total and to at most one count. Counts cap at 3, and an element
        // only fills a count whose size it meets, so a fourth 40 is counted as a 30; an element
        // that meets no open count is summed but not counted.
        foreach (float element in weightList)
        {
            totalWeight += element;
            if (count40s < 3 && element >= 40)
            {
                count40s++;
            }
            else if (count30s < 3 && element >= 30)
            {
                count30s++;
            }
            else if (count20s < 3 && element >= 20f)
            {
                count20s++;
            }
            else if (count10s < 3 && element >= 10f)
            {
                count10s++;
            }
            else if (count5s < 3 && element >= 5f)
            {
                count5s++;
            }
            else if (count2_5s < 3)
            {
                count2_5s++;
            }
        }
        MainWeight.Value = totalWeight;
        //Cut off any decimals from things at the tenths place
        MainWeight.Value = RoundDownToNearest(MainWeight.Value, .5f);
        CalculatorWeightTextMetric.text = MainWeight.Value.ToString("####0.#");

        // Undo appears only when at least one plate was counted.
        MetricCalculatorUndoButton.SetActive(count40s > 0 || count30s > 0 || count20s > 0 || count10s > 0 || count5s > 0 || count2_5s > 0);

        //Now go through and update the visual
        for (int i = 0; i < 3; i++)
        {
            // Slot i pairs child i with child 5 - i, giving (0,5), (1,4) and (2,3). Each slot
            // takes the heaviest remaining count, icon indexes 0 to 5 follow the descending plate
            // order, and -1 hides the slot.
            Transform leftPlate = MetricWeightIcons.transform.GetChild(i);
            Transform rightPlate = MetricWeightIcons.transform.GetChild(5 - i);
            if (count40s > 0)
            {
                count40s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 0);
            }
            else if (count30s > 0)
            {
                count30s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 1);
            }
            else if (count20s > 0)
            {
                count20s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 2);
            }
            else if (count10s > 0)
            {
                count10s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 3);
            }
            else if (count5s > 0)
            {
                count5s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 4);
            }
            else if (count2_5s > 0)
            {
                count2_5s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 5);
            }
            else
            {
                ChangeIndividualWeights(leftPlate, rightPlate, -1);
            }
        }
    }

    /// <summary>
    /// The pound version splits the starting weight greedily into 90, 70, 50, 20 and 10. For
    /// example, a 45 lb bar with a 200 lb start gives plates 90, 50, 10 and 5, for a total of 200.
    /// </summary>
    private void RecalcWeights()
    {
        //loading currently used plates into a list
        List<float> weightList = new List<float>();
        float newWeightToPair;
        //transfer stack to list first
        foreach (int element in m_weightStack)
        {
            newWeightToPair = element;
            weightList.Add(newWeightToPair);
        }
        //Then count the plates
        int count90s = 0;
        int count70s = 0;
        int count45s = 0;
        int count20s = 0;
        int count10s = 0;
        int count5s = 0;

        // Same rounding as the metric version; a start at or below the bar produces no greedy
        // plates.
        float unpairedWeight = RoundDownToNearest(m_OriginalWeight, .5f);
       
        //First, remove barbell weight if it exceeds the bar weight
        if(unpairedWeight >= m_barbellWeight)
        {
            unpairedWeight -= m_barbellWeight;
        }
        else
        {
            unpairedWeight = 0;
        }
        
        //Then go through and pair from free-standing weight user provided
        while (unpairedWeight > 0f)
        {
            // A remainder under 10 becomes a single plate of that exact size, such as 7.5, and is
            // counted and drawn in the smallest icon slot.
            if (unpairedWeight >= 90f)
            {
                unpairedWeight -= 90;
                weightList.Add(90);
            }
            else if (unpairedWeight >= 70f)
            {
                unpairedWeight -= 70;
                weightList.Add(70);
            }
            else if (unpairedWeight >= 50f)
            {
                unpairedWeight -= 50;
                weightList.Add(50);
            }
            else if (unpairedWeight >= 20f)
            {
                unpairedWeight -= 20;
                weightList.Add(20f);
            }
            else if (unpairedWeight >= 10f)
            {
                unpairedWeight -= 10;
                weightList.Add(10f);
            }
            else
            {
                weightList.Add(unpairedWeight);
                unpairedWeight = 0;
            }
        }

        //Sum and sum the weights to figure out how much weight the final weight is, and also find out how many plates are used
        float totalWeight = m_barbellWeight;
        // The third count takes anything from 45 up, which is where a greedy 50 lands; with a cap
        // of 3 per count, extra heavy plates spill into the next count they meet.
        foreach (float element in weightList)
        {
            totalWeight += element;
            if(count90s < 3 && element >= 90)
            {
                count90s++;
            }
            else if(count70s < 3 && element >= 70)
            {
                count70s++;
            }
            else if(count45s < 3 && element >= 45f)
            {
                count45s++;
            }
            else if(count20s < 3 && element >= 20f)
            {
                count20s++;
            }
            else if(count10s < 3 && element >= 10f)
            {
                count10s++;
            }
            else if(count5s < 3)
            {
                count5s++;
            }
        }
        // Unlike the metric version, the total is not rounded again before display.
        MainWeight.Value = totalWeight;
        CalculatorWeightText.text = MainWeight.Value.ToString("####0.#");

        CalculatorUndoButton.SetActive(count90s > 0 || count70s > 0 || count45s > 0 || count20s > 0 || count10s > 0 || count5s > 0);
        //Now go through and update the visual
        for(int i = 0; i < 3; i++)
        {
            // Same three mirrored slots as the metric layout.
            Transform leftPlate = WeightIcons.transform.GetChild(i);
            Transform rightPlate = WeightIcons.transform.GetChild(5 - i);
            if (count90s > 0)
            {
                count90s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 0);
            }
            else if (count70s > 0)
            {
                count70s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 1);
            }
            else if (count45s > 0)
            {
                count45s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 2);
            }
            else if (count20s > 0)
            {
                count20s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 3);
            }
            else if (count10s > 0)
            {
                count10s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 4);
            }
            else if (count5s > 0)
            {
                count5s--;
                ChangeIndividualWeights(leftPlate, rightPlate, 5);
            }
            else
            {
                ChangeIndividualWeights(leftPlate, rightPlate, -1);
            }
        }
    }

    //Simplified plate pair deactivation
    private void ChangeIndividualWeights(Transform leftWeight_, Transform rightWeight_, int childNum_)
    {
        // Child i of each plate is active only when i equals childNum_, so -1 hides all six
        // children and any index from 0 to 5 shows exactly one.
        for (int i = 0; i <= 5; i++)
        {
            leftWeight_.GetChild(i).gameObject.SetActive(childNum_ == i);
            rightWeight_.GetChild(i).gameObject.SetActive(childNum_ == i);
        }
    }

    public void OpenCalcWindow()
    {
        // Each opening starts fresh: added plates are cleared and the current input is kept for
        // CancelCalc.
        m_weightStack.Clear();
        m_preCalcWeight = MainWeight.Value;
        // The starting weight is never below the bar, so an input of 30 with a 45 lb bar starts at
        // 45.
        if(MainWeight.Value > m_barbellWeight)
        {
            m_OriginalWeight = MainWeight.Value;
        }
        else
        {
            m_OriginalWeight = m_barbellWeight;
        }
        

        WeightCalcBacking.gameObject.SetActive(true);
        if (LocalUser.Instance.UsesMetric == true)
        {
            RecalcMetricWeights();
            WeightCalcWindowMetric.gameObject.SetActive(true);
        }
        else
        {
            RecalcWeights();
            WeightCalcWindow.gameObject.SetActive(true);
        }
    }

    //Revert main weight back to original value
    public void CancelCalc()
    {
        // Restores the weight saved by OpenCalcWindow, undoing every recalculation since.
        MainWeight.Value = m_preCalcWeight;
        CloseCalcWindow();
    }

    //close either the normal or metric calculator window
    public void CloseCalcWindow()
    {
        // Both unit windows are hidden regardless of which one is open.
        WeightCalcWindow.gameObject.SetActive(false);
        WeightCalcWindowMetric.gameObject.SetActive(false);
        WeightCalcBacking.gameObject.SetActive(false);
        m_weightStack.Clear();
    }

    //When you click a barbell icon, we go through the states the barbell can be in
    public void SwapBarbells()
    {
        //if we're standard, go to the smaller one
        if (m_barbellWeight == 45 || m_barbellWeight == 20)
        {
            // The cycle is standard, then small, then none, then standard again; 45 and 20 are the
            // standard weights for lbs and kg, 25 and 10 the small ones.
            if (LocalUser.Instance.UsesMetric == true)
            {
                m_barbellWeight = 10;
                CalculatorBarbellWeightTextMetric.text = "Small Barbell\r\n10 KG";
            }
            else
            {
                m_barbellWeight = 25;
                CalculatorBarbellWeightText.text = "Small Barbell\r\n25 Lbs";
            }
        }
        //if we're small, go to no barbell
        else if(m_barbellWeight == 25  || m_barbellWeight == 10)
        {
            m_barbellWeight = 0;
            if (LocalUser.Instance.UsesMetric == true)
            {
                CalculatorBarbellWeightTextMetric.text = "No Barbell (0 KG)";
            }
            else
            {
                CalculatorBarbellWeightText.text = "No Barbell (0 Lbs)";
            }
            
            
        }
        //otherwise go to the big one
        else 
        {
            // Any other value, 0 included, goes to the standard bar for the current unit.
            if (LocalUser.Instance.UsesMetric == true)
            {
                m_barbellWeight = 20;
                CalculatorBarbellWeightTextMetric.text = "Standard Barbell\r\n20 KG";
            }
            else
            {
                m_barbellWeight = 45;
                CalculatorBarbellWeightText.text = "Standard Barbell\r\n45 Lbs";
            }
                
        }

        // The breakdown is rebuilt against the new bar without changing m_OriginalWeight. The
        // total stays the same while the starting weight is at least the bar and rises to the bar
        // otherwise, so a 25 start with the 45 lb bar shows 45.
        if (LocalUser.Instance.UsesMetric == true)
        {
            RecalcMetricWeights();
        }
        else
        {
            RecalcWeights();
        }
    }

    /// <summary>
    /// Non-cardio types cycle Reps to Sets, Sets to Weight only without body weight, and anything
    /// else, Weight included, back to Reps, so body-weight exercises alternate Reps and Sets.
    /// Cardio cycles Distance, Intensity, Time.
    /// </summary>
    public void ChangeIncrementType()
    {
        string currType = IncrementName.text;
        Debug.LogError(MyExerciseBlueprint.DisplayName);
        if (MyExerciseBlueprint.Category == "Cardio")
        {
            if(currType == "Distance")
            {
                IncrementName.text = "Intensity";
                IncrementLabel.text = "(varies)";
            }
            else if(currType == "Intensity")
            {
                IncrementName.text = "Time";
                IncrementLabel.text = "in minutes";
            }
            else
            {
                IncrementName.text = "Distance";
                if (LocalUser.Instance.UsesMetric == true)
                {
                    IncrementLabel.text = "in km";
                }
                else
                {
                    IncrementLabel.text = "in miles";
                }
            }

            BlueprintIncrement.Increment = .1f;
            BlueprintIncrement.TextField.text = BlueprintIncrement.Value.ToString("#####0.0");
        }
        else if (currType == "Sets" && MyExerciseBlueprint.UsesBodyWeight == false)
        {
            IncrementName.text = "Weight";
            if (LocalUser.Instance.UsesMetric == true)
            {
                IncrementLabel.text = "in kg";
            }
            else
            {
                IncrementLabel.text = "in lbs";
            }
            BlueprintIncrement.Increment = .1f;
            BlueprintIncrement.TextField.text = BlueprintIncrement.Value.ToString("#####0.0");
        }
        else if (currType == "Reps")
        {
            IncrementName.text = "Sets";
            IncrementLabel.text = "more Set(s)";
            // Switching to a whole-number type floors the value, so 2.7 becomes 2.
            BlueprintIncrement.Value = Mathf.FloorToInt(BlueprintIncrement.Value);
            BlueprintIncrement.Increment = 1f;
            BlueprintIncrement.TextField.text = ((int)(BlueprintIncrement.Value)).ToString("#####0");

        }
        else
        {
            IncrementName.text = "Reps";
            IncrementLabel.text = "more Reps per Set";
            BlueprintIncrement.Value = Mathf.FloorToInt(BlueprintIncrement.Value);
            BlueprintIncrement.Increment = 1f;
            BlueprintIncrement.TextField.text = ((int)(BlueprintIncrement.Value)).ToString("#####0");
        }
    }

    public void ToggleIncrement()
    {
        IncrementActive = !IncrementActive;
        // Stops an in-progress slide, along with any other coroutine on this component, so two
        // slides never run at once.
        StopAllCoroutines();
        if (IncrementActive == true)
        {
            StartCoroutine(MoveIncrementRect(new Vector2(0, 21)));
        }
        else
        {
            StartCoroutine(MoveIncrementRect(IncrementStartPos));
        }
    }

    /// <summary>
    /// Moves 20% of the remaining distance each frame for 30 frames, which leaves 0.8^30, about
    /// 0.12%, of the gap; a 100-unit move ends about 0.12 units short.
    /// </summary>
    IEnumerator MoveIncrementRect(Vector2 newPos_)
    {
        for (int i = 0; i < 30; i++)
        {
            yield return new WaitForEndOfFrame();
            IncrementRect.localPosition = Vector2.Lerp(IncrementRect.localPosition, newPos_, .2f);
        }
    }

    #endregion

    #region Static Methods
    /// <summary>
    /// A zero step returns the input unchanged; otherwise the value is floored to a multiple, so
    /// 87.7 becomes 87.5, and negatives move away from zero, so -0.2 becomes -0.5.
    /// </summary>
    public static float RoundDownToNearest(float passednumber, float roundto)
    {
        if (roundto == 0)
        {
            return passednumber;
        }
        else
        {
            return Mathf.Floor(passednumber / roundto) * roundto;
        }
    }

    /// <summary>
    /// With step 0.5, 62.3 gives Ceil(124.6) = 125, which divided by 2 is 62.5.
    /// </summary>
    public static float RoundUpToNearest(float passednumber, float roundto)
    {
        if(roundto == 0)
        {
            return passednumber;
        }
        else
        {
            return Mathf.Ceil(passednumber * 1 / roundto) / (1 / roundto);
        }
    }
    #endregion
}
