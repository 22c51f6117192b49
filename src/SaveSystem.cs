using UnityEngine;
using System.Collections.Generic;

public class PersistentObject : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		DontDestroyOnLoad(gameObject);
	}

}

/// <summary>
/// Utility class for saving and restoring data.
/// </summary>
public class SaveSystem
{
	/// <summary>
	/// This is used to track any keys that have been updated this session.
	/// </summary>
	static List<string> s_updatedKeys = new List<string>();

	/// <summary>
	/// Just a tracker
	/// </summary>
	static bool s_isInitialized = false;

	/// <summary>
	/// Initializes this <see cref="SaveSystem"/> instance empty, as well as all of the data necessary the system.
	/// </summary>
	public static void Init()
	{
		s_updatedKeys.Clear();
	}

	/// <summary>
	/// Retrieve a specific saved value. If none exists, then the defaultValue supplied is returned instead.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="defaultValue"></param>
	public static int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int newValue)
	{
		PlayerPrefs.SetInt(key, newValue);
	}

	/// <summary>
	/// Retrieve a specific saved value. If none exists, then the defaultValue supplied is returned instead.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="defaultValue"></param>
	public static bool GetBool(string key, bool defaultValue)
	{
		// Any stored value above zero reads true.
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) > 0;
	}

	public static void SetBool(string key, bool newValue)
	{
		PlayerPrefs.SetInt(key, newValue ? 1 : 0);

	}

	/// <summary>
	/// Retrieve a specific saved value. If none exists, then the defaultValue supplied is returned instead.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="defaultValue"></param>
	public static float GetFloat(string key, float defaultValue)
	{
		return PlayerPrefs.GetFloat(key, defaultValue);
	}

	/// <summary>
	/// Changes the stored display value for this key. This can be the same as the actual stored value. If no value can be found for the key, then the value will be created.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="newValue"></param>
	public static void SetFloat(string key, float newValue)
	{
		//Set the stored value to the new value
		PlayerPrefs.SetFloat(key, newValue);
	}

	/// <summary>
	/// Get an arbitrary string. 
	/// </summary>
	/// <param name="key"></param>
	/// <param name="defaultValue"></param>
	public static string GetString(string key, string defaultValue = "")
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	/// <summary>
	/// Set an arbitrary string 
	/// </summary>
	/// <param name="key"></param>
	/// <param name="newValue"></param>
	public static void SetString(string key, string newValue)
	{
		//Set the stored value to the new value
		PlayerPrefs.SetString(key, newValue);
	}

	/// <summary>
	/// Missing or unparsable text falls back to the default's binary value, so defaultValue is
	/// returned unchanged.
	/// </summary>
	public static System.DateTime GetDate(string key, System.DateTime defaultValue)
	{
		string dateString = GetString(key, defaultValue.ToBinary().ToString());
		long dateStamp = 0;
		if (!System.Int64.TryParse(dateString, out dateStamp))
		{
			dateStamp = defaultValue.ToBinary();
		}

		return System.DateTime.FromBinary(dateStamp);
	}

	/// <summary>
	/// ToBinary keeps the DateTime kind, so local times come back as local.
	/// </summary>
	public static void SetDate(string key, System.DateTime date)
	{
		SetString(key, date.ToBinary().ToString());
	}

	public static bool KeyExists(string key)
	{
		return PlayerPrefs.HasKey(key);
	}
}
