using UnityEngine;

/// <summary>
/// Hides this object on screens wider than MaximumRatio, with aspect as width divided by height.
/// </summary>
public class ResolutionRemover : MonoBehaviour
{
	public float MaximumRatio;

	// Use this for initialization
	void Awake ()
	{

		// Did we go too far aspect-wise?

		if(Camera.main.aspect > MaximumRatio)
		{
			// Turn this off.

			gameObject.SetActive(false);
		}
	}
}
