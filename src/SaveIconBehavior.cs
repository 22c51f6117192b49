/*
 * Spins the attached Image in 45-degree steps every tenth of a second while it is enabled.
 * ActivateRotation shows it and restarts the spin; EndRotation hides it, ending the loop at its
 * next check.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SaveIconBehavior : MonoBehaviour
{
	#region Variables
	private Image IconImage;
	#endregion

	#region Built-In Functions
	void Start()
	{
		IconImage = GetComponent<Image>();
	}
	#endregion

	#region Icon Functions
	IEnumerator RotateObject()
	{
		yield return new WaitForSeconds(.1f);

		while(IconImage.enabled)
		{
			transform.Rotate(new Vector3(0, 0, -45));
			yield return new WaitForSeconds(.1f);
		}
	}
	#endregion

	#region Public Functions
	public void ActivateRotation()
	{
		IconImage.enabled = true;
		StopAllCoroutines();
		StartCoroutine("RotateObject");
	}

	public void EndRotation()
	{
		IconImage.enabled = false;
	}
	#endregion
}
