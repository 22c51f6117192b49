using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// This class is for the functionality of the prefab root for the "WorkoutEditorParent" gameObject.
/// </summary>
public class WorkoutChangeEditor : UIState {
	/// <summary>
	/// The text field of the workout's name. Presently the Workout Name.
	/// </summary>
	public Text WorkoutNameText;
	/// <summary>
	/// The parent transform that the exercise buttons of this workout are placed under.
	/// </summary>
	public Transform GridParent;
	/// <summary>
	/// The Workout Exercise prefab
	/// </summary>
	public WorkoutExerciseButton ExerciseBlueprintButton;
	/// <summary>
	/// A prefab for the Object that spawns a stringpopup when pressed to allow for a new workout exercise to be added
	/// </summary>
	public WorkoutAdder AddExerciseButton;

	/// <summary>
	/// Since this is a Workout that already exists, it will have an existing Workout.
	/// </summary>
	WorkoutBlueprint MyWorkout;

	/// <summary>
	/// A temporary variable for setting the name of the workout. This gets applied when the user taps on "Save Changes"
	/// </summary>
	string CurrentName = string.Empty;

	/// <summary>
	/// <para>The list of exercise instance buttons that we can show in this Status if we're atCurrent.</para>
	/// <para> This list won't be saved to the database until the user decides to hit "Save Changes" </para>
	/// </summary>
	List<ExerciseBlueprint> CurrentExercises = new List<ExerciseBlueprint> ();

	/// <summary>
	/// Exercises that might currently exist but were removed in this mode and have not applied their changes.
	/// </summary>
	List<ExerciseBlueprint> RemovableExercises = new List<ExerciseBlueprint> ();

	/// <summary>
	/// For some reason we need to do a handleton-based workout establishment on the first Start up.
	/// This is because on the live version, the LocalUser.Instance.CurrentWorkout gets accessed too early and it will
	/// have a null value at that point if we do OnUnsupress, so we call it in the Start method of this UIState.
	/// This sucks, but it works and no one will know how this gets set.
	/// </summary>
	void Start(){
		// Initial setup must run before Refresh, because Refresh writes CurrentName to the label
		// and builds buttons from CurrentExercises.
		InitialSetup ();
		Refresh ();
	}
	
	/// <summary>
	/// This initial set up is prefaced because Unity doesn't access the LocalUser.Instance.CurrentWorkout correctly.
	/// </summary>
	void InitialSetup(){
		// CurrentWorkout is read once here and never again, so a workout chosen later does not
		// reach this editor until it is recreated.
		MyWorkout = LocalUser.Instance.CurrentWorkout;
		CurrentName = MyWorkout.Name;
		// Null entries are dropped here so that the sort in Refresh never compares a null
		// blueprint.
		foreach(var v in MyWorkout.Exercises){
			if(v != null){
				CurrentExercises.Add(v);
			}
		}
	}
	
	/// <summary>
	/// 	This gets called when the UIEditor is relegated to the top of the UI Stack. 
	/// </summary>
	protected override void OnSupression ()
	{
		base.OnSupression ();
	}
	
	/// <summary>
	/// This gets called when there is someone telling it to come out of supression. The WorkoutChangeEditor pushes a 
	/// WorkoutGrid to the top of the UI Stack, so until you get out of that mode, this method won't be accessed.
	/// </summary>
	protected override void OnUnsupressed ()
	{
		base.OnUnsupressed();
		
		// MyWorkout is only set in Start, so an unsuppress that comes before Start skips Refresh.
		if(MyWorkout != null){
			Refresh ();
		}
	}
	
