/*
 * A synced record of one search term, with public read and write turned off.
 */
using UnityEngine;

public class FailedSearch : SyncObject 
{
	public FailedSearch()
	{
		PublicRead = false;
		PublicWrite = false;
	}
	public string Term
	{
		get{ return (string)Get( "Term", string.Empty ); }
		set{ Set( "Term", value ); }
	}
}
