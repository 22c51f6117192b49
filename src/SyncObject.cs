using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Key-value data object synced with the Parse server. Defaults: public read, no public write,
/// friend share, no owner link.
/// </summary>
[System.Serializable]
public class SyncObject
{
	protected Dictionary<string, object> m_syncData = new Dictionary<string, object>();
	private bool temp = false;
	string m_serverID = string.Empty;

	public SyncObject()
	{
		PublicRead = true;
		PublicWrite = false;
		FriendShare = true;
		LinkOwner = false;
	}

	public bool PublicRead { get; set; }
	public bool PublicWrite { get; set; }
	public bool LinkOwner { get; set; }
	public bool FriendShare { get; set; }

	public static T Create<T>() where T : SyncObject, new()
	{
		return Create<T>(string.Empty);
	}
	/// <summary>
	/// The id is stored as given. An empty id means the object has no server id yet.
	/// </summary>
	public static T Create<T>(string id) where T : SyncObject, new()
	{
		T obj = new T();
		obj.ServerID = id;
		return obj;
	}

	public virtual void Register()
	{
		Register(null);
	}

	/// <summary>
	/// Register this SyncObject with the server. This method will basically request an ID for this object which will come from the Server manager.
	/// Also takes a callback for network success
	/// </summary>
	/// <param name="cb"></param>
	public virtual void Register(Server.NetworkCallback cb)
	{
		// Skipped while registered or already syncing, so duplicate register requests are not
		// sent.
		if (!Registered && !Syncing)
		{
			Syncing = true;
			Server.Instance.RegisterObject(this, cb);
		}
	}

	/// <summary>
	/// Requests fresh data from the server. Also takes a callback made after the request it complete.
	/// </summary>
	/// <param name="callback"></param>
	public virtual void RefreshDataFromServer(Server.NetworkCallback callback)
	{
		if (Registered)
		{
			Server.Instance.RefreshFromServer(this, callback);
		}
		else
		{
			Register(callback);
		}
	}

	/// <summary>
	/// Called when registration is complete, or when an attempt has been made and it has failed. Server responds based on the failed argument.
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="failed"></param>
	public virtual void NotifyRegistrationComplete(SyncObject obj, bool failed)
	{
		Dirty = false;
		Syncing = false;
		// Registered is set only when the attempt succeeded. Dirty and Syncing are cleared either
		// way.
		Registered = !failed;
	}

	/// <summary>
	/// Sets a variable of this object. This method will then mark the object dirty and flag it for the server to send updates.
	/// </summary>
	/// <param name="variable"></param>
	/// <param name="value"></param>
	public virtual void Set(string variable, object value)
	{
		// "username" is never stored through Set.
		if (variable == "username")
		{ 
			return;
		}

		if (m_syncData.ContainsKey (variable))
		{
			// Enums are stored as their names, and Get parses them back using the default's type.
			if (value is Enum)
			{
				m_syncData[variable] = value.ToString ();
			}
			else
			{
				m_syncData[variable] = value;
			}
		}
		else
		{
			if (value is Enum)
			{
				m_syncData.Add (variable, value.ToString ());
			}
			else
			{
				m_syncData.Add (variable, value);
			}
		}
	}

	public virtual void Delete()
	{
		// An unregistered object has nothing to delete on the server.
		if (ServerID == string.Empty)
		{
			return;
		}

		Server.Instance.DeleteObject(this);
	}

	/// <summary>
	/// Gets an object variable, a default value will be set if this object does not have that variable.
	/// </summary>
	/// <param name="variable"></param>
	/// <returns></returns>
	public object Get(string variable)
	{
		return Get(variable, null);
	}

	public T Get<T>(string variable)
	{
		try
		{
			return (T)Get(variable, default(T));
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
			// Calls Get again, which returns the default when the stored value is null. In that
			// case GetType on it throws.
			Debug.LogError("Expecting type " + typeof(T) + " instead value was " + Get(variable, default(T)).GetType());
			return default(T);
		}
	}

	public object Get(string variable, object defaultValue)
	{
		if (m_syncData == null)
		{
			return defaultValue;
		}

		if (variable == null)
		{
			return defaultValue;
		}

		// Reading a missing key stores the default under that key, so later reads and SyncData
		// include it.
		if (!m_syncData.ContainsKey (variable))
		{
			m_syncData.Add(variable, defaultValue);
		}

		if (m_syncData[variable] == null)
		{
			return defaultValue;
		}

		if (defaultValue is Enum)
		{
			try
			{
				object actualValue = Enum.Parse(defaultValue.GetType(), m_syncData[variable].ToString());
				return actualValue;
			}
			catch (Exception e)
			{
				Debug.LogError("Failed trying to parse " + m_syncData[variable].ToString() + " from type " + defaultValue.GetType());
				Debug.LogError(e.ToString());
				return defaultValue;
			}
		}
		else if (m_syncData[variable] is object[])
		{
			object[] list = m_syncData[variable] as object[];
			List<string> stringList = new List<string>();
			foreach (object s in list)
			{
				if (s != null)
				{
					stringList.Add(s.ToString());
				}
				else
				{
					Debug.LogError("String in array was null key was '" + variable + "'");
				}
			}
			m_syncData[variable] = stringList.ToArray();
		}
		else if (defaultValue is float)
		{
			// An empty string reads as 0. Other non-numeric text makes float.Parse throw.
			if (m_syncData[variable].ToString() == string.Empty)
			{
				return 0f;
			}
			return float.Parse (m_syncData[variable].ToString());

		}

		return m_syncData[variable];
	}

	/// <summary>
	/// Returns true when this object has been registered with the server
	/// </summary>
	[System.ComponentModel.DefaultValue(false)]
	public bool Registered
	{
		get
		{
			return temp;
		}
		set
		{
			temp = value;
		}
	}

	/// <summary>
	/// True when this object has data that needs to be sent to the server.
	/// </summary>
	public virtual bool Dirty
	{
		get; set;
	}

	public bool FastSync { get; set; }

	/// <summary>
	/// True when this object is currently communicating with a server.
	/// </summary>
	public bool Syncing { get; set; }

	public virtual void SyncComplete(bool error)
	{
	}

	/// <summary>
	/// The unique string id for this object. This id is assigned either by the Server when the object is registered or by the local server when this object is created.
	/// </summary>
	public string ServerID
	{
		get
		{
			return m_serverID;
		}
		// The null check is overwritten by the assignment after it, so null can still be stored.
		set
		{
			if (m_serverID == null)
			{
				m_serverID = string.Empty;
			}
			m_serverID = value;
		}
	}

	public virtual Parse.ParseACL CreateACL()
	{
		 // The current Parse user owns the ACL. Only the public read and write flags are copied.
		 var ACL = new Parse.ParseACL(Parse.ParseUser.CurrentUser)
		{
			PublicReadAccess = this.PublicRead,
			PublicWriteAccess = this.PublicWrite
		};
		return ACL;
	}

	/// <summary>
	/// The exact string name of the class on the server. By default this is just the name of this class. WARNING: This must match up with the server version of the class.
	/// </summary>
	public virtual string ServerClassName
	{
		get
		{
			// Uses the full type name, including any namespace.
			return this.GetType().ToString();
		}
	}

	public Dictionary<string, object> SyncData
	{
		get
		{
			return m_syncData;
		}
	}

	public DateTime CreatedAt { get; set; }
	public DateTime UpdatedAt { get; set; }
}
