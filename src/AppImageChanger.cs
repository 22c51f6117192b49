/*
 * Swaps the attached Image's sprite for the one matching UIManager.AppID.
 */
using UnityEngine;

public class AppImageChanger : MonoBehaviour
{
	public Sprite KetoImage;
	public Sprite PaleoImage;
	public Sprite MacrosImage;

	public Sprite AppImage
	{
		get
		{
			switch( UIManager.AppID )
			{
			case "Keto":
				return KetoImage;

			case "Paleo":
				return PaleoImage;

			case "Macros":
				return MacrosImage;
			}

			// Any other ID returns null, which leaves the Image showing its own sprite.
			return null;
		}
	}

	void Start()
	{
		UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image>();
		if ( image )
		{
			image.overrideSprite = AppImage;
		}
	}
}
