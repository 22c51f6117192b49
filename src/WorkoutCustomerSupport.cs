using UnityEngine;

//This class is the Controller for the "CustomerSupportMenu" gameObject.
public class WorkoutCustomerSupport : UIState {
	/// <summary>
	/// The RectTransform for the menu that tells what our app is about.
	/// </summary>
	public RectTransform WorkoutDescription;
	
	/// <summary>
	/// This will activate our Workout Description menu.
	/// </summary>
	public void TappedLearnWorkouts(){
		WorkoutDescription.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// Tapped the visit website.
	/// </summary>
	public void TappedVisitWebsite(){
		string recipientSite = string.Empty;
		// A help site set in the remote config takes precedence. The built-in address is used only
		// when that key is missing.
		if( !Parse.ParseConfig.CurrentConfig.TryGetValue<string> ("WorkoutHelpSite", out recipientSite ) ){
			recipientSite = "https://helpdesk.example";
		}
		Application.OpenURL (recipientSite);
	}
	
	/// <summary>
	/// Opens a support e-mail holding the app, user and device details, and the debug log for debug users.
	/// </summary>
	public void TappedEmailCustomerSupport(){
		// When the device is offline nothing happens and no message is shown.
		if(ConnectionMonitor.IsOnline){
			/// in case they also want to be sent over the internal logs, not just a link
			string specialClientMessage = UIManager.AppID + " " + UIManager.Version + "    Support ID: " + FitnessUser.Instance.ServerID + "    Device: " + SystemInfo.deviceModel + "   " + SystemInfo.operatingSystem + "<br><br>";
			/// take normal message and add a special message with the log
			if(FitnessUser.Instance.Get<bool>("DebugUser", false)){
				specialClientMessage += "------------------ PLEASE SEND THE MESSGAE BELOW ----------<br><br>";
				specialClientMessage += FitnessUser.Instance.DebugLog;
			}
			
			string subject = UIManager.AppID + " Support Request";
			// The VIP tag is put in front of the subject, where it shows in the support inbox.
			if(LocalUser.Instance.HasVIP){
				subject = "[VIP] " + subject;
			}
			
			BelmelorNative.Instance.MailSend("support@helpdesk.example", subject, specialClientMessage, true); /// true for isHTMLMessage
		}
	}
	
	/// <summary>
	/// This method is called when the Back button on this menu gets pressed.
	/// </summary>
	public void TappedBack(){
		if(WorkoutDescription.gameObject.activeInHierarchy){
			WorkoutDescription.gameObject.SetActive (false);
			/// need to reset the options on the menu as well
			for(int i = 0 ; i < WorkoutDescription.childCount ; i++){
				GameObject child = WorkoutDescription.GetChild (i).gameObject;
				if(i == 0){
					child.SetActive (true);
				}
				else{
					child.SetActive (false);
				}
			}
		}
		else{
			/// Send the user to the Index through IndexToolbar.
			WorkoutToolbar.Instance.PushMainMenu();
		}
	}

	/// <summary>
	/// Calls on WorkoutToolbar to create the tutorial
	/// </summary>
	public void TappedTutorial(){
		IntroTutorial it = WorkoutToolbar.Instance.PushIntroTutorial ();
		// This sorting order draws the tutorial canvas above the other canvases.
		it.GetComponent<Canvas> ().sortingOrder = 1100;
	}
}
