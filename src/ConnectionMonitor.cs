/*
 * Tracks whether the game server is reachable by fetching one fixed Parse object in a coroutine
 * started by CheckStatus. The result lands in a static flag read through IsOnline, whose setter
 * raises OnStatusChanged only when the value changes. ConnectTime holds the fetch duration on
 * success and a fixed value on timeout or fault.
 */
using UnityEngine;
using System.Collections;
using System;
using Parse;

public class ConnectionMonitor : MonoBehaviour
{
	/// <summary>
	/// The sender is the new online value boxed as a bool.
	/// </summary>
	public static event EventHandler OnStatusChanged;

	public bool CheckingStatus { get; private set; }
	public float ConnectTime { get; private set; }

	private static bool m_online = false;

	public static bool IsOnline 
	{
		get
		{
			// When the device reports no network, this returns offline whatever the last check
			// found.
			if ( Application.internetReachability == NetworkReachability.NotReachable )
			{
				return false;
			}

			return m_online;
		}

		private set
		{
			if ( value != m_online && OnStatusChanged != null )
			{
				OnStatusChanged( value, EventArgs.Empty );
			}

			m_online = value;
		}
	}

	public void CheckStatus()
	{
		StartCoroutine( DoCheckStatus() );
	}
	
	IEnumerator DoCheckStatus()
	{
		CheckingStatus = true;
		bool wasOnline = m_online;
		// Cleared during the check so IsOnline reads false while it runs.
		m_online = false;
		ConnectTime = 0.0f;

		
		if ( Application.internetReachability ==  NetworkReachability.NotReachable )
		{
			Debug.LogError( "ConnectionMonitor: Internet is unreachable" );
			// Restoring the previous value before using the setter makes it compare against the
			// state before the check, so the event fires only on a real change.
			m_online = wasOnline;
			IsOnline = false;
			CheckingStatus = false;
			yield break;
		}

		DateTime start = DateTime.Now;

		Parse.ParseObject testObject = Parse.ParseObject.CreateWithoutData( "DatabaseCheck", "a37l0jBnYK" );
		var task = testObject.FetchAsync();

		while ( !task.IsCompleted )
		{
			// Gives up after 10 seconds and reports offline.
			if ( (DateTime.Now.Subtract(start)).TotalSeconds > 10 )
			{
				Debug.LogError( "Connection Monitor took too long!!" );
				m_online = wasOnline;
				IsOnline = false;
				CheckingStatus = false;
				ConnectTime = 50f;
				yield break;
			}

			yield return null;
		}

		if ( task.IsFaulted )
		{
			// An invalid session token logs the user out and reboots the UI a frame later, then
			// still falls through to report offline.
			if ( task.Exception.Flatten().InnerExceptions[0] as Parse.ParseException != null )
			{
				Parse.ParseException e = task.Exception.Flatten().InnerExceptions[0] as Parse.ParseException;
				if ( e.Code == Parse.ParseException.ErrorCode.InvalidSessionToken )
				{
					FitnessUser.Instance.SimpleLogout();
					yield return null;
					UIManager.Reboot();
				}
			}

			Debug.LogError( "FAULT ERROR: " + task.Exception.Flatten().InnerExceptions[0].Message );
			m_online = wasOnline;
			IsOnline = false;
			CheckingStatus = false;
			ConnectTime = 10f;
			yield break;
		}

		var diff = (DateTime.Now - start);
		m_online = wasOnline;
		IsOnline = true;
		ConnectTime = (float)diff.TotalSeconds;

		bool forceOffline = false;
		// A ForceOffline flag in the Parse config turns a successful check into offline; without
		// the flag the check counts as online.
		if ( !Parse.ParseConfig.CurrentConfig.TryGetValue( "ForceOffline", out forceOffline ) )
		{
			forceOffline = false;
		}
		if ( forceOffline )
		{
			IsOnline = false;
		}

		CheckingStatus = false;
	}
}
