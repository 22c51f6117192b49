/*
 * Singleton store for base exercises, blueprints and instances, all kept in one inherited id
 * table, with a nested manager for workouts. Awake sets the instance and the lists and adds the
 * workout manager to the same GameObject. Loading runs the base type first, then blueprints, then
 * instances, then workouts. Adding an exercise keeps the category and group names unique and
 * sorted. Lookups return null for unknown ids or entries of another type.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;

public class ExerciseDatabase : SaveableManager<BaseExercise> {
    public static ExerciseDatabase Instance { get; private set; }

    public List<string> Categories { get; private set; }
    public List<string> Groups { get; private set; }
    public List<BaseExercise> Basics { get; private set; }
    WorkoutManager m_workoutManager;

    protected override void Awake() {
        base.Awake();
        // Instance is set in Awake, so other scripts get null if they use it before this runs.
        Instance = this;

        Categories = new List<string>();
        Groups = new List<string>();
        Basics = new List<BaseExercise>();

        // Workouts get their own manager, added as a component beside this one.
        m_workoutManager = gameObject.AddComponent<WorkoutManager>() as WorkoutManager;
    }
    public override void LoadAllFromDisk() {
        base.LoadAllFromDisk();

        LoadAllSubClassFromDisk<ExerciseBlueprint>();
        LoadAllSubClassFromDisk<ExerciseInstance>();
        m_workoutManager.LoadAllFromDisk();
    }

    public void LoadAllFromServer() {
        LoadAllFromServer(true);
        LoadAllSubclassFromServer<ExerciseBlueprint>(false);
        LoadAllSubclassFromServer<ExerciseInstance>(false);
        m_workoutManager.LoadAllFromServer(false);
    }

    public void AddWorkout(WorkoutBlueprint w) {
        m_workoutManager.AddObject(w);
    }

    public void DeleteWorkout(string uniqueID) {
        m_workoutManager.DeleteObject(m_workoutManager.GetObject(uniqueID));
    }

    public void DeleteAllWorkoutsLocally() {
        m_workoutManager.ClearAllLocalData();
    }
    public void DeleteAllExerciseInstancesLocally() {
        ClearAllSubclassLocalData<ExerciseInstance>();
    }
    public void DeleteAllExerciseBlueprintsLocally() {
        ClearAllSubclassLocalData<ExerciseBlueprint>();
    }
    public override void AddObject(BaseExercise newObj) {
        if (newObj == null) return;

        base.AddObject(newObj);

        // Names stay unique and sorted: adding "Legs" to ["Arms","Chest"] gives
        // ["Arms","Chest","Legs"], and a repeated name is skipped.
        if (!Categories.Contains(newObj.Category)) {
            Categories.Add(newObj.Category);
            Categories.Sort();
        }
        if (!Groups.Contains(newObj.Group)) {
            Groups.Add(newObj.Group);
            Groups.Sort();
        }
    }

    public List<BaseExercise> Exercises {
        get {
            List<BaseExercise> ret = new List<BaseExercise>();
            foreach (BaseExercise be in m_uidTable.Values) {
                // Keeps only plain base exercises and leaves out blueprints and instances; each
                // call builds and sorts a new list.
                if (!(be is ExerciseInstance) && !(be is ExerciseBlueprint)) {
                    ret.Add(be);
                }
            }
            ret.Sort();
            return ret;
        }
    }

    public List<WorkoutBlueprint> Workouts {
        get { return m_workoutManager.GetAll(); }
    }
    public List<ExerciseInstance> ExerciseInstances {
        get {
            List<ExerciseInstance> ret = new List<ExerciseInstance>();
            foreach (BaseExercise be in m_uidTable.Values) {
                if (be is ExerciseInstance) {
                    ret.Add(be as ExerciseInstance);
                }
            }
            return ret;
        }
    }

    public BaseExercise GetBase(string id) {
        if (m_uidTable.ContainsKey(id)) {
            return m_uidTable[id];
        }
        return null;
    }
    public ExerciseBlueprint GetBlueprint(string id) {
        if (m_uidTable.ContainsKey(id)) {
            // The as cast returns null when the id belongs to another kind of entry.
            return m_uidTable[id] as ExerciseBlueprint;
        }
        return null;
    }
    public ExerciseInstance GetInstance(string id) {
        if (m_uidTable.ContainsKey(id)) {
            return m_uidTable[id] as ExerciseInstance;
        }
        return null;
    }
    public BaseExercise GetByName(string name) {
        // Linear scan that returns the first entry with that display name, in the table's
        // enumeration order.
        foreach (BaseExercise be in m_uidTable.Values) {
            if (be.DisplayName == name) {
                return be;
            }
        }
        return null;
    }

    public WorkoutBlueprint GetWorkout(string id) {
        WorkoutBlueprint wbp = m_workoutManager.GetObject(id);
        if (wbp != null) {
            return wbp;
        }
        // An empty id with no stored match falls back to the first workout the workout manager
        // returns.
        if (id == string.Empty) {
            List<WorkoutBlueprint> wBp = Workouts;
            if (wBp.Count > 0) {
                return wBp[0];
            }
        }
        return null;
    }

    /// <summary>
    /// Workout manager with no members beyond the generic saveable manager.
    /// </summary>
    internal class WorkoutManager : SaveableManager<WorkoutBlueprint> {
    }
}
