/*
 * Builds workouts from routine templates. AddWorkoutBlueprint starts a coroutine that creates,
 * adds and registers a workout blueprint. For each template whose base exercise is found by name,
 * it clones a weight or cardio variant, registers it and adds it to the workout. Finally it saves
 * the blueprint IDs and clears the requesting button's AddingWorkout flag, which is how
 * RoutineButton knows to send the next template.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System.Collections.Generic;

public class RoutinePicker : UIState {
    string m_instructions = string.Empty;
    RoutineButton m_OriginalButton;

	void Start () {
		if (!LocalUser.Instance.HasPro) {            
            WorkoutToolbar.Instance.ShowMessage("Please take a moment to look through our routines. Please note, however, they are only available to Pro members.", "OK", string.Empty);
        }
	}

    public void AddWorkoutBlueprint(string workoutName_, List<ExerciseTemplate> newExercises_, RoutineButton originalButton_) {
        Debug.LogError("Creating.. " + workoutName_);
        // Only the latest caller is stored, and it is the one notified when a workout finishes.
        m_OriginalButton = originalButton_;
        
        StartCoroutine(CreateWorkout(workoutName_, newExercises_.ToArray()));
    }
    IEnumerator CreateWorkout(string name_, ExerciseTemplate[]exTemps_) {
        WorkoutBlueprint workBlue = new WorkoutBlueprint();
        workBlue.Name = name_;

        //has to be added to the local set so other things register correctly
        ExerciseDatabase.Instance.AddWorkout(workBlue);
        workBlue.Register();

        if (ConnectionMonitor.IsOnline) {
            // When online it waits until the blueprint registers or stops syncing; when offline it
            // waits a single frame.
            while (!workBlue.Registered && workBlue.Syncing) {
                yield return null;
            }
        }else {
            yield return null;
        }
        
        foreach(ExerciseTemplate exTemp in exTemps_) {
            if (ExerciseDatabase.Instance.GetByName(exTemp.BaseExerciseName) != null) {
                Debug.LogError(exTemp.BaseExerciseName);
                ExerciseBlueprint exBlue;
                // A weight clone needs both Increments and Reps above zero; otherwise any positive
                // Distance or Minutes makes a cardio clone, and templates with neither are
                // skipped. For example, Increments 5, Reps 0 and Minutes 20 gives cardio.
                if (exTemp.Increments > 0 && exTemp.Reps > 0) {
                    int increments = exTemp.Increments;
                    int reps = exTemp.Reps;
                    int sets = exTemp.Sets;
                    float weight = exTemp.Weight;
                    exBlue = new ExerciseBlueprint(ExerciseDatabase.Instance.GetByName(exTemp.BaseExerciseName).CloneWeight(increments, sets, reps, weight));                    
                }
                else if (exTemp.Distance > 0 || exTemp.Minutes > 0) {
                    float distance = exTemp.Distance;
                    int minutes = exTemp.Minutes;
                    
                    exBlue = new ExerciseBlueprint(ExerciseDatabase.Instance.GetByName(exTemp.BaseExerciseName).CloneCardio(distance, minutes));
                }
                else {
                    continue;
                }
                exBlue.Register();
                if (ConnectionMonitor.IsOnline) {
                    // Unlike the workout wait above, this loop has no Syncing condition, so it
                    // continues until Registered is true.
                    while (!exBlue.Registered) {                        
                        yield return null;
                    }
                }else {
                    yield return null;
                }
                
                workBlue.Exercises.Add(exBlue);
            }
        }
        
        // IDs are saved once, after every exercise has been added.
        workBlue.SaveAllBlueprintIDs();

        // Clearing this flag releases the waiting loop in RoutineButton.CreateWorkouts.
        m_OriginalButton.AddingWorkout = false;
    }    

    public void BackToSelect() {
        WorkoutToolbar.Instance.PushWorkoutSelect();
    }
}
