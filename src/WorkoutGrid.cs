using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Workout grid.
/// This is the Controller for the "ExerciseGrid" game object.
/// This Object represents ExerciseLog View mode, or also exercising mode.
/// </summary>
public class WorkoutGrid : UIState
{
	/// <summary>
	/// The prefab button with which to adapt the exercise button to this screen.
	/// </summary>
	public ExerciseButton ButtonPrefab;
	/// <summary>
	/// The RectTransform of  the EndWorkoutButton for this Scene.
	/// </summary>
	public RectTransform EndWorkoutButton;

	/// <summary>
	/// The workout complete panel. (The calorie information)
	/// </summary>
	public GameObject WorkoutCompletePanel;

	/// <summary>
	/// The RectTransform of the grid we're going to attach these ExerciseButtons to.
	/// </summary>
	public RectTransform Grid;

	/// <summary>
	/// The text of the workout name.
	/// </summary>
	public Text WorkoutNameText;

	/// <summary>
	/// The width of the info panel, which should be the same width as the ExerciseButton prefab.
	/// </summary>
	float m_infoPanelWidth;

	/// <summary>
	/// The ExerciseLog that holds all the Exercises in this Workout.
	/// </summary>
	private ExerciseLog m_ExerciseLog;
	
	/// <summary>
	/// The list of ExerciseButtons that are part of this workout.
	/// </summary>
	List<ExerciseButton> m_buttons = new List<ExerciseButton>();

	/// <summary>
	/// A flag to ensure the prompty is only shown once.
	/// </summary>
	bool CompletionShown;
	
	// Use this for initialization
	void Start(){
		/// setup via ExerciseLog, one left at the top, the rest added to the bottom
		RefreshWorkout ();
	}
	
	/// <summary>
	/// This gets called when the UIEditor is relegated to the top of the UI Stack. 
	/// </summary>
	protected override void OnSupression ()
	{
		base.OnSupression ();
	}
	
	/// <summary>
	/// This gets called when there is someone telling it to come out of supression. 
	/// This method instantiates the ExerciseButtons from the ExerciseLog or from the WorkoutBlueprint.
	/// </summary>
	protected override void OnUnsupressed ()
	{
		base.OnUnsupressed();
		/// I want to see if I have a WorkoutBlueprint as a current workout, or an ExerciseLog as a current workout
		
		if(LocalUser.Instance.CurrentExerciseLog != null && LocalUser.Instance.CurrentExerciseLog.ExerciseLogActive){
			/// we have a current ExerciseLog, set up ExerciseButtons based on the exercises we've saved to this ExerciseLog
			/// but don't re-save!
			InstantiateExeciseLog();
		}

		// An unfinished log means all notifications are replaced with a reminder. It is sent every
		// time this screen returns from suppression.
		if (LocalUser.Instance.CurrentExerciseLog != null && LocalUser.Instance.CurrentExerciseLog.ExerciseLogActive && !ExercisesComplete ()) {
			/// the current exercise has already been showed, so long as we don't show it again (as we might not make it back)
			/// you should send another notification about getting back to work.
			/// Do this per the WorkoutToolbar just to be safe the user gets notification
			BelmelorNative.Instance.LocalNotificationsCancelAll();
			WorkoutToolbar.Instance.SendWorkoutNotification(1.5f, "Workout Active", "Your workout is still active, are you still exercising?");
		}
	}
	
	/// <summary>
	/// Refreshs the current workout by checking to see which kind of data we're most recently seeing, 
	/// or if we need to recreate a workout as idle.
	/// </summary>
	public void RefreshWorkout(){
		/// if we are actively logging exercises
		if(LocalUser.Instance.CurrentExerciseLog != null && LocalUser.Instance.CurrentExerciseLog.ExerciseLogActive){
			InstantiateExeciseLog ();
		}
		else{
			InstantiateWorkoutBlueprint();
		}
	}
	
