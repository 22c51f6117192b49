/*
 * Handles one button of an icon picker, passing its sprite, or a new camera or gallery photo, up
 * to the nearest IconPickerWindow parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconPickerButton : MonoBehaviour
{
	public Image IconUI;

	public void SetImage(Sprite img)
	{
		IconUI.sprite = img;
	}

	public void Tapped()
	{
		IconPickerWindow picker = GetComponentInParent<IconPickerWindow>();
		// Nothing happens if there is no IconPickerWindow among the parents.
		if(picker)
		{
			picker.SetSprite(IconUI.sprite);
		}
	}

	public void TakePicture()
	{
		Popup pop = Toolbar.Instance.ShowMessage("What would you like to do?","OK", string.Empty);
		pop.Title = "New Icon";
		pop.Setup("Cancel","Existing Picture", "Take Picture",PictureResults);
	}

	/// <summary>
	/// Choices are numbered in the order given to Setup: 1 Cancel, 2 gallery, 3 camera.
	/// </summary>
	void PictureResults(int val)
	{
		if(val == 1)
		{
			return;
		}
		
		if(val == 3)
		{
			BelmelorNative.Instance.ImagePickerOpenCamera(IconPicked);
		}
		else if(val == 2)
		{
			BelmelorNative.Instance.ImagePickerOpenGallery(IconPicked);
		}
	}

	void IconPicked(Texture2D result)
	{
		// A null texture is ignored.
		if(result != null)
		{
			
			IconPickerWindow picker = GetComponentInParent<IconPickerWindow>();
			if(picker)
			{
				picker.PicTaken(result);
			}
		}
	}
}
