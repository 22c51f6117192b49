/*
 * A synced record pairing an image with a display name and email, with public read and write
 * turned off.
 */
using UnityEngine;

public class FairUseImage : SyncObject
{
	public FairUseImage()
	{
		PublicRead = false;
		PublicWrite = false;
	}
	public string DisplayName
	{
		get { return (string)Get( "DisplayName", string.Empty ); }
		set { Set( "DisplayName", value ); }
	}

	public string Email
	{
		get { return (string)Get( "Email", string.Empty ); }
		set { Set( "Email", value ); }
	}

	public CloudFileReference Image
	{
		get { return (CloudFileReference)Get( "Image", new CloudFileReference() ); }
		set { Set( "Image", value ); }
	}
}
