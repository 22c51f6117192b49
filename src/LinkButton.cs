using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grid button advertising another of our apps. Setting Link shows its icon and title; a tap opens
/// its store page for this platform.
/// </summary>
public class LinkButton : MonoBehaviour
{
	public Image IconImage;
	public Text TitleText;

	AppLink m_link;

	/// <summary>
	/// Callers set this only once the icon file is ready; a failed download leaves the icon as is.
	/// </summary>
	public AppLink Link
	{
		get { return m_link; }
		set
		{
			m_link = value;
			TitleText.text = m_link.Title;
			Texture2D icon = m_link.Icon.AsTexture;
			if (icon != null)
			{
				IconImage.sprite = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(0.5f, 0.5f));
			}
		}
	}

	/// <summary>
	/// iOS and Mac open the App Store link; Android opens the Amazon link on Amazon builds and the
	/// Google Play link otherwise, as IAPProduct chooses store IDs. Other platforms use Link.Link.
	/// </summary>
	public void Tapped()
	{
		string url = m_link.Link;
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.OSXPlayer:
				url = m_link.IosLink;
				break;
			case RuntimePlatform.Android:
				if (BelmelorStoreManager.Instance.AmazonBuild)
				{
					url = m_link.AmazonLink;
				}
				break;
		}
		Application.OpenURL(url);
	}
}
