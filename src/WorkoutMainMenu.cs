using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Parse;

public class WorkoutMainMenu : UIState {
	public RectTransform ParentGrid;
	public RectTransform AppLinkText;
	public LinkButton LinkButtonPrefab;
	public Text VersionText;

	public RectTransform SwitchAppsButton;
	
	/// <summary>
	/// Holds so many Link Buttons that display all the App Links we have available for this Index
	/// </summary>
	List<LinkButton> m_buttons = new List<LinkButton>();
	
	// Use this for initialization
	void Start () {
		if(ConnectionMonitor.IsOnline){
			// The app list is static, so it is queried only while empty. Later visits build
			// buttons from the cache.
			if(s_apps.Count == 0){
				RefreshDatabase();
			}
			else{
				RefreshApps ();
			}
		}
		else{
			AppLinkText.gameObject.SetActive (false);
		}
		VersionText.text = UIManager.Version;
		
		CheckForAppSwitch ();
	}
	
	/// <summary>
	/// if we are in an Index for a given app, we want to see the option to switch back to the "original app" that initialized phones
	/// </summary>
	void CheckForAppSwitch(){
		// This is the only app ID for which the switch button is hidden.
		if(UIManager.AppID == "Workout"){ /// available in both Indexes currently
			SwitchAppsButton.gameObject.SetActive (false);
		}
		else{
			SwitchAppsButton.GetComponentInChildren<Text>().text = "Back to Stupid Simple " + Application.productName ;
		}
	}
	
	/// <summary>
	/// Refreshes the local cache of app links we could show to the user with links. Since this is a static database that shouldn't be updated often,
	/// so long as it returns any values it is the only reason why we'd query it again.
	/// </summary>
	void RefreshDatabase(){
		// The query excludes this app's own link.
		QueryPair qp = new QueryPair ("ID", UIManager.AppID, QueryPair.QueryType.NotEqual);
		Server.Instance.FindObjectByField ("AppLink", qp, this.QueryComplete);
	}
		
	/// <summary>
	/// Callback for when a Query finishes on locating other AppLinks that we might have
	/// </summary>
	/// <param name="results">The Results List</param>
	void QueryComplete(List<string> results){
		foreach(string s in results){
			AppLink al = new AppLink ();
			al.ServerID = s;
			al.Register (LinkLoaded); /// not really a register call, this is just the load process (bad name but it works)
		}
	}
	
	/// <summary>
	/// After we load an individual AppLink, get the sprite content and only then add that to the list to display this app's information to the user.
	/// </summary>
	/// <param name="obj">Object</param>
	/// <param name="failed">If set to <c>true</c> failed.</param>
	void LinkLoaded(SyncObject obj, bool failed){
		if(failed){ return; }
		
		AppLink link = obj as AppLink;
		// A link is cached only after its icon file is ready, so a link whose icon never loads is
		// never shown.
		link.Icon.OnFileReady += (object a, System.EventArgs b) => {
			s_apps.Add(link); /// Since this has to be done per obj, the given variable will be set at the time of call
			RefreshApps();
		};
		link.Icon.Request ();
	}
	
	/// <summary>
	/// Loop over whatever AppLinks we have, and if they don't yet have the buttons, by HasLinkButton,
	/// create new buttons to be added to the list.
	/// </summary>
	void RefreshApps(){
		foreach(var v in s_apps){
			// Buttons are matched by link ID, so running this refresh again does not add
			// duplicates.
			if(!HasLinkButton (v.ID) )
			{
				LinkButton lb = (LinkButton) Instantiate(LinkButtonPrefab);
				lb.transform.SetParent (ParentGrid);
				lb.transform.localScale = Vector3.one;
				lb.transform.localPosition = Vector3.zero;
				lb.Link = v;
				m_buttons.Add (lb);
			}
		}
	}
	
