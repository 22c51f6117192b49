/*
 * Shows one workout's name on a button and routes taps to editing, starting or deleting it.
 * Editing and starting set LocalUser's current workout before asking the toolbar to open the next
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkoutSelectionButton : MonoBehaviour
{
    public Text DisplayText;
    public Image PlayIcon;

    public WorkoutBlueprint MyWorkout { get; private set; }

    public void SetWorkout(WorkoutBlueprint w)
    {
        MyWorkout = w;
        DisplayText.text = w.Name;
		// The play icon keeps its colour but drops to 25% opacity when the workout has no exercise
		// IDs. Nothing here raises the opacity back, so each button is set up once.
		if(w.ExerciseIDs.Length == 0)
		{
			PlayIcon.color = new Color(PlayIcon.color.r,PlayIcon.color.g,PlayIcon.color.b, 0.25f);
		}
    }

    public void EditWorkout()
    {
        LocalUser.Instance.CurrentWorkout = MyWorkout;
        WorkoutToolbar.Instance.PushWorkoutChanger();
    }

    public void TapWorkout()
    {
		if(MyWorkout != null && MyWorkout.Exercises.Count > 0)
		{
			WorkoutToolbar.Instance.ShowYesNoDialog("Do you want to begin exercising with " + MyWorkout.Name + "?", this.SelectResponse, MyWorkout.Name);
		}
		else
		{
			WorkoutToolbar.Instance.ShowMessage("Sorry, you need to set up " + MyWorkout.Name + " with at least 1 Exercise before you can start.", "OK", "No Exercises");
		}
    }

    void SelectResponse(int val)
    {
    	// Only a dialog result of 2 starts the workout. Reaching StartWorkout requires this button
    	// to sit under a WorkoutSelectEditor.
    	if(val == 2)
    	{
    		LocalUser.Instance.CurrentWorkout = MyWorkout;
    		GetComponentInParent<WorkoutSelectEditor>().StartWorkout();
    	}
    }

    public void Delete()
    {
        WorkoutToolbar.Instance.ShowYesNoDialog("Delete " + MyWorkout.Name + "?", this.DoDelete, string.Empty);
    }

    void DoDelete(int result)
    {
        // After deletion, the enclosing editor rebuilds its grid if there is one. The null check
        // lets the same button live under a screen without that editor.
        if (result == 2)
        {
            ExerciseDatabase.Instance.DeleteWorkout(MyWorkout.UniqueID);
            WorkoutSelectEditor parent = GetComponentInParent<WorkoutSelectEditor>();
            if (parent)
            {
                parent.Refresh();
            }
        }
    }
}
