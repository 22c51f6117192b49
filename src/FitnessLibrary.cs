/*
 * Manages the user's Library record. It loads it from disk at start, and from the server under
 * "FitnessLibrary" once the account is verified, either at once or when FitnessUser raises
 * OnAccountVerified. If the server has none, a new Library is added, and each added object becomes
 * the static Instance.
 */
using UnityEngine;

[RequireComponent( typeof( FitnessUser ) )]
public class FitnessLibrary : SaveableManager<Library>
{
	public new static Library Instance { get; set; }

	void Start()
	{
		if ( FitnessUser.Instance.Verified )
		{
			Refresh();
		}

		FitnessUser.Instance.OnAccountVerified += FitnessUser_Instance_OnAccountVerified;
		LoadAllFromDisk();
	}

	void FitnessUser_Instance_OnAccountVerified(object sender, System.EventArgs e)
	{
		Refresh();
	}

	public void Refresh()
	{
		if ( !FitnessUser.Instance.Verified )
		{
			// While the account is unverified, Refresh schedules itself again after 0.1 seconds.
			Invoke( "Refresh", 0.1f );
		}
		LoadAllFromServer(false,"FitnessLibrary");
	}

	protected override void NoServerResultsFound ()
	{
		base.NoServerResultsFound ();
		// With no record on the server a fresh one is created, so Instance gets set even on a
		// first run.
		AddObject( new Library() );
	}

	public override void AddObject(Library newObj)
	{
		base.AddObject (newObj);
		
		// The most recently added object replaces Instance.
		Instance = newObj;
		// Refreshed copies Registered as it stands when the object is added.
		newObj.Refreshed = newObj.Registered;
	}
}
