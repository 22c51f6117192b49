/*
 * Offers a preset routine to pro users. After the confirming answer it asks the parent
 * RoutinePicker to build each workout template in turn, waiting on the AddingWorkout flag between
 * them. It then closes the picker and shows the routine's instructions. WorkoutTemplate and
 * ExerciseTemplate are serializable data describing each workout and its exercises.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class RoutineButton : MonoBehaviour {
    public string RoutineName = string.Empty;
    public string RoutineInstructions = string.Empty;
    public List<WorkoutTemplate> MyWorkoutTemplates;

	RoutinePicker RoutineParent;
    [HideInInspector]
    public bool AddingWorkout;

	void Start() {
		RoutineParent = GetComponentInParent<RoutinePicker>();
	}

	public void TappedRoutine() {
        if (LocalUser.Instance.HasPro) {
            WorkoutToolbar.Instance.ShowYesNoDialog("Would you like to set up this routine?", Response, RoutineName);
        }
        else {
            WorkoutToolbar.Instance.ShowMessage("Sorry, these routines are only available to our pro members. Check Upgrade to access this and many other features!", "OK", string.Empty);
        }
	}

	void Response(int value_) {
		// The dialog reports the chosen button as an int, and only the value 2 starts building.
		if (value_ == 2) {
			StartCoroutine(CreateWorkouts());
		}
	}
    IEnumerator CreateWorkouts() {
        RoutineParent.IsLoading = true;
        foreach (WorkoutTemplate workTemp in MyWorkoutTemplates) {
            // The flag is set before each request and cleared by RoutinePicker when that workout
            // is finished, so templates are built strictly one after another. The loop keeps
            // waiting for as long as the flag stays set.
            AddingWorkout = true;
            RoutineParent.LoadingMessage = "Loading " + workTemp.WorkoutName + " in routine...";
            RoutineParent.AddWorkoutBlueprint(workTemp.WorkoutName, workTemp.ExerciseTemplates, this);
            while (AddingWorkout) {
                yield return null;
            }            
            Debug.LogError(workTemp.WorkoutName + " has been instantiated with all exercises");
        }
        // With an empty template list the loop is skipped and the picker closes at once.
        RoutineParent.IsLoading = false;
        RoutineParent.LoadingMessage = string.Empty;
        RoutineParent.PopFromStack();
        WorkoutToolbar.Instance.ShowMessage(RoutineInstructions, "OK", RoutineName);
    }
}
[System.Serializable]
public class WorkoutTemplate {
    public string WorkoutName;
    public List<ExerciseTemplate> ExerciseTemplates;
}
[System.Serializable]
public class ExerciseTemplate {
    public string BaseExerciseName;
    public int Increments;
    public int Sets;
    public int Reps;
    public float Weight;

    public float Distance;
    public int Minutes;
}
