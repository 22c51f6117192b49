using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Maps icon names to sprites. The library icons come from Resources/Icons ("default" is the
/// fallback icon); downloaded food icons are added under their ID. Names are not case sensitive.
/// </summary>
public class IconManager : MonoBehaviour
{
	public static IconManager Instance
	{
		get; private set;
	}

	public Sprite DefaultSprite
	{
		get; private set;
	}

	/// <summary>
	/// The library icons, as offered by the icon picker.
	/// </summary>
	public Sprite[] Icons
	{
		get; private set;
	}

	Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();

	void Awake()
	{
		Instance = this;

		Icons = Resources.LoadAll<Sprite>("Icons");
		foreach (Sprite icon in Icons)
		{
			m_sprites[icon.name.ToLower()] = icon;
		}

		Sprite defaultSprite;
		m_sprites.TryGetValue("default", out defaultSprite);
		DefaultSprite = defaultSprite;
	}

	public bool GetSpriteByName(string name, out Sprite sprite)
	{
		return m_sprites.TryGetValue(name.ToLower(), out sprite);
	}

	/// <summary>
	/// Registers the file's image under id, downloading it first when only the server has it. A
	/// file with no image (empty, or a failed download) registers nothing.
	/// </summary>
	public void LoadSprite(string id, CloudFileReference file)
	{
		if (file.Status == CloudFileReference.FileStatus.ServerOnly && !string.IsNullOrEmpty(file.URL))
		{
			file.OnFileReady += (object sender, System.EventArgs e) =>
			{
				AddSprite(id, file);
			};
			file.Request();
		}
		else if (file.Status != CloudFileReference.FileStatus.Transfering)
		{
			// While a transfer is under way nothing is added; the request that started it finishes it.
			AddSprite(id, file);
		}
	}

	void AddSprite(string id, CloudFileReference file)
	{
		Texture2D texture = file.AsTexture;
		if (texture == null)
		{
			byte[] bytes = file.Bytes;
			if (bytes.Length == 0)
			{
				return;
			}
			texture = new Texture2D(2, 2);
			if (!texture.LoadImage(bytes))
			{
				return;
			}
		}

		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		sprite.name = id;
		m_sprites[id.ToLower()] = sprite;
	}
}
