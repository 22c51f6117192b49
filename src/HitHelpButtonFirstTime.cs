/*
 * The first time it starts under a given PlayerPrefs key, it simulates a click on the attached
 * Button and then stores that key; later starts deactivate the object when DisableIfSeen is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HitHelpButtonFirstTime : MonoBehaviour {
	public bool DisableIfSeen;
	public string UniqueID = string.Empty;

	// Use this for initialization
	void Start () {
		if (PlayerPrefs.HasKey(UniqueID) == false) {
			Button b = GetComponent<Button>();
			if (b) {
				b.OnPointerClick(new PointerEventData(EventSystem.current));
			} else {
				Debug.LogError("HitHelpButtonFirstTime must be used with a button!", gameObject);
			}
			// The key is stored even when no Button was found.
			PlayerPrefs.SetInt( UniqueID, 1 );
		} else if (DisableIfSeen) {
			gameObject.SetActive(false);
		}
	}
}
