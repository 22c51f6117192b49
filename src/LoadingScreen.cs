/*
 * Copies the manager's current LoadingMessage into DisplayText when enabled and on any frame where
 * it differs, and keeps the previous text while the message is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : UILoadingScreen {

	public Text DisplayText;

	void OnEnable() {
		if (Manager != null && Manager.CurrentState.LoadingMessage != string.Empty) {
			DisplayText.text = Manager.CurrentState.LoadingMessage;
		}
	}

	void Update() {
		if (Manager != null && Manager.CurrentState.LoadingMessage != string.Empty && DisplayText.text != Manager.CurrentState.LoadingMessage) {
			DisplayText.text = Manager.CurrentState.LoadingMessage;
		}
	}
}
