using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is the controller for the "WokroutExerciseButton" gameObject. 
/// This object is used to adapt the EditButton to be able to see the timing of the exercise. Maybe.
/// </summary>
public class WorkoutExerciseButton : MonoBehaviour {
	/// <summary>
	/// The icon on this WorkoutExBlueButton.
	/// </summary>
	public Image Icon;
	/// <summary>
	/// The text of this WorkoutExBlueButton.
	/// </summary>
	public Text TextField;

	/// <summary>
	/// The the WorkoutBlueprint that holds this ExerciseBlueprint
	/// </summary>
	public WorkoutBlueprint MyWorkout {get;set;}

	/// <summary>
	/// The ExerciseBlueprint.
	/// </summary>
	public ExerciseBlueprint MyExerciseBlueprint{	get;	set;	}
	
	/// <summary>
	/// The instance identifier of this ExerciseBlueprint, used to control the relative positioning of WorkoutExerciseButtons.
	/// </summary>
	public int InstanceID{
		// This throws if MyExerciseBlueprint has not been set yet.
		get{	return MyExerciseBlueprint.InstanceID;	}
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start(){
		UpdateDisplay ();
	}

	/// <summary>
	/// Updates the display.
	/// </summary>
	public void UpdateDisplay(){
		// Start may run before the blueprint has been assigned. In that case the button keeps its
		// prefab text.
		if(MyExerciseBlueprint == null){
			return;
		}
		// The comparison is with string.Empty only, so a null base ID still reaches GetBase.
		if(MyExerciseBlueprint.MyBaseExerciseID != string.Empty){
			BaseExercise b = ExerciseDatabase.Instance.GetBase(MyExerciseBlueprint.MyBaseExerciseID);
			if(b == null){
				Debug.LogError("Unable to find base exercise named " + MyExerciseBlueprint.MyBaseExerciseID);
				// When the base is missing this returns early, so the label keeps its prefab text.
				return;
			}
			Icon.sprite = b.Sprite;
		}
		TextField.text = MyExerciseBlueprint.DisplayName;
	}
	
	/// <summary>
	/// This method deletes this ExerciseBlueprint from the WorkoutBlueprint it was originally instant
	/// </summary>
	public void Delete(){
		/// either a zexercise grid, or the workout selection, or the change menu
		WorkoutSelectEditor wse = GetComponentInParent<WorkoutSelectEditor> ();
		WorkoutChangeEditor wce = GetComponentInParent<WorkoutChangeEditor> ();
		if(wse != null){ // hit in the workout selection screen
			MyWorkout.RemoveExercise(MyExerciseBlueprint);
			MyWorkout.Dirty = true;
			// The button is destroyed before the refresh so the rebuilt grid does not have to
			// account for it.
			Destroy (this.gameObject);
			wse.Refresh ();
		}
		else if(wce != null){ /// hit in the workout editor screen
			wce.RemoveFromCurrentExercises (MyExerciseBlueprint);
			Destroy (this.gameObject);
			wce.Refresh ();
		}
		else{
			Debug.LogError ("No WorkoutSelectEditor or WorkoutChangeEditor available, unable to remove this WorkoutExerciseButton from the screen.");
		}
	}
	
	/// <summary>
	/// Hit when we want to edit the goals of a workout.
	/// </summary>
	public void EditGoals(){
		WorkoutToolbar.Instance.PushExerciseRecorder(this.MyExerciseBlueprint);
	}
	
	
	/// <summary>
	/// We've tapped the "I" information button on the ExerciseButton, and we are calling up the ExerciseDescriptionScreen.
	/// </summary>
	public void ShowDescription(){
		/// push exercise description
		BaseExercise be = ExerciseDatabase.Instance.GetBase (MyExerciseBlueprint.MyBaseExerciseID);
		// The base is not checked for null here. ShowExerciseDescription receives whatever GetBase
		// returns.
		WorkoutToolbar.Instance.ShowExerciseDescription (be);
	}
}
