/*
 * Edits one exercise instance through local copies of its values and writes them back only on
 * Save. FrameSetup reads the instance and picks the cardio or reps frame by its Category. It then
 * copies the values and calls Refresh, which redraws the texts and rebuilds the rep buttons.
 * Increase, Decrease and ChangeIndividualRep change only the copies and refresh after each change.
 * Save looks the instance up again by the id kept in FrameSetup, writes the copies rounded to one
 * decimal, sets Dirty and closes; Cancel closes without writing. FrameSetup must run first,
 * because every other method reads the state it sets.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EditExerciseInstancePopup : UIState {
    //Prefab
    public RepButton RepButtonPrefab;

    //Sectionalization
    public RectTransform CardioFrame;
    public RectTransform RepsFrame;

    //General Text
    public Text DisplayName;

    //Cardio
    public Text Cardio_TimeText;
    public Text Cardio_IntensityText;
    public Text Cardio_DistanceText;
    /// <summary>
    /// Edited cardio values, held here until Save writes them back.
    /// </summary>
    float DisplayedTime;
    float DisplayedIntensity;
    float DisplayedDistance;

    //Reps
    public Text Reps_SetsText;
    public Text Reps_WeightText;
    public Text Reps_BaseRepText;
    public RectTransform Reps_ButtonPanel;
    public RectTransform WeightButtons;
    public RectTransform BaseRepsButtons;
    public ScrollRect MyScrollRect;
    /// <summary>
    /// Buttons built by the last Refresh; every Refresh destroys and rebuilds them.
    /// </summary>
    List<RepButton> m_RepButtons = new List<RepButton>();

    int DisplayedTotalSets;
    float DisplayedWeight;
    /// <summary>
    /// One rep count per set, stored as text, so its length is the set count; Refresh runs
    /// int.Parse on each entry, so every entry must be an integer string.
    /// </summary>
    string[] DisplayedReps;
    /// <summary>
    /// Rep count used for each new set and spread to every set by BaseRep; it reaches the instance
    /// only through the rep entries.
    /// </summary>
    int GoalRep;

    //MISC USED VARIABLES FOR COMPARISON
    string MyExerciseInstanceID;
    /// <summary>
    /// Chooses the branch in Refresh and Save, so it must match the frame FrameSetup shows.
    /// </summary>
    bool IsCardio;

    public void FrameSetup(ExerciseInstance myExercise_) {
        // With no instance there is nothing to edit, so the popup logs and closes itself.
        if (myExercise_ == null) {
            Debug.LogError("ExerciseInstance sent to EditExerciseInstancePopup was null");
            PopFromStack();
            return;
        }
        //Keep Track
        MyExerciseInstanceID = myExercise_.UniqueID;
        //General
        DisplayName.text = myExercise_.DisplayName;
        // Only an exact "Cardio" category gets the cardio frame; every other category uses the
        // reps frame.
        if (myExercise_.Category == "Cardio") {
            //(1)
            //Frame Setup
            CardioFrame.gameObject.SetActive(true);
            RepsFrame.gameObject.SetActive(false);
            IsCardio = true;
            //(2)
            //Get and Save Set Info
            DisplayedTime = myExercise_.Time;
            DisplayedIntensity = myExercise_.Intensity;
            DisplayedDistance = myExercise_.Distance;
        }
        else {
            //(1)
            //Frame Setup
            RepsFrame.gameObject.SetActive(true);
            CardioFrame.gameObject.SetActive(false);

            // Body-weight exercises show the base-rep buttons in place of the weight buttons.
            WeightButtons.gameObject.SetActive(!myExercise_.UsesBodyWeight);
            BaseRepsButtons.gameObject.SetActive(myExercise_.UsesBodyWeight);
            IsCardio = false;
            //(2)
            //Get and Save Rep Info
            DisplayedWeight = myExercise_.Weight;
            // This is a copy of the instance's array, so the BaseRep and per-rep edits only reach
            // the instance on Save.
            DisplayedReps = (string[])myExercise_.Reps.Clone();
            DisplayedTotalSets = DisplayedReps.Length;
            GoalRep = myExercise_.RepMax;
            // Scrolls the rep row back to its start for the newly loaded exercise.
            MyScrollRect.horizontalNormalizedPosition = 0;

        }
        //(3)
        //Refresh
        Refresh();
    }


    void Refresh() {
        if (IsCardio) {
            // The format gives one decimal place, so 12.34 shows as "12.3".
            Cardio_TimeText.text = DisplayedTime.ToString("####0.0");
            Cardio_IntensityText.text = DisplayedIntensity.ToString("####0.0");
            Cardio_DistanceText.text = DisplayedDistance.ToString("####0.0");
        }
        else {
            Reps_SetsText.text = DisplayedTotalSets.ToString();
            Reps_WeightText.text = DisplayedWeight.ToString("####0.0");
            Reps_BaseRepText.text = GoalRep.ToString();
            //(1)
            //Clear ButtonPanel
            foreach (RepButton rButt in m_RepButtons) {
                Destroy(rButt.gameObject);
            }
            m_RepButtons.Clear();
            //(2)
            //Instantiate New RepButtons
            for (int i = 0; i < DisplayedReps.Length; i++) {
                //(a)
                //Instantiation
                RepButton newButt;
                newButt = Instantiate(RepButtonPrefab);
                newButt.transform.SetParent(Reps_ButtonPanel);
                // Resets the local position and scale after reparenting, so every button sits in
                // the panel at its own size.
                newButt.transform.localPosition = Vector3.zero;
                newButt.transform.localScale = Vector3.one;
                newButt.ButtonSetup(int.Parse(DisplayedReps[i]), i);
                //(b)
                //Keep for later
                m_RepButtons.Add(newButt);
            }
            //(3)
            //Set Scroll ability on or off
            if (DisplayedReps.Length > 5) {
                MyScrollRect.enabled = true;
            }
            else {
                MyScrollRect.enabled = false;
            }
        }

    }

    public void Increase(string addType_) {
        ChangeValue(addType_, 1.0f);
    }

    public void Decrease(string decreaseType_) {
        ChangeValue(decreaseType_, -1.0f);

    }
    /// <summary>
    /// Increase and Decrease pass +1 or -1. Time, Weight and BaseRep use that step as given, while
    /// Intensity and Distance keep only its sign and step by 0.1.
    /// </summary>
    void ChangeValue(string changeType_, float changeAmount_) {
        if (changeType_ == "Time") {
            DisplayedTime += changeAmount_;
        }
        else if (changeType_ == "Intensity") {
            //Intensity moves differently
            if (changeAmount_ > 0) {
                changeAmount_ = .1f;
            }
            else {
                changeAmount_ = -.1f;
            }
            DisplayedIntensity += changeAmount_;
        }
        else if (changeType_ == "Distance") {
            //Distance moves differently
            if (changeAmount_ > 0) {
                changeAmount_ = .1f;
            }
            else {
                changeAmount_ = -.1f;
            }
            DisplayedDistance += changeAmount_;
        }
        else if (changeType_ == "TotalSets") {
            //(1)
            //Temp list for modification
            List<string> temp = new List<string>();
            foreach (string str in DisplayedReps) {
                temp.Add(str);
            }
            //(2)
            //Modify temp list
            if (changeAmount_ > 0) {
                // A new set starts at the goal rep: with reps ["8","8","8"] and GoalRep 10, the
                // result is ["8","8","8","10"].
                temp.Add(GoalRep.ToString());
            }
            else {
                // Removing never goes below one set.
                if (temp.Count > 1) {
                    temp.RemoveAt(temp.Count - 1);
                }
            }
            //(3)
            //Change to temp List
            DisplayedReps = temp.ToArray();
            //(4)
            //Clean Up
            DisplayedTotalSets = DisplayedReps.Length;
            MyScrollRect.horizontalNormalizedPosition = 0;
        }
        else if (changeType_ == "Weight") {
            DisplayedWeight += changeAmount_;
        }
        else if (changeType_ == "BaseRep") {
            //(1)
            //Modify BaseRep info
            GoalRep += (int) changeAmount_;
            //(2)
            //Propogate to reps
            for (int i = 0; i < DisplayedReps.Length; i++) {
                DisplayedReps[i] = GoalRep.ToString();
            }
        }
        else {
            // An unknown type changes nothing, but the popup still refreshes.
            Debug.LogError("Change type of '" + changeType_ + "' does not match any listed in EditExerciseInstancePopup");
        }
        Refresh();
    }
    public void ChangeIndividualRep(int repToChange_, int newRepAmount_) {
        // repToChange_ must be a valid index into DisplayedReps.
        DisplayedReps[repToChange_] = newRepAmount_.ToString();
        Refresh();
    }

    public void Cancel() {
        PopFromStack();
    }
    public void Save() {
        //(1)
        //Get ExerciseInstance Attached
        ExerciseInstance myExInst = ExerciseDatabase.Instance.GetInstance(MyExerciseInstanceID);
        if (IsCardio) {
            //(2)
            //Change data to match
            myExInst.Intensity = float.Parse(DisplayedIntensity.ToString("####0.0"));
            myExInst.Distance = float.Parse(DisplayedDistance.ToString("####0.0"));
            myExInst.Time = float.Parse(DisplayedTime.ToString("####0.0"));
        }
        else {
            //(3)
            //Change Data to match
            myExInst.Weight = float.Parse(DisplayedWeight.ToString("####0.0"));
            // Gives the edited array to the instance; the array was cloned in FrameSetup, so the
            // instance never saw the edits before this.
            myExInst.Reps = DisplayedReps;
        }
        //(4)
        //Save Info
        myExInst.Dirty = true;
        //(5)
        //Close
        PopFromStack();
    }
}
