/*
 * Holds one linked app as a synced object: icon, title, store links and flags marking it a diet or
 * workout app, each read and written by key through Get with a default and Set.
 */
using UnityEngine;

public class AppLink : SyncObject
{
	public AppLink()
	{
		// Each line reads a property through Get and writes the result back through Set, so these
		// keys are set on the object from construction.
		Icon = Icon;
		Title = Title;
		IosLink = IosLink;
		AndroidLink = AndroidLink;
		AmazonLink = AmazonLink;
		DietApp = DietApp;
		WorkoutApp = WorkoutApp;
	}

	public CloudFileReference Icon
	{
		get{ return (CloudFileReference)Get( "Icon", new CloudFileReference() ); }
		set{ Set( "Icon", value ); }
	}
	
	public string ID
	{
		get{ return (string)Get( "ID", string.Empty ); }
		set{ Set( "ID", value ); }
	}

	public string Title
	{
		get{ return (string)Get( "Title", string.Empty ); }
		set{ Set( "Title", value ); }
	}

	public string IosLink
	{
		get { return (string)Get( "IosLink", string.Empty ); }
		set { Set( "IosLink", value ); }
	}

	public string AndroidLink
	{
		get { return (string)Get( "AndroidLink", string.Empty ); }
		set { Set( "AndroidLink", value ); }
	}

	public string AmazonLink
	{
		get { return (string)Get( "AmazonLink", string.Empty ); }
		set { Set( "AmazonLink", value ); }
	}

	public bool DietApp
	{
		// Defaults to true, so a link with no stored flag counts as a diet app.
		get { return (bool)Get( "DietApp", true ); }
		set { Set( "DietApp", value ); }
	}

	public bool WorkoutApp
	{
		get { return (bool)Get( "WorkoutApp", false ); }
		set { Set( "WorkoutApp", value ); }
	}

	public string Link
	{
		// Always the Android link, whatever the platform.
		get { return AndroidLink; }
	}

}
