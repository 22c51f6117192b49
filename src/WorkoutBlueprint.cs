using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Workout whose exercise order is stored in ExerciseIDs; Exercises is the resolved in-memory list
/// built from it.
/// </summary>
public class WorkoutBlueprint : SaveableSyncObject
{
    public WorkoutBlueprint()
    {
        PublicRead = false;
        PublicWrite = false;
        // Writes each stored property back through Set, using the getter's fallback when nothing
        // is stored yet.
        Name = Name;
        ExerciseIDs = ExerciseIDs;
        Exercises = new List<ExerciseBlueprint>();
    }

    public List<ExerciseBlueprint> Exercises { get; private set; }

    public string Name
    {
        get
        {
            return (string)Get("Name", string.Empty);
        }

        set
        {
            Set("Name", value);
        }
    }


    /// <summary>
    /// Holds all the instances of an exercise in order in this workout.
    /// </summary>
    public string[] ExerciseIDs
    {
        get
        {
            return (string[])Get("ExerciseIDs", new string[0]);
        }

        set
        {
            Set("ExerciseIDs", value);
        }
    }

    /// <summary>
    /// Rebuilds Exercises from ExerciseIDs. An empty ID becomes a null placeholder so positions
    /// stay aligned. An ID the database returns null for is dropped, and later entries shift up.
    /// Example: IDs [a, "", x] with x unknown gives [A, null].
    /// </summary>
    public void RestoreExerciseBlueprints()
    {
        Exercises.Clear();
        int exIndex = 0;  //Keep track of the overall index, but hold over invalid ID's
        foreach (string exerciseID in ExerciseIDs)
        {
            if (exerciseID == string.Empty)
            {
                if (exIndex >= Exercises.Count)
                {
                    Exercises.Add(null);
                }
                else
                {
                    if (Exercises[exIndex] != null)
                        Debug.LogError("Overwriting valid exercise with null - Losing " + Exercises[exIndex].DisplayName + " instance " + Exercises[exIndex].InstanceID);
                    Exercises[exIndex] = null;
                }
                exIndex++;
                continue;
            }
            var ex = ExerciseDatabase.Instance.GetBlueprint(exerciseID);
            if (ex == null)
            {
                continue;
            }
            Exercises.Add(ex);
            exIndex++;
        }
    }

    /// <summary>
    /// Compares base exercise IDs, not per-instance unique IDs.
    /// </summary>
    public bool AlreadyHasExercise(string baseExID_)
    {
        foreach (ExerciseBlueprint ex in Exercises)
        {
            if (ex != null && ex.MyBaseExerciseID == baseExID_)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Removes only the first exercise with a matching display name. It then rewrites ExerciseIDs
    /// with empty strings for null slots, so RestoreExerciseBlueprints keeps positions. The
    /// blueprint stays in the database, and the workout is marked dirty even when nothing matched.
    /// </summary>
    public void RemoveExercise(ExerciseBlueprint ex)  //Just remove the element from the Exercises list
    {
        string removeID = string.Empty;       //Track the actual blueprint ID to remove
        for (int i = 0; i < Exercises.Count; i++)
        {
            if (Exercises[i] != null && Exercises[i].DisplayName == ex.DisplayName)
            {
                Debug.LogError("Removed " + ex.DisplayName + " from Exercises, Index: " + i + ", Server ID: " + Exercises[i].ID);
                removeID = Exercises[i].UniqueID;   //Need the ACTUAL blueprint id usually generated uniquely by CreateID()
                Exercises.RemoveAt(i);
                break;
            }
        }
        if (removeID != string.Empty)
        {
            List<string> updatedIds = new List<string>();
            foreach (ExerciseBlueprint exBlueprint in Exercises)
            {
                if (exBlueprint != null)
                    updatedIds.Add(exBlueprint.UniqueID);
                else
                    updatedIds.Add(string.Empty);
            }
            ExerciseIDs = updatedIds.ToArray();
        }
        Dirty = true;
    }

    /// <summary>
    /// Deletes the exercise blueprints no matter if they are in use by instances
    /// </summary>
    public override void Delete()
    {
        DeleteAllExerciseBlueprintsInWorkout();
        base.Delete();

    }

    public void DeleteAllExerciseBlueprintsInWorkout()
    {
        // Iterates a copy because DeleteObject may rewrite the ID list during the loop.
        string[] ids = new string[ExerciseIDs.Length];
        ExerciseIDs.CopyTo(ids, 0);

        foreach (var ex in ids)
        {
            Debug.LogError("Deleting blueprint " + ex);
            ExerciseDatabase.Instance.DeleteObject(ex);        //Delete the blueprint in the local DB and update the id list
        }
        ExerciseIDs = new string[0];
    }

    /// <summary>
    /// Drops every occurrence of the ID and leaves Exercises unchanged.
    /// </summary>
    public void RemoveExerciseByIDOnly(string exID_)
    {
        List<string> exIDs = new List<string>();
        foreach (string id in ExerciseIDs)
        {
            if (exID_ != id)        //Append all BUT remove id from the array
                exIDs.Add(id);
        }
        ExerciseDatabase.Instance.DeleteObject(exID_);  //This will set it on deletion anyway
        ExerciseIDs = exIDs.ToArray();
    }

    /// <summary>
    /// Takes the ID's that you have manually edited and adds the Exercise objects to the DB
    /// </summary>
    public void SaveAllBlueprintIDs()
    {
        // Existing IDs keep their order. Unique IDs of exercises not yet listed are sent to the
        // server and appended, and nulls and empty IDs are skipped. Example: IDs [a, b] with
        // Exercises [a, c, b] gives [a, b, c].
        List<string> ids = new List<string>();
        foreach (string id in ExerciseIDs)  //Make a new list representing the order of the old ones
        {
            ids.Add(id);
        }
        foreach (var ex in Exercises)  //Save the blueprints which we dont have on the server yet
        {
            bool contained = false;
            if (ex != null && !string.IsNullOrEmpty(ex.UniqueID))
            {
                foreach (string id in ExerciseIDs)
                {
                    if (id == ex.UniqueID)
                    {
                        contained = true;
                        break;  //Contained already
                    }
                }
                if (!contained)
                {
                    ExerciseDatabase.Instance.AddObject(ex);  //Send to server
                    ids.Add(ex.UniqueID);
                }
            }
        }
        ExerciseIDs = ids.ToArray();  //Apply the changes (this will both append new objects AND set the ORDER of stuff to accommodate edits
        Dirty = true;
    }

    /// <summary>
    /// Same test as AlreadyHasExercise(newBase_.ID).
    /// </summary>
    public bool GetExerciseBase(BaseExercise newBase_)
    {
        foreach (ExerciseBlueprint ex in Exercises)
        {
            if (ex != null && ex.MyBaseExerciseID == newBase_.ID)
                return true;
        }
        return false;
    }

    public override void NotifyRegistrationComplete(SyncObject obj, bool failed)
    {
        base.NotifyRegistrationComplete(obj, failed);
        // A failed registration also removes this workout from the local database; Exercises is
        // rebuilt in either case.
        if (failed)
        {
            ExerciseDatabase.Instance.DeleteWorkout(UniqueID);
        }
        RestoreExerciseBlueprints();
    }
}