	/// <summary>
	/// Refresh the positions of all the available Objects.
	/// </summary>
	public void Refresh(){
		WorkoutNameText.text = CurrentName; 
		// The loop stops above index 0, so the first child of GridParent always stays and
		// everything after it is rebuilt.
		for(int i = GridParent.childCount - 1 ; i > 0 ; i--){
			Destroy (GridParent.GetChild(i).gameObject);
		}
		
		/// sort it alphabetically to keep order
		CurrentExercises.Sort( (ExerciseBlueprint ex1, ExerciseBlueprint ex2) => {return string.Compare(ex1.DisplayName, ex2.DisplayName);} );
		
		/// then for each exercise in the current exercises create buttons
		foreach(var b in CurrentExercises){
			if(b == null) {
				Debug.LogError("ExerciseBlueprint was null");
				continue;
			}
			WorkoutExerciseButton wexbutton = (WorkoutExerciseButton) Instantiate(ExerciseBlueprintButton);
			// Each button gets the workout being edited, so its Delete can reach this editor or
			// the workout.
			wexbutton.MyWorkout = MyWorkout; /// sending the editor-dependent workout through
			wexbutton.MyExerciseBlueprint = b;
			
			wexbutton.transform.SetParent (GridParent);
			wexbutton.transform.localPosition = Vector3.zero;
			wexbutton.transform.localScale = Vector3.one;
		}
		
		/// create the AddExercise button
		WorkoutAdder wa = (WorkoutAdder) Instantiate(AddExerciseButton);
		wa.Setup(this);
		wa.transform.SetParent (GridParent);
		wa.transform.localPosition = Vector3.zero;
		wa.transform.localScale = Vector3.one;
		// The add button is created last and moved to the end, so it always sits after every
		// exercise button.
		wa.transform.SetAsLastSibling ();
	}
	
	/// <summary>
	/// This method returns the user to the ExerciseDatabase that holds all workout blueprints to select from. 
	/// 
	/// This method also parses through the current ExerciseBlueprints available in the database, and deletes those
	/// that are not part of the current workout configuration. We don't want to bloat the app and Server with extra
	/// and unnecessary data.
	/// </summary>
	public void BackToSelection(){
		/// NOTE since you don't need exactly one fake workout anymore, if only workout has no exercises, implement the strong tutorial
		if(ExerciseDatabase.Instance.Workouts.Count == 1 && ExerciseDatabase.Instance.Workouts[0].Exercises.Count == 0){
			/// push the strong tutorial to save users back into this screen
			WorkoutToolbar.Instance.ShowMessage("Sorry, but you'll need to add and save at least one Exercise before you can start your Workout selection!", "OK", "Add Exercises");
		}
		else{
			WorkoutToolbar.Instance.PushWorkoutSelect();
			// This runs after the selection screen has been pushed, so the deletions do not hold
			// up the screen change.
			DeleteUnusedExerciseBlueprints();
		}
	}
		
	//-----------------------------------------
	//#DATABASE METHODS
	//-----------------------------------------

	/// <summary>
	/// We only want to have the exercises that are currently being used in the database, so delete those that
	/// are not in use
	/// </summary>
	void DeleteUnusedExerciseBlueprints(){
		// A blueprint in CurrentExercises is deleted when its UniqueID is not in
		// MyWorkout.ExerciseIDs. Unsaved additions therefore go when the user leaves without
		// saving.
		for(int k = 0 ; k < CurrentExercises.Count ; k++){
			string s = CurrentExercises[k].UniqueID;
			for(int i = 0 ; i < MyWorkout.ExerciseIDs.Length ; i++){
				if(s == MyWorkout.ExerciseIDs[i]){
					// Clearing s marks a match, so the IsNullOrEmpty test below skips the delete.
					s = string.Empty;
					break;
				}
			}
			if( !string.IsNullOrEmpty(s) ){
				Debug.LogError ("Deleting Exercise Blueprint with ID: " + s);
				CurrentExercises[k].Delete ();
			}
		}
	}
	
	//-------------------------------------------
	//#MODE 3 METHODS
	//-------------------------------------------
	
