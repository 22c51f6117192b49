using UnityEngine;

/// <summary>
/// A user's suggestion of a food icon to add, with no public read or write.
/// </summary>
public class Suggestion : SyncObject
{
	public Suggestion()
	{
		PublicRead = false;
		PublicWrite = false;
	}

	public CloudObjectReference Owner
	{
		get { return (CloudObjectReference)Get( "Owner", new CloudObjectReference() ); }
		set { Set( "Owner", value ); }
	}

	public string IconSuggestion
	{
		get { return (string)Get( "IconSuggestion", string.Empty ); }
		set { Set( "IconSuggestion", value ); }
	}
}
