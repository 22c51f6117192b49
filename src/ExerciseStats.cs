/*
 * Builds a per-exercise statistics list. Each time the state is unsuppressed it clears the grid
 * and walks every exercise log in the order the log manager returns them. It groups the referenced
 * exercise instances by base exercise ID, sorts the groups by name and spawns one report per
 * group. The no-data panel shows only when the grid has no children, which is checked on Start and
 * again shortly after each rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExerciseStats : UIState  {
	public ExerciseReport ReportPrefab;
	public RectTransform Grid;

	public GameObject NoDataPanel;

	protected override void OnUnsupressed() {
		base.OnUnsupressed();
		Refresh();
	}

	private void Start() {
		CheckForProgress();
	}

	void CheckForProgress() {
		// Unity destroys objects at the end of the frame, so right after Refresh's Destroy calls
		// the old children are still counted.
		NoDataPanel.SetActive(Grid.childCount == 0);
	}

	public void Refresh() {
		for (int i = Grid.childCount - 1; i >= 0; i--) {
			Destroy(Grid.GetChild(i).gameObject);
		}
        List<ExerciseLog> allExerciseLogs = ExerciseLogManager.Instance.GetAllExerciseLogsByDate();
        List<UsedExerciseContainer> AllUsedExercises = new List<UsedExerciseContainer>();
        foreach(ExerciseLog eL in allExerciseLogs) {
            foreach(string exInstanceID in eL.ExerciseInstanceIDs) {
                ExerciseInstance exInstance = ExerciseDatabase.Instance.GetInstance(exInstanceID);
                // Log entries whose instance ID no longer resolves in the database are skipped
                // without a group.
                if (exInstance == null) {
                    continue;
                }
                bool alreadyUsed = false;
                // The first instance seen for a base ID sets the group's display name; later
                // instances with that base ID only add their IDs.
                foreach(UsedExerciseContainer usedExerciseContainer in AllUsedExercises) {
                    if (usedExerciseContainer.MyBaseExerciseID == exInstance.MyBaseExerciseID) {
                        usedExerciseContainer.AllUsedInstances.Add(exInstance.UniqueID);
                        alreadyUsed = true;
                        break;
                    }
                }
                if (!alreadyUsed) {
                    UsedExerciseContainer tempExerciseContainer = new UsedExerciseContainer();
                    tempExerciseContainer.MyExerciseName = exInstance.DisplayName;
                    tempExerciseContainer.MyBaseExerciseID = exInstance.MyBaseExerciseID;
                    
                    tempExerciseContainer.AllUsedInstances.Add(exInstance.UniqueID);
                    AllUsedExercises.Add(tempExerciseContainer);
                }
            }
        }
        // Sorting uses culture-sensitive string comparison of the group names.
        AllUsedExercises.Sort(delegate (UsedExerciseContainer ex1, UsedExerciseContainer ex2) { return string.Compare(ex1.MyExerciseName, ex2.MyExerciseName); }); 
        foreach(UsedExerciseContainer uEC in AllUsedExercises) {
            ExerciseReport tempReport = (ExerciseReport)Instantiate(ReportPrefab);
            tempReport.transform.SetParent(Grid);
            tempReport.transform.localPosition = Vector3.zero;
            tempReport.transform.localScale = Vector3.one;
            tempReport.SetExercise(uEC.MyBaseExerciseID, uEC.AllUsedInstances);
        }
        // The short delay lets the destroyed rows disappear before the grid's child count is
        // checked.
        this.Invoke("CheckForProgress", 0.1f);
	}
}

public class UsedExerciseContainer {
    public string MyExerciseName;
    public string MyBaseExerciseID;
    public List<string> AllUsedInstances = new List<string>();
}
