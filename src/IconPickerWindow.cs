using UnityEngine;

/// <summary>
/// Grid of library icons to pick from. A cell's tap (SetSprite) or a new picture (PicTaken) is
/// handed to ImagePickedCallback and the window closes.
/// </summary>
public class IconPickerWindow : UIState
{
	public delegate void ImagePickedFunction(Sprite image);

	public IconPickerButton ButtonPrefab;
	public RectTransform Grid;

	public ImagePickedFunction ImagePickedCallback
	{
		get;
		set;
	}

	void Start()
	{
		foreach (Sprite icon in IconManager.Instance.Icons)
		{
			// The fallback icon is not offered.
			if (icon == IconManager.Instance.DefaultSprite)
			{
				continue;
			}
			IconPickerButton button = Instantiate(ButtonPrefab);
			button.transform.SetParent(Grid);
			button.transform.localScale = Vector3.one;
			button.SetImage(icon);
		}
	}

	/// <summary>
	/// Pops before invoking the callback, as Popup does.
	/// </summary>
	public void SetSprite(Sprite sprite)
	{
		PopFromStack();

		if (ImagePickedCallback != null)
		{
			ImagePickedCallback(sprite);
		}
	}

	/// <summary>
	/// The picture becomes a sprite named so that no library icon matches it, so callers treat it
	/// as the food's own image.
	/// </summary>
	public void PicTaken(Texture2D result)
	{
		Sprite sprite = Sprite.Create(result, new Rect(0, 0, result.width, result.height), new Vector2(0.5f, 0.5f));
		sprite.name = "TakenPicture";
		SetSprite(sprite);
	}
}
