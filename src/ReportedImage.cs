using UnityEngine;

/// <summary>
/// A user's report of a wrong food image: the image, the food it belongs to and the user's reason,
/// with no public read or write.
/// </summary>
public class ReportedImage : SyncObject
{
	public ReportedImage()
	{
		PublicRead = false;
		PublicWrite = false;
	}

	public string ExtraNote
	{
		get { return (string)Get( "ExtraNote", string.Empty ); }
		set { Set( "ExtraNote", value ); }
	}

	public CloudFileReference Image
	{
		get { return (CloudFileReference)Get( "Image", new CloudFileReference() ); }
		set { Set( "Image", value ); }
	}

	public string UserNote
	{
		get { return (string)Get( "UserNote", string.Empty ); }
		set { Set( "UserNote", value ); }
	}
}