	/// <summary>
	/// This method parses through the Exercise Log that has been mostly saved the last time we were in the Workout Grid
	/// </summary>
	private void InstantiateExeciseLog(){
		m_ExerciseLog = LocalUser.Instance.CurrentExerciseLog;
		// The title comes from the log's own workout ID rather than from CurrentWorkout.
		WorkoutNameText.text = ExerciseDatabase.Instance.GetWorkout (m_ExerciseLog.MyWorkoutBlueprintID).Name;
		
		SetUpButtonsByExerciseInstance();
					
		/// organize them so the log stuff is part of the screen, but is cleared if we enter with an ExerciseLog that is a WorkoutLog
		for(int i = 1 ; i < m_buttons.Count ; i++){
			// The loop starts at 1, so the first button keeps its place, as the note in Start
			// says: one at the top, the rest below.
			m_buttons[i].transform.SetSiblingIndex(i);
		}

		// The end button is moved after all the exercise buttons on every rebuild.
		EndWorkoutButton.SetAsLastSibling ();
		EndWorkoutButton.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// This method registers our WorkoutBlueprint as an Exercise log so it is saved into the network.
	/// </summary>
	private void InstantiateWorkoutBlueprint(){
		/// need to save this as an Exercise before we can do anything
		StartCoroutine(HoldForRegistration()); 
		
		/// make the user wait until everything is properly registered
		WorkoutToolbar.Instance.SetToolbarButtonsAs(false);
	}
	
	/// <summary>
	/// Registration takes time, so this coroutine allows it to save time for it
	/// </summary>
	IEnumerator HoldForRegistration(){
		m_ExerciseLog = new ExerciseLog(LocalUser.Instance.CurrentWorkout);
		WorkoutNameText.text = LocalUser.Instance.CurrentWorkout.Name;
		
		ExerciseLogManager.Instance.AddObject (m_ExerciseLog);
		// The log is registered and given one frame before its exercise instances are created.
		m_ExerciseLog.Register();
		yield return null;
		
		int exInstancesMade = 0;
		while(exInstancesMade < m_ExerciseLog.NewExerciseBlueprints.Count){
			ExerciseInstance exInst = new ExerciseInstance(m_ExerciseLog.NewExerciseBlueprints[exInstancesMade]);
			m_ExerciseLog.NewExerciseInstances.Add (exInst);
			exInst.Register(); /// will save to db data from creation.
			SetUpIndividualExerciseButton(exInst);
			
			if(ConnectionMonitor.IsOnline){
				/// force the user to wait until this is all saved before Exercising
				while(!exInst.Registered){
					yield return null;
				}
			}
			else{
				/// In order to fake the user out, and make them think they are using proper exercises, we're letting them work forwards to end of their Workout
				/// In reality, we're building the list of exercises that needs to be saved when the internet does come back on.
				/// This method is activated through ConnectionMonitor, and when the internet is gone, we need to save this Instance
				exInst.Dirty = true;
			}
			exInstancesMade ++;
		}
		
		yield return null;
		// Instance IDs are collected only after every instance exists. The frames on either side
		// let the registrations settle.
		m_ExerciseLog.UpdateInstanceIDs();
		yield return null;
		
		/// final settings that aren't part of registration
		m_ExerciseLog.ExerciseLogActive = true;
		m_ExerciseLog.Dirty = true;
		// The log becomes the latest one here. SetUpButtonsByExerciseInstance and CompleteWorkout
		// read that latest log, not m_ExerciseLog.
		ExerciseLogManager.Instance.LatestExerciseLogID = m_ExerciseLog.UniqueID;
		
		/// let the user out of this jail
		/// should only show the toolbar when we're not in transition between logs
		WorkoutToolbar.Instance.SetToolbarButtonsAs(true);

		
		EndWorkoutButton.SetAsLastSibling ();
		EndWorkoutButton.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// A more automated approach to setting up the Buttons in the grid that parses through the ExerciseDatabase
	/// </summary>
	void SetUpButtonsByExerciseInstance(){
		/// first, wipe everything back to zero
		ClearButtons();

		foreach(var exInstID in ExerciseLogManager.Instance.LatestExerciseLog.ExerciseInstanceIDs){
			ExerciseInstance ei = ExerciseDatabase.Instance.GetInstance (exInstID);
			if(ei == null){
				Debug.LogError ("ExerciseInstance with ID " + exInstID + " is null, skipping this ExerciseButton");
				continue;
			}
			SetUpIndividualExerciseButton (ei);
		}
		// List.Sort on ExerciseButton relies on ExerciseButton's own comparison.
		m_buttons.Sort ();
	}
	
	/// <summary>
	/// Setups an individual ExerciseButton, called on during both the existing path where we have an ExerciseLog waiting
	/// to be used to make the Buttons, and when are are instantiating a new WorkoutBlueprint
	/// </summary>
	/// <param name="exInst_">Exercise Instance</param>
	void SetUpIndividualExerciseButton(ExerciseInstance exInst_){
		ExerciseButton eb = FindButton(exInst_);
		// An existing button is reloaded with false instead of being duplicated.
		if(eb){ /// found it, load it, but it will change text color, don't readd as a blueprint
			eb.Load(exInst_, false);
		}
		else{ /// didn't find it, add it
			ExerciseButton eb2 = (ExerciseButton) Instantiate(ButtonPrefab);
			eb2.transform.SetParent (Grid);
			eb2.transform.localPosition = Vector3.zero;
			eb2.transform.localScale = Vector3.one;
			/// test if it is an extra exercise or a workout exercise
			bool extra = false;
			WorkoutBlueprint wBlue = ExerciseDatabase.Instance.GetWorkout(m_ExerciseLog.MyWorkoutBlueprintID);
			foreach(var wbExID in wBlue.ExerciseIDs ){
				if(wbExID == exInst_.MyBlueprintID){
					// The flag is true when the instance's blueprint is part of the workout plan.
					extra = true;
				}
			}
			eb2.Load(exInst_, extra);
			
			m_buttons.Add (eb2);
		}
	}
	
	/// <summary>
	/// Finds the the ExerciseButton in the list by comparing the Unique ID of an ExerciseInstance
	/// </summary>
	/// <returns>The button.</returns>
	/// <param name="e">ExerciseInstance</param>
	ExerciseButton FindButton(ExerciseInstance e){
		foreach(var v in m_buttons){
			if(v.MyInstance.UniqueID == e.UniqueID){
				return v;
			}
		}
		return null;
	}

	/// <summary>
	/// We want to add an exercise twice through bottom menu, and also through the add exercise button on the workout
	/// </summary>
	public void AddExercise(){
		WorkoutToolbar.Instance.PushExerciseSelector (null);
	}
		
	/// <summary>
	/// Once we're done with this workout, we need to let the user know that if they added additional exercises, those exercises 
	/// can be added to the Workout Blueprint.
	/// </summary>
	public void SaveWorkoutBlueprint(){
		// This compares the number of logged instances with the number of exercises in the plan.
		// More instances means exercises were added during the session.
		if(m_ExerciseLog != null && m_ExerciseLog.ExerciseInstanceIDs.Length > LocalUser.Instance.CurrentWorkout.Exercises.Count){
			WorkoutToolbar.Instance.ShowYesNoDialog("Would you like to save your new Exercises to this Workout Plan?", SaveWorkoutResponse, "Save Workout?");
		}
		else{
			WorkoutToolbar.Instance.ShowMessage("If you add new Exercises to this Exercise Log, you can also add them to this Workout Plan by tapping this button.", "OK", "Save Workut");
		}
	}
	
	/// <summary>
	/// After an ExerciseLog makes a button for an unlogged Exercise Blueprint in the Database, we can 
	/// show an option to save that ExerciseBluprint to the database
	/// </summary>
	/// <param name="exBlueID_">Exercise Blueprint identifier.</param>
	public void SaveSingleExerciseBlueprintToWorkout(string exBlueID_){
		WorkoutBlueprint wBlue = ExerciseDatabase.Instance.GetWorkout(LocalUser.Instance.CurrentExerciseLog.MyWorkoutBlueprintID);
		/// save it as the 0th exercise
		wBlue.Exercises.Clear();
		ExerciseBlueprint newEx = ExerciseDatabase.Instance.GetBlueprint(exBlueID_);
		if(newEx != null){
			wBlue.Exercises.Add(newEx);
			foreach(var v in wBlue.ExerciseIDs){
				ExerciseBlueprint eBlue = ExerciseDatabase.Instance.GetBlueprint(v);
				wBlue.Exercises.Add(eBlue);
			}
			wBlue.SaveAllBlueprintIDs(); /// need to save otherwise it doesn't stay
			InstantiateExeciseLog(); /// need to build the list again
		}
	}
	
	/// <summary>
	/// Response of the Workout Save method
	/// </summary>
	void SaveWorkoutResponse(int val_){
		/// if yes, then take the current ExerciseInstances and make them into ExerciseBlueprints, save into WorkoutBlueprint
		/// this assumes that the new instances will match up with what is in this log
		if(val_ == 2){
			WorkoutBlueprint wBlue = ExerciseDatabase.Instance.GetWorkout(LocalUser.Instance.CurrentExerciseLog.MyWorkoutBlueprintID);
			wBlue.Exercises.Clear();
			foreach(var v in LocalUser.Instance.CurrentExerciseLog.ExerciseInstanceIDs){
				ExerciseInstance exInst = ExerciseDatabase.Instance.GetInstance(v);
				/// find the Blueprints
				string exBlueID = exInst.MyBlueprintID;
				ExerciseBlueprint exBlue = ExerciseDatabase.Instance.GetBlueprint (exInst.MyBlueprintID);
				wBlue.Exercises.Add (exBlue);
			}
			wBlue.SaveAllBlueprintIDs(); /// need to save otherwise it doesn't stay
			InstantiateExeciseLog(); /// need to build the list again
		}
	}

	/// <summary>
	/// This method is simply called when the user completes all the tasks. We're going to let the user know what they did right, most importantly.
	/// </summary>
	public void EndWorkout(){
		if(ExercisesComplete()){
			CompleteWorkout();
		}
		else{
			WorkoutToolbar.Instance.ShowYesNoDialog("Are you ready to end your current workout?", EndResponse, string.Empty);
		}
	}
	
	/// <summary>
	/// Response of the End Workout method
	/// </summary>
	void EndResponse(int val){
		if(val == 2){
			// Delayed so the rows rebuilt as the dialog closed have updated before CompleteWorkout
			// reads whether each is complete.
			Invoke ("CompleteWorkout", .03f);
		}
	}
	
	/// <summary>
	/// This is called from the user knowing they're done or from the EndWorkout method.
	/// </summary>
	public void CompleteWorkout(){
		/// remove existing notifications and send out a notification that it'll be time for the next workout in 72 hours
		BelmelorNative.Instance.LocalNotificationsCancelAll();
		// The reminder is scheduled with 72 as its delay, set after every notification has been
		// cancelled.
		WorkoutToolbar.Instance.SendWorkoutNotification(72, "Workout Time!", "Are you ready to get pumped up?");

		ExerciseLogManager.Instance.LatestExerciseLog.ExerciseLogActive = false;
		/// mark all our exercise instances as dirty so we plan on saving them again if our internet was off
		int totalCaloriesBurned = 0;
		foreach(var exId in ExerciseLogManager.Instance.LatestExerciseLog.ExerciseInstanceIDs){
			ExerciseInstance exInst = ExerciseDatabase.Instance.GetInstance (exId);
			if(exInst != null){
				totalCaloriesBurned += exInst.CaloriesBurned;
				exInst.Dirty = true;
				
				/// if we have a completed exercise, but skipped, don't increment goals
				bool completed = false;
				/// check if it was completed before incrementing goals
				/// need to match completed with instanceID, then isComplete
				foreach(var eb in m_buttons){
					// An instance counts as completed only if it has a completed button in the
					// current grid.
					if(eb.MyInstance.UniqueID == exInst.UniqueID && eb.IsComplete){
						completed = true;
						break;
					}
				}
				if(exInst.Skipped == false && completed == true){ /// not skipped, successfully completed
					ExerciseBlueprint exBlue = ExerciseDatabase.Instance.GetBlueprint(exInst.MyBlueprintID);
					CheckBlueprintForIncrement(exBlue, exInst);
				}
			}
			else{
				Debug.LogError ("ExerciseInstance with ID " + exId + " came back null");
			}
		}
		ExerciseLogManager.Instance.LatestExerciseLog.SavedCaloriesBurned = totalCaloriesBurned;
		ExerciseLogManager.Instance.LatestExerciseLog.Dirty = true;
		// Clearing the log here means a later SaveWorkoutBlueprint finds nothing new to save until
		// the log is rebuilt.
		m_ExerciseLog = null;
		
		/// NO LONGER AUTOMATICALLY SAVING, instead want user to have to hit an option and save an exercise blueprint.
		WorkoutToolbar.Instance.PushDayLogReview();
	}
	
	/// <summary>
	/// Checks the blueprint for increment if the exercise has been completed correctly
	/// </summary>
	void CheckBlueprintForIncrement(ExerciseBlueprint exBlue_, ExerciseInstance exInst_){
		if(exBlue_ == null || exInst_ == null){
			/// one of these is null, will cause null reference exceptions, don't run
			return;
		}
		/// instance goal and blueprint goal mattering if we hit all values to increment
		if(exInst_.IsCardio){
			// For cardio, time and intensity must each reach their goals. Distance is checked only
			// when UseDistance is set.
			if(exInst_.Time < exBlue_.GoalMinutes || exInst_.Intensity < exBlue_.GoalIntensity || 
			   (exInst_.UseDistance && exInst_.Distance < exBlue_.GoalDistance)){
				return; /// don't increment, didn't hit its goals
			}
		}
		else{
			/// check individual reps in instance
			bool repsSatisfied = true;
			for(int i = 0 ; i < exInst_.Reps.Length ; i++){
				// A rep entry that is not a number counts as not reaching the goal.
				int reps;
				if(!int.TryParse(exInst_.Reps[i], out reps) || reps < exBlue_.GoalReps){
					repsSatisfied = false;
					break;
				}
			}
				
			// The weight goal is checked only when UsesBodyWeight is false.
			if(repsSatisfied == false || exInst_.Reps.Length < exBlue_.GoalSets || (!exInst_.UsesBodyWeight && exInst_.Weight < exBlue_.GoalWeight)){
				return; /// don't increment, didn't hit goals
			}
		}
		/// do increment
		if(exBlue_.IncrementType == "Weight"){
			exBlue_.GoalWeight += exBlue_.IncrementAmount;
		}
		else if(exBlue_.IncrementType == "Reps"){
			// The amount is cast to int, so for example 2.7 adds 2 reps.
			exBlue_.GoalReps += (int)exBlue_.IncrementAmount;
		}
		else if(exBlue_.IncrementType == "Sets"){
			exBlue_.GoalSets += (int) exBlue_.IncrementAmount;
		}
		else if(exBlue_.IncrementType == "Time"){
			exBlue_.GoalMinutes += exBlue_.IncrementAmount;
		}
		else if(exBlue_.IncrementType == "Distance"){
			exBlue_.GoalDistance += exBlue_.IncrementAmount;
		}
		else if(exBlue_.IncrementType == "Intensity"){
			exBlue_.GoalIntensity += exBlue_.IncrementAmount;
		}
		exBlue_.Dirty = true;
	}
	
	/// <summary>
	/// Clears the buttons.
	/// </summary>
	public void ClearButtons(){
		foreach(var v in m_buttons){
			Destroy (v.gameObject);
		}
		m_buttons.Clear ();
	}

	//-------------------------------------------
	//ATTEMPTING TO TEST COMPLETION
	//-------------------------------------------
	/// <summary>
	/// <para>
	/// If the current workout is compete, WorkoutCompletePanel will
	/// have the player option to do another workout or finish up. We only want this to show once.
	/// </para>
	/// <para>
	/// Since this is an issue of getting all buttons true, use a coroutine to stagger the check by a frame so
	/// you don't pop the "You completed the WORKOUT EARLY" and "Good job."
	/// </para>
	/// </summary>
	public void CheckAllExercisesComplete(){
		StartCoroutine(WaitOnCheckCompletion());
	}
	
	
	private IEnumerator WaitOnCheckCompletion(){
		yield return null;
		// The check waits one frame so that the button states settle first. An empty grid never
		// counts as complete.
		if(!CompletionShown && m_buttons.Count > 0 && ExercisesComplete()){
			WorkoutCompletePanel.SetActive(true);
			CompletionShown = true;
		}
	}
	
	/// <summary>
	/// Check if exercises are complete.
	/// </summary>
	bool ExercisesComplete(){
		bool complete = true;
		for(int i = 0 ; i < m_buttons.Count ; i++){
			// A skipped exercise stops the session from counting as complete even when its button
			// shows complete.
			if(m_buttons[i].IsComplete == false || m_buttons[i].MyInstance.Skipped == true){
				complete = false;
				break;
			}
		}
		return complete;
	}
}
