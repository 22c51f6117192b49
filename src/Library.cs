/*
 * Stores the user's favorites, hidden foods, device list and key/value settings on one synced
 * object, mirroring favorites, devices and settings into SaveSystem. Readers fall back to the
 * local copy when the synced value is empty. Every setter marks the object Dirty if it is already
 * Registered and registers it otherwise.
 */
using UnityEngine;
using System.Collections.Generic;


public class Library : SaveableSyncObject
{
	public Library()
	{
		PublicRead = false;
		PublicWrite = false;
	}

	public override string ServerClassName { get { return "FitnessLibrary"; } }
	public bool Refreshed { get; set; }

	public string[] Favorites
	{
		get
		{
			// When the synced array is empty the '|'-joined local copy is split instead; an empty
			// local string gives one empty entry, not an empty array.
			string[] favs = (string[])Get( "Favorites", new string[0] );
			if ( favs.Length == 0 )
			{
				favs = SaveSystem.GetString( "FavoritesSave", string.Empty ).Split( '|' );
			}

			return favs;
		}

		set
		{
			string localFavs = string.Empty;
			List<string> favs = new List<string>();
			foreach ( string fav in value )
			{
				// Empty names are dropped: {"a", "", "b"} saves "a|b" locally and ["a","b"] on the
				// object.
				if ( fav != string.Empty )
				{
					favs.Add( fav );
					localFavs += fav + "|";
				}
			}

			localFavs = localFavs.TrimEnd('|');

			SaveSystem.SetString( "FavoritesSave", localFavs );
			Set( "Favorites", favs.ToArray() );

			if ( Registered )
			{
				Dirty = true;
			}
			else
			{
				Register();
			}
		}
	}


	public string HiddenFoods
	{
		get
		{ 
			// ToString turns whatever is stored into a string.
			return Get("HiddenFoods", string.Empty ).ToString();
		}
		set
		{
			Debug.LogError( "Library SET: " + value );
			Set( "HiddenFoods", value );

			if ( Registered )
			{
				Dirty = true;
			}
			else
			{
				Register();
			}
		}
	}

	public void SetKey( string key, string value )
	{
		// Also written locally so GetKey can fall back to it when no pair is stored.
		SaveSystem.SetString( key, value );

		// Each setting is kept as one "key|value" string; e.g. SetKey("goal","5") over
		// ["goal|3","age|30"] gives ["age|30","goal|5"], the replaced pair moving to the end.
		string[] pairs = (string[])Get( "KeyPairs", new string[0] );
		List<string> keyList = new List<string>();
		foreach ( string theKey in pairs )
		{
			if ( theKey.StartsWith( key + "|" ) )
			{
				continue;
			}

			keyList.Add( theKey );
		}

		keyList.Add( key + "|" + value );

		Set( "KeyPairs", keyList.ToArray() );

		if ( Registered )
		{
			Dirty = true;
		}
		else
		{
			Register();
		}
	}

	public string[] AllDeviceIDsAndModels
	{
		get
		{
			string[] favs = (string[])Get( "AllDeviceIDsAndModels", new string[0] );
			if ( favs.Length == 0 )
			{
				// Same scheme as Favorites but joined with '+'.
				favs = SaveSystem.GetString( "AllDeviceIDsAndModels", string.Empty ).Split( '+' );
			}
			
			return favs;
		}
		
		set
		{
			string localIDs = string.Empty;
			List<string> ids = new List<string>();
			foreach ( string id in value )
			{
				if ( id != string.Empty )
				{
					ids.Add( id );
					localIDs += id + "+";
				}
			}
			
			localIDs = localIDs.TrimEnd('+');
			
			SaveSystem.SetString( "AllDeviceIDsAndModels", localIDs );
			Set( "AllDeviceIDsAndModels", ids.ToArray() );
			
			if ( Registered )
			{
				Dirty = true;
			}
			else
			{
				Register();
			}
		}
	}

	public string GetKey( string key )
	{
		string[] pairs = (string[])Get( "KeyPairs", new string[0] );
		foreach ( string pair in pairs )
		{
			if ( pair.StartsWith( key + "|" ) )
			{
				string[] parts = pair.Split( '|' );
				// A value holding '|' splits into more than two parts and reads as empty; e.g.
				// "note|a|b" returns "".
				if ( parts.Length == 2 )
				{
					return parts[1];
				}
				return string.Empty;
			}
		}

		// With no stored pair, falls back to the local copy, or empty if that is absent.
		return SaveSystem.GetString( key, string.Empty );
	}

	public int GetKeyAsInt( string key, int backup )
	{
		string k = GetKey( key );
		if ( k == string.Empty )
		{
			return backup;
		}

		// int.Parse throws on text that is not a whole number; only an empty value returns the
		// backup.
		return int.Parse( k );
	}

	public float GetKeyAsFloat( string key, float backup )
	{
		string k = GetKey( key );
		if ( k == string.Empty )
		{
			return backup;
		}
		
		// Likewise, float.Parse throws on non-numeric text.
		return float.Parse( k );
	}
	
}