	/// <summary>
	/// If the previously addded list of m_apps has this AppLink id_, don't add the link over and over. Return true, and don't add this to
	/// the list of m_apps to show on this screen.
	/// </summary>
	/// <param name="id">Identifier.</param>
	bool HasLinkButton(string id){
		foreach(var v in m_buttons){
			if(v.Link.ID == id){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Send the user to the settings screen
	/// </summary>
	public void TappedSettings(){
		WorkoutToolbar.Instance.PushSettings ();
	}
	
	/// <summary>
	/// Asks the user whether all of their exercise logs should be deleted.
	/// </summary>
	public void TappedDeleteAllLogs(){
		string title = "Delete all Exercise Logs?";
		string message = "Once deleted, these exercise records cannot be recovered. (This will not affect your Workouts)";
		WorkoutToolbar.Instance.ShowYesNoDialog(message, ActivateLogDeletion, title);
	}
	
	/// <summary>
	/// Callback for the deleting all logs of this user.
	/// </summary>
	/// <param name="response_">Response value.</param>
	void ActivateLogDeletion(int response_){
		/// delete all exerciseInstances and all Exercise Logs
		if(response_ == 2){
			/// get list of all ExerciseLogs in database
			List<ExerciseLog> list = ExerciseLogManager.Instance.GetAllExerciseLogsByDate();
			/// freeze the application
			this.IsLoading = true;
			this.LoadingMessage = "Deleting all exercise logs, please wait...";
			/// parse through list
			for(int i = list.Count - 1 ; i >= 0 ; i--){
				/// first, get the log's instance IDs, find those, and call on Database to delete this object
				foreach(var instanceID in list[i].ExerciseInstanceIDs){
					ExerciseDatabase.Instance.DeleteObject(instanceID);
				}
				/// second, delete this exercise log
				ExerciseLogManager.Instance.DeleteObject(list[i]);
			}
			/// Special functions after aggregate deletion
			/// ensure all locally stored background info is also deleted
			ExerciseLogManager.Instance.DeleteAllExerciseLogsLocally();
			ExerciseDatabase.Instance.DeleteAllExerciseInstancesLocally();
			
			/// unfreeze the application
			this.IsLoading = false;
		}
	}
	
	/// <summary>
	/// Presently removed from use after the creation of the "real" LocalUser vs. FitnessUsers as LocalUser should hold the workout and daylogs now
	/// </summary>
	public void TappedDeleteAllWorkoutsAndBlueprints(){
		string title = "Delete all Workouts?";
		string message = "Once deleted, these Workouts cannot be recovered. (This will not affect your Exercise Logs)";
		WorkoutToolbar.Instance.ShowYesNoDialog(message, ActivateWorkoutDeletion, title);
	}
	
	/// <summary>
	/// Callback for the deleting all workouts of this user.
	/// </summary>
	/// <param name="response_">Response value.</param>
	void ActivateWorkoutDeletion(int response_){
		/// delete all Workouts and their Exercise Blueprints
		if(response_ == 2){
			/// freeze the application
			this.IsLoading = true;
			this.LoadingMessage = "Deleting all workouts, please wait...";
			/// create separate list of IDs to delete on different iteration
			List<string> deleteList = new List<string>();
			/// collect all the IDs
			foreach(WorkoutBlueprint wb in ExerciseDatabase.Instance.Workouts){
				deleteList.Add (wb.UniqueID);
			}
			/// delete the IDs, also taking the ExerciseBlueprints with 
			for(int i = 0 ; i < deleteList.Count ; i++){
				string s = deleteList[i];
				if(!string.IsNullOrEmpty(s)){
					// GetWorkout is used without a null check. Blueprints are deleted before the
					// workout that lists them.
					ExerciseDatabase.Instance.GetWorkout(s).DeleteAllExerciseBlueprintsInWorkout();
					ExerciseDatabase.Instance.DeleteWorkout(s);
				}
			}
			ExerciseDatabase.Instance.DeleteAllWorkoutsLocally();
			ExerciseDatabase.Instance.DeleteAllExerciseBlueprintsLocally();
			/// unfreeze the application
			this.IsLoading = false;
		}
	}
	
	/// <summary>
	/// This called whenever we want to enter Customer Support menu screen for information about whatever we need to get done.
	/// </summary>
	public void TappedCustomerSupport(){
		WorkoutToolbar.Instance.PushCustomerSupport();
	}
	
	public void ChangeScenes(){
		// Loads the scene at build index 1.
		SceneManager.LoadScene(1);
	}


	#region UIState
	/// <summary>
	/// This gets called when the UIEditor is relegated to the top of the UI Stack. 
	/// </summary>
	protected override void OnSupression ()
	{
		base.OnSupression ();
	}
	
	/// <summary>
	/// This gets called when there is someone telling it to come out of supression.
	/// </summary>
	protected override void OnUnsupressed ()
	{
		base.OnUnsupressed();
	}
	#endregion

	/// <summary>
	/// The AppLinks loaded so far, kept across visits of this menu.
	/// </summary>
	static List<AppLink> s_apps = new List<AppLink>();
}