	/// <summary>
	/// Saves the current changes made to this workout configuration
	/// </summary>
	public void SaveChanges(){
		// An empty list is refused, so a saved workout always keeps at least one exercise.
		if(CurrentExercises.Count > 0){
			StartCoroutine(HoldForSave());
		}
		else{
			WorkoutToolbar.Instance.ShowMessage("Sorry, but you'll need to add at least one Exercise before you can save your Workout!", "OK", "Save Workout");
		}
	}
	
	/// <summary>
	/// Opens up the string popup to enter a new workout name.
	/// </summary>
	public void ChangeName(){
		StringPopup sp = WorkoutToolbar.Instance.PushStringPopup("Workout Name");
		sp.StartingString = CurrentName;
		// The name is only held in CurrentName. It reaches MyWorkout when HoldForSave runs.
		sp.OnClosedCallback = SetNewName;
	}
	
	/// <summary>
	/// Called as a callback per the ChangeName method above, 
	/// </summary>
	/// <param name="val">Value.</param>
	void SetNewName(string val){
		CurrentName = val;
	}
	
	/// <summary>
	/// Gives the application time to update stored variables before allowing user change
	/// </summary>
	IEnumerator HoldForSave(){
		// The workout's list is cleared and rebuilt from CurrentExercises, so the edited list
		// replaces the old one completely.
		MyWorkout.Name = CurrentName;
		MyWorkout.Exercises.Clear();
		
		foreach(var v in RemovableExercises){
			if(v != null){
				// Removed exercises are taken out by ID before the rebuild, so the ID list no
				// longer holds them when it is saved.
				MyWorkout.RemoveExerciseByIDOnly(v.UniqueID);
			}
		}
		
		foreach(var v in CurrentExercises){
			if(v != null){
				MyWorkout.Exercises.Add(v); /// IMPORTANT
			}
		}
		
		// The IDs are saved from the rebuilt Exercises list. The confirmation waits one frame
		// after that.
		MyWorkout.SaveAllBlueprintIDs();
		yield return null ;
		Popup pop = WorkoutToolbar.Instance.ShowMessage("Your workout has been saved!", "OK", MyWorkout.Name);
		// The selection screen is only pushed from the popup callback, so the user has to dismiss
		// the message first.
		pop.SelectionCallback = this.GoToSelect;
	}
	
	/// <summary>
	/// Calback set by HoldForSave method above
	/// </summary>
	/// <param name="val">Value.</param>
	void GoToSelect(int val){
		WorkoutToolbar.Instance.PushWorkoutSelect ();
	}
	
	/// <summary>
	/// Calls for the WorkoutToolbar to bring forth a stringpopup that will ask the user to select an exercise to add to a given workout
	/// </summary>
	public void AddExercise(){
		WorkoutToolbar.Instance.PushExerciseSelector(this);
	}

	/// <summary>
	/// Adds an exercise to the current exercise list. This exercise needs to be created and saved somehwere already.
	/// </summary>
	/// <param name="exBlue_">ExerciseBlueprint to add </param>
	public void AddToCurrentExercises(ExerciseBlueprint exBlue_){
		CurrentExercises.Add (exBlue_);
	}
	
	/// <summary>
	/// Removes the exercise blueprint with the same Unique ID from this current workout.
	/// NOTE: The exercise blueprint here is just so that we don't have to use the exID_ in repeated loops over and over.
	/// </summary>
	/// <param name="exBlue_">ExerciseBlueprint to remove </param>
	public void RemoveFromCurrentExercises(ExerciseBlueprint exBlue_){
		for(int i = 0 ; i < CurrentExercises.Count ; i++){
			// Both the name and the ID must match. Only the first match is removed, so a duplicate
			// entry stays in the list.
			if(CurrentExercises[i].DisplayName == exBlue_.DisplayName && CurrentExercises[i].UniqueID == exBlue_.UniqueID){
				// The removed blueprint is kept so that HoldForSave can strip its ID from the
				// workout.
				RemovableExercises.Add (CurrentExercises[i]);
				CurrentExercises.RemoveAt (i);
				break;
			}
		}
	}
}
