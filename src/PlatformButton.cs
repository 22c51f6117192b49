/*
 * Keeps the object active only when AndroidActive is set, or when running in the editor with
 * EditorActive set; otherwise Start deactivates it.
 */
using UnityEngine;

public class PlatformButton : MonoBehaviour {

	public bool TVActive;
	public bool iPhoneActive;
	public bool AndroidActive;
	public bool WebActive;
	public bool EditorActive;
	public bool AmazonActive;

	// Use this for initialization
	void Start () {
		this.gameObject.SetActive( (AndroidActive) || (Application.isEditor && EditorActive) );
	}
}
