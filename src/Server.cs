/*
 * Keeps app-side SyncObject instances in step with Parse backend objects, in both directions. Two
 * maps hold the shared state: m_syncList pairs each registered SyncObject with its ParseObject,
 * and m_cachedObjects holds ParseObjects by server ID, refilled by every query and fetch.
 * Registration either creates a new server object and uploads to it, or fetches an existing one
 * and merges it into the app. After that, Update polls the registered objects each frame and
 * starts an upload for any that are dirty and not already syncing. Queries, deletes and cloud
 * calls run as coroutines that poll their Parse task each frame and report through callbacks.
 */
using Parse;
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Server : MonoBehaviour {
    /// <summary>
    /// Receives the SyncObject concerned and a failure flag; bulk deletes and cloud function calls
    /// pass null for the object.
    /// </summary>
    public delegate void NetworkCallback(SyncObject obj, bool failed);

    public delegate void NetworkOperationResult(bool success);

    /// <summary>
    /// Gets server IDs rather than objects; each matching ParseObject is put in m_cachedObjects
    /// before the callback runs, so GetCachedServerObject can resolve every ID in the list.
    /// </summary>
    public delegate void QueryCompleteCallback(List<string> serverIDs);

    /// <summary>
    /// Assigned in Awake; ConvertIDToObject reads it, so it needs a Server in the scene that has
    /// already awoken.
    /// </summary>
    public static Server Instance { get; set; }

    public const string OwnedByKey = "OwnedBy";

    /// <summary>
    /// Keyed by the SyncObject itself; only objects in here are scanned by Update for dirty
    /// changes, and every save reuses the same ParseObject.
    /// </summary>
    Dictionary<SyncObject, ParseObject> m_syncList = new Dictionary<SyncObject, ParseObject>();
    /// <summary>
    /// Latest known ParseObject per server ID; each successful query, fetch or save overwrites the
    /// entry, so it holds whatever the newest result was.
    /// </summary>
    Dictionary<string, ParseObject> m_cachedObjects = new Dictionary<string, ParseObject>();

    /// <summary>
    /// Scratch list reused by Update, so that dirty objects are gathered before any upload
    /// coroutine is started.
    /// </summary>
    List<SyncObject> m_dirtyObjects = new List<SyncObject>();

    void Awake() {
        Instance = this;
    }

    // Use this for initialization
    void Start() {
        // Starts a fetch of the remote config; the task is not awaited here.
        ParseConfig.GetAsync();
    }

    /// <summary>
    /// Falls back to an empty ParseObject carrying only the ID, with no fetched data, when the ID
    /// is not cached.
    /// </summary>
    public static ParseObject ConvertIDToObject(string id) {
        if(Instance.m_cachedObjects.ContainsKey(id)) {
            return Instance.m_cachedObjects[id];
        } else {
            return ParseObject.CreateWithoutData<ParseObject>(id);
        }
    }

    void OnApplicationPause(bool paused) {
        if(!paused) {
            // Fetches the config again each time the app resumes from pause.
            ParseConfig.GetAsync();
        }
    }

    /// <summary>
    /// Returns null on a miss, unlike ConvertIDToObject, which builds an empty object instead.
    /// </summary>
    public ParseObject GetCachedServerObject(string id) {
        if(m_cachedObjects.ContainsKey(id)) {
            return m_cachedObjects[id];
        }
        return null;
    }

    /// <summary>
    /// Null is ignored; an existing entry for the same ObjectId is replaced. The object must
    /// already carry an ObjectId, since the dictionary throws on a null key.
    /// </summary>
    public void AddCachedServerObject(ParseObject obj) {
        if(obj != null) {
            if(m_cachedObjects.ContainsKey(obj.ObjectId)) {
                m_cachedObjects[obj.ObjectId] = obj;
            } else {
                m_cachedObjects.Add(obj.ObjectId, obj);
            }
        }
    }

    public void ClearCache() {
        m_cachedObjects.Clear();
    }


    public void ClearCacheForObject(string id) {
        if(m_cachedObjects.ContainsKey(id)) {
            m_cachedObjects.Remove(id);
        }
    }

    /// <summary>
    /// Builds a single equality condition; all three overloads end in DoFindObjectByField.
    /// </summary>
    public void FindObjectByField(string objectClass, string field, object matchingValue, QueryCompleteCallback callback) {
        QueryPair query = new QueryPair(field, matchingValue, QueryPair.QueryType.Equals);
        StartCoroutine(DoFindObjectByField(objectClass, new QueryPair[] { query }, callback));
    }

    public void FindObjectByField(string objectClass, QueryPair query, QueryCompleteCallback callback) {
        StartCoroutine(DoFindObjectByField(objectClass, new QueryPair[] { query }, callback));
    }

    public void FindObjectByField(string objectClass, QueryPair[] queries, QueryCompleteCallback callback) {
        StartCoroutine(DoFindObjectByField(objectClass, queries, callback));
    }

    public void FindClassByOwner(string objectClass, QueryCompleteCallback callback) {
        FindObjectByField(objectClass, "Owner", ParseUser.CurrentUser, callback);
    }

    /// <summary>
    /// The two conditions are combined: owned by the current user, and updated at or after the
    /// given time. The Owner pair uses QueryPair's two-argument constructor.
    /// </summary>
    public void FindClassByOwner(string objectClass, QueryCompleteCallback callback, DateTime updatedAfter) {
        QueryPair[] queries = new QueryPair[2];
        queries[0] = new QueryPair("Owner", ParseUser.CurrentUser);
        queries[1] = new QueryPair("updatedAt", updatedAfter, QueryPair.QueryType.GreaterOrEqual);
        FindObjectByField(objectClass, queries, callback);
    }

    public void FindAllPublicObjects(string objectClass, QueryCompleteCallback callback) {
        // DateTime.MinValue as the lower bound lets every object of the class match, up to the
        // 1000-result limit.
        FindAllPublicObjects(objectClass, callback, DateTime.MinValue);
    }

    public void FindAllPublicObjects(string objectClass, QueryCompleteCallback callback, DateTime updatedAfter) {
        StartCoroutine(DoFindPublicObjects(objectClass, callback, updatedAfter));
    }

    /// <summary>
    /// Unlike DoFindObjectByField, this does not wait for reachability and sets no sort order.
    /// </summary>
    IEnumerator DoFindPublicObjects(string objectClass, QueryCompleteCallback callback, DateTime updatedAfter) {
        List<string> results = new List<string>();
        ParseQuery<ParseObject> query = ParseObject.GetQuery(objectClass).Limit(1000).WhereGreaterThanOrEqualTo("updatedAt", updatedAfter);
        var task = query.FindAsync();
        // Polls the task once per frame until it finishes.
        while(!task.IsCompleted) {
            yield return null;
        }
        // On failure the callback still gets the empty list, so a failed query looks the same to
        // the caller as one with no matches.
        if(task.IsFaulted) {
            System.AggregateException error = task.Exception.Flatten();
            UnityEngine.Debug.LogError(objectClass + " query failed with error " + error.InnerExceptions[0].Message);
            if(callback != null) {
                callback(results);
            }
            yield break;
        }
        foreach(var o in task.Result) {
            results.Add(o.ObjectId);
            if(m_cachedObjects.ContainsKey(o.ObjectId)) {
                m_cachedObjects[o.ObjectId] = o;
            } else {
                m_cachedObjects.Add(o.ObjectId, o);
            }
        }
        if(callback != null) {
            callback(results);
        }
    }

	/// <summary>
	/// Turns each pair into a where clause. The Parse Where calls return a new query that must be
	/// kept, hence the ref parameter. If a value resolves to null for any comparison other than
	/// NotEqual, the method logs and returns: earlier pairs stay applied, later ones are dropped,
	/// and the caller still runs the query.
	/// </summary>
	private void ApplyQueryPairs(QueryPair[] queries, ref ParseQuery<ParseObject> query)
	{
		foreach(QueryPair pair in queries) {
			object o = pair.Value;
			// SyncObject values are swapped for their ParseObject, looking first in the cache by
			// ServerID and then in m_syncList.
			if(o is SyncObject) {
				SyncObject sync = pair.Value as SyncObject;
				if(sync.ServerID == String.Empty) {
					Debug.LogError("ERROR: Trying to find a query on a new SyncObject. It's not going to work.");
				}
				if(m_cachedObjects.ContainsKey(sync.ServerID)) {
					o = m_cachedObjects[sync.ServerID];
				} else if(m_syncList.ContainsKey(sync)) {
					o = m_syncList[sync];
				} else {
					// When neither map knows the object, o stays the SyncObject itself and is
					// passed on to the where clause.
					Debug.LogError("Unable to convert SyncObject of type " + sync.ServerClassName + " to it's network version.");
				}
			}
			// NotEqual is the only comparison that accepts a null value.
			if(o == null && pair.EvalType != QueryPair.QueryType.NotEqual) {
				Debug.LogError(pair.Field + " query doesn't have a corresponding ParseObject.");
				return;
			}
			switch(pair.EvalType) {
			case QueryPair.QueryType.Equals:
				query = query.WhereEqualTo(pair.Field, o);
				break;
			case QueryPair.QueryType.NotEqual:
				query = query.WhereNotEqualTo(pair.Field, o);
				break;
			case QueryPair.QueryType.Greater:
				query = query.WhereGreaterThan(pair.Field, o);
				break;
			case QueryPair.QueryType.GreaterOrEqual:
				query = query.WhereGreaterThanOrEqualTo(pair.Field, o);
				break;
			case QueryPair.QueryType.Less:
				query = query.WhereLessThan(pair.Field, o);
				break;
			case QueryPair.QueryType.LessOrEqual:
				query = query.WhereLessThanOrEqualTo(pair.Field, o);
				break;
			case QueryPair.QueryType.Contains:
				// The test is made on the original value, but for a string that is the same object
				// as o.
				if(pair.Value is string) {
					query = query.WhereContains(pair.Field, (string)o);
				} else {
					Debug.LogError("SERVER: Unable to run 'Contains' query on non-string values!");
				}
				break;
			}
		}
	}

	/// <summary>
	/// Waits with no timeout while the device reports no connection. Results come newest first by
	/// createdAt, capped at 1000.
	/// </summary>
	IEnumerator DoFindObjectByField(string objectClass, QueryPair[] queries, QueryCompleteCallback callback) {
		while(Application.internetReachability == NetworkReachability.NotReachable) {
			yield return null;
		}
		ParseQuery<ParseObject> query = ParseObject.GetQuery(objectClass);

		// Conditions are applied first; the limit and sort are added afterwards.
		ApplyQueryPairs(queries, ref query);
		query = query.Limit(1000);
		query = query.OrderByDescending("createdAt");
		var task = query.FindAsync();

		while(!task.IsCompleted) {
			yield return null;
		}
		List<string> results = new List<string>();
		// A cancelled or faulted query gives the callback an empty list.
		if(task.IsCanceled || task.IsFaulted) {
			System.AggregateException error = task.Exception.Flatten();
			Debug.LogError(objectClass + " query failed with error " + error.InnerExceptions[0].Message);
			if(callback != null) {
				callback(results);
			}
			yield break;
		}
		foreach(var o in task.Result) {
			results.Add(o.ObjectId);
			if(m_cachedObjects.ContainsKey(o.ObjectId)) {
				m_cachedObjects[o.ObjectId] = o;
			} else {
				m_cachedObjects.Add(o.ObjectId, o);
			}
		}
		if(callback != null) {
			callback(results);
		}
	}

	/// <summary>
	/// Deletes every object the query finds, up to 1000, in one batch. The callback gets a null
	/// object and the failure flag.
	/// </summary>
	public void DeleteObjectsInQuery(string objectClass, QueryPair[] queries, NetworkCallback callback) {
		StartCoroutine(DoDeleteObjectsInQuery(objectClass, queries, callback));
	}

	IEnumerator DoDeleteObjectsInQuery(string objectClass, QueryPair[] queries, NetworkCallback callback) {
		while(Application.internetReachability == NetworkReachability.NotReachable) {
			yield return null;
		}
		ParseQuery<ParseObject> query = ParseObject.GetQuery(objectClass);
		ApplyQueryPairs(queries, ref query);
		query = query.Limit(1000);
		var task = query.FindAsync();
		// Both log lines here use the error level for plain progress messages.
		Debug.LogError("Running Query");
		while(!task.IsCompleted) {
			yield return null;
		}
		if(task.IsCanceled || task.IsFaulted) {
			System.AggregateException error = task.Exception.Flatten();
			Debug.LogError(objectClass + " query failed with error " + error.InnerExceptions[0].Message);
			if(callback != null) {
				callback(null, true);
			}
			yield break;
		}
		// The whole result list is deleted in a single request.
		var deleteTask = ParseObject.DeleteAllAsync(task.Result);
		while(!deleteTask.IsCompleted) {
			yield return null;
		}
		if(deleteTask.IsCanceled || deleteTask.IsFaulted) {
			System.AggregateException error = deleteTask.Exception.Flatten();
			Debug.LogError(objectClass + " delete failed with error " + error.InnerExceptions[0].Message);
			if(callback != null) {
				callback(null, true);
			}
			yield break;
		}
		Debug.LogError("Deletion complete");
		if(callback != null) {
			callback(null, false);
		}
	}

	/// <summary>
	/// maxDistance is taken as miles. At most resultsLimit IDs come back.
	/// </summary>
	public void RunLocationQuery(string objectType, string fieldName, CloudGeoPoint inProximityTo, double maxDistance, QueryPair[] restrictions, int resultsLimit, QueryCompleteCallback callback) {
		StartCoroutine(DoRunLocationQuery(objectType, fieldName, inProximityTo, maxDistance, restrictions, resultsLimit, callback));
	}

	IEnumerator DoRunLocationQuery(string objectType, string fieldName, CloudGeoPoint proxmity, double maxDistance, QueryPair[] restrictions, int resultsLimit, QueryCompleteCallback callback) {
		List<string> results = new List<string>();

		ParseQuery<ParseObject> query = ParseObject.GetQuery(objectType).WhereWithinDistance(fieldName, proxmity.ToParse(), ParseGeoDistance.FromMiles(maxDistance));
		query = query.Limit(resultsLimit);
		ApplyQueryPairs(restrictions, ref query);
		var task = query.FindAsync();
		while(!task.IsCompleted) {
			yield return null;
		}
		// On failure this callback receives null, not an empty list as the other queries give, so
		// callers must handle null.
		if(task.IsCanceled || task.IsFaulted) {
			if(callback != null) {
				callback(null);
			}
			yield break;
		}
		foreach(var o in task.Result) {
			results.Add(o.ObjectId);
			if(m_cachedObjects.ContainsKey(o.ObjectId)) {
				m_cachedObjects[o.ObjectId] = o;
			} else {
				m_cachedObjects.Add(o.ObjectId, o);
			}
		}
		if(callback != null) {
			callback(results);
		}
	}

	/// <summary>
	/// Calls a cloud function with one argument under "obj". Its result is discarded, and only the
	/// success flag reaches the callback.
	/// </summary>
	public void RunCustomFunction(string function, object requestObject, NetworkCallback cb) {
		StartCoroutine(DoRunCustomFunction(function, requestObject, cb));
	}

	IEnumerator DoRunCustomFunction(string function, object requestObject, NetworkCallback cb) {
		object parseObj = requestObject;
		if(requestObject is SyncObject) {
			SyncObject appObj = requestObject as SyncObject;
			// The lookup checks m_syncList first and then the cache, the reverse of the order in
			// ApplyQueryPairs.
			if(m_syncList.ContainsKey(appObj)) {
				parseObj = m_syncList[appObj];
			} else if(m_cachedObjects.ContainsKey(appObj.ServerID)) {
				parseObj = m_cachedObjects[appObj.ServerID];
			} else {
				Debug.LogWarning(function + " is being called with a null requestObject!");
			}
		} else if(requestObject is CloudGeoPoint) {
			var pair = requestObject as CloudGeoPoint;
			// Cloud functions get a ParseGeoPoint in place of the app's geo point type.
			parseObj = new ParseGeoPoint(pair.Latitude, pair.Longitude);
		}
		Dictionary<string, object> req = new Dictionary<string, object>();
		// A resolved ParseObject is sent as its ObjectId string; anything else, including an
		// unresolved SyncObject, is sent as it is.
		if(parseObj is ParseObject) {
			req.Add("obj", (parseObj as ParseObject).ObjectId);
		} else {
			req.Add("obj", parseObj);
		}
		var task = ParseCloud.CallFunctionAsync<IEnumerable>(function, req);
		while(!task.IsCompleted) {
			yield return null;
		}
		// Fires only when the task is faulted; a cancelled task is reported as success here.
		if(cb != null) {
			if(task.IsFaulted) {
				cb(null, true);
			} else {
				cb(null, false);
			}
		}
	}

	public void RunCustomQuery(string functionName, object requestObject, QueryCompleteCallback cb) {
		// The overload of DoRunCustomFunction is picked by the callback's delegate type, so this
		// goes to the QueryCompleteCallback version.
		StartCoroutine(DoRunCustomFunction(functionName, requestObject, cb));
	}

	/// <summary>
	/// Sends different arguments from the other overload: "object" with the ServerID, or "latitude"
	/// and "longitude". Any other request object sends an empty dictionary.
	/// </summary>
	IEnumerator DoRunCustomFunction(string functionName, object requestObject, QueryCompleteCallback callback) {
		object parseObj = requestObject;
		Dictionary<string, object> req = new Dictionary<string, object>();

		if(requestObject is SyncObject) {
			SyncObject appObj = requestObject as SyncObject;
			if(m_syncList.ContainsKey(appObj)) {
				parseObj = m_syncList[appObj];
			} else if(m_cachedObjects.ContainsKey(appObj.ServerID)) {
				parseObj = m_cachedObjects[appObj.ServerID];
			} else {
				Debug.LogWarning(functionName + " is being called with a null requestObject!");
			}
			req.Add("object", appObj.ServerID);
		} else if(requestObject is CloudGeoPoint) {
			var pair = requestObject as CloudGeoPoint;
			parseObj = new ParseGeoPoint(pair.Latitude, pair.Longitude);
			req.Add("latitude", pair.Latitude);
			req.Add("longitude", pair.Longitude);
		}
		
		// Code to actually run the query
		var task = ParseCloud.CallFunctionAsync<IEnumerable>(functionName, req);
		Debug.LogError("Calling function " + functionName);
		while(!task.IsCompleted) {
			yield return null;
		}
		List<string> results = new List<string>();
		// An invalid session token in any inner error logs the current user out. Failure then
		// gives the callback an empty list.
		if(task.IsFaulted || task.IsCanceled) {
			foreach(Exception inner in task.Exception.InnerExceptions) {
				if((inner as ParseException).Code == ParseException.ErrorCode.InvalidSessionToken) {
					ParseUser.LogOutAsync();
				}
				Debug.LogError((inner as ParseException).Code + " running custom function " + functionName);
			}
			if(callback != null) {
				callback(results);
			}
			yield break;
		}
		// Each element of the function's result is cast to ParseObject, so the cloud function must
		// return objects.
		foreach(ParseObject o in task.Result) {
			results.Add(o.ObjectId);
			if(m_cachedObjects.ContainsKey(o.ObjectId)) {
				m_cachedObjects[o.ObjectId] = o;
			} else {
				m_cachedObjects.Add(o.ObjectId, o);
			}
		}
		if(callback != null) {
			callback(results);
		}
	}

	public void RefreshFromServer(SyncObject appObject, NetworkCallback cb) {
		Debug.LogError("refresh");
		StartCoroutine(DoRefreshFromServer(appObject, cb));
	}

	/// <summary>
	/// The server delete is started but not awaited. Local mappings are cleared and the app object
	/// is reset to unregistered at once. If neither map knows the object, nothing changes.
	/// </summary>
	public void DeleteObject(SyncObject appObject) {
		Debug.LogError("Deleting " + appObject.ServerID);
		ParseObject pObj = null;
		if(m_syncList.ContainsKey(appObject)) {
			pObj = m_syncList[appObject];
		} else if(m_cachedObjects.ContainsKey(appObject.ServerID)) {
			pObj = m_cachedObjects[appObject.ServerID];
		} else {
			return;
		}
		if(pObj != null) {
			pObj.DeleteAsync();
		}
		m_syncList.Remove(appObject);
		m_cachedObjects.Remove(appObject.ServerID);
		appObject.ServerID = String.Empty;
		appObject.Registered = false;
		appObject.Dirty = false;
	}

	public void DeleteObject(SyncObject appObject, NetworkOperationResult callback) {
		StartCoroutine(DoDeleteObject(appObject, callback));
	}

	/// <summary>
	/// The awaited variant of DeleteObject. Local state is cleared only after the server confirms
	/// the delete. A missing object or a failed delete reports false.
	/// </summary>
	IEnumerator DoDeleteObject(SyncObject appObject, NetworkOperationResult callback) {
		ParseObject obj = null;
		if(m_syncList.ContainsKey(appObject)) {
			obj = m_syncList[appObject];
		} else if(m_cachedObjects.ContainsKey(appObject.ServerID)) {
			obj = m_cachedObjects[appObject.ServerID];
		}
		if(obj == null) {
			if(callback != null) {
				callback(false);
			}
			yield break;
		}
		var task = obj.DeleteAsync();
		while(!task.IsCompleted) {
			yield return null;
		}
		if(task.IsFaulted) {
			Debug.LogError("Network error deleting object");
			if(callback != null) {
				callback(false);
			}
			yield break;
		}
		m_syncList.Remove(appObject);
		m_cachedObjects.Remove(appObject.ServerID);
		appObject.ServerID = String.Empty;
		appObject.Registered = false;
		appObject.Dirty = false;

		if(callback != null) {
			callback(true);
		}
	}

	/// <summary>
	/// The loop runs at most once: when offline it clears Syncing and ends without calling cb.
	/// Otherwise the server object is found in the cache, then in m_syncList, or else built from
	/// the class name and ID.
	/// </summary>
	IEnumerator DoRefreshFromServer(SyncObject appObject, NetworkCallback cb) {
		while(Application.internetReachability == NetworkReachability.NotReachable) {
			appObject.Syncing = false;
			yield break;
		}

		appObject.Syncing = true;
		ParseObject pObj = null;
		if(m_cachedObjects.ContainsKey(appObject.ServerID)) {
			pObj = m_cachedObjects[appObject.ServerID];
		} else if(m_syncList.ContainsKey(appObject)) {
			pObj = m_syncList[appObject];
		}
		if(pObj == null) {
			pObj = ParseObject.CreateWithoutData(appObject.ServerClassName, appObject.ServerID);
		}
		// Fetches the latest server state before copying it into the app.
		var task = pObj.FetchAsync();
		while(!task.IsCompleted) {
			yield return null;
		}
		if(task.IsFaulted || task.IsCanceled) {
			System.AggregateException error = task.Exception.Flatten();
			Debug.LogError(appObject.ServerClassName + " Syncing to server failed on ID '" + pObj.ObjectId + "' " + error.InnerExceptions[0].Message);
			appObject.Syncing = false;
			if(cb != null) {
				cb(appObject, true);
			}
			yield break;
		}
		// Waits for the merge, so Syncing is cleared only after all fields are copied.
		yield return StartCoroutine(SyncFromServerToApp(appObject, pObj, cb));
		appObject.Syncing = false;
	}

	/// <summary>
	/// Merges an already fetched server object without fetching again.
	/// </summary>
	public void MergeData(SyncObject appObject, ParseObject serverObject, NetworkCallback cb) {
		StartCoroutine(SyncFromServerToApp(appObject, serverObject, cb));
	}

	/// <summary>
	/// Overwrites app fields with server values even when the app object is dirty; the dirty case
	/// is only logged. Files become CloudFileReference objects holding the URL, or null when there
	/// is none. Geo points are converted, and other values are copied after numeric and list
	/// conversion.
	/// </summary>
	IEnumerator SyncFromServerToApp(SyncObject appObject, ParseObject serverObject, NetworkCallback cb) {
		if(appObject.Dirty) {
			Debug.LogError(appObject.ServerClassName + " object has dirty data and will be stomped on.");
		}
		appObject.Syncing = true;
		while(Application.internetReachability == NetworkReachability.NotReachable) {
			yield return null;
		}
		List<string> keys = new List<string>();
		keys.AddRange(serverObject.Keys);
		foreach(string key in keys) {
			object sKey = serverObject[key];
			if(sKey is ParseFile) {
				ParseFile file = sKey as ParseFile;
				CloudFileReference fileRef = null;
				if(file.Url != null) {
					fileRef = new CloudFileReference(file.Url.AbsoluteUri);
				}
				appObject.Set(key, fileRef);
			} else if(sKey is ParseObject) {
				var obj = sKey as ParseObject;
				// Nested objects are cached only when their data was fetched along with the
				// parent.
				if(obj.IsDataAvailable) {
					if(m_cachedObjects.ContainsKey(obj.ObjectId)) {
						m_cachedObjects[obj.ObjectId] = obj;
					} else {
						m_cachedObjects.Add(obj.ObjectId, obj);
					}
				}
				// A CloudObjectReference already in the field is updated in place with the new ID
				// and object.
				CloudObjectReference objectRef = appObject.Get(key) as CloudObjectReference;
				if(objectRef == null) {
					objectRef = new CloudObjectReference(obj.ObjectId, obj);
				} else {
					objectRef.ServerID = obj.ObjectId;
					objectRef.ServerObject = obj;
				}
				if(objectRef.AppObject != null) {
					objectRef.AppObject.Register();
				}
			} else if(sKey is ParseGeoPoint) {
				appObject.Set(key, CloudGeoPoint.FromParseGeoPoint((ParseGeoPoint)sKey));

			} else {
				// A long is narrowed to int when the app has no value for the key or holds an int:
				// a server value 42L over a stored int 7 gives int 42. If the app holds a long,
				// the value stays a long. Every double becomes a float.
				if(sKey is long) {
					if(!appObject.SyncData.ContainsKey(key) || appObject.SyncData[key] is int)
						sKey = Convert.ToInt32(sKey);
				} else if(sKey is double) {
					sKey = Convert.ToSingle(sKey);
				}
				if(sKey is List<object>) {
					sKey = (sKey as List<object>).ToArray();		/// Making Lists as arrays for Server compatibility
				}
				appObject.Set(key, sKey);
			}
		}
		// Timestamps are copied only when the server object has them.
		if(serverObject.CreatedAt.HasValue) {
			appObject.CreatedAt = serverObject.CreatedAt.Value;
		}
		if(serverObject.UpdatedAt.HasValue) {
			appObject.UpdatedAt = serverObject.UpdatedAt.Value;
		}
		appObject.Syncing = false;
		appObject.SyncComplete(true);
		// The false here is the failure flag, as the upload path passes its save fault in the same
		// position.
		appObject.NotifyRegistrationComplete(appObject, false);
		if(cb != null) {
			cb(appObject, false);
		}
	}

	/// <summary>
	/// Copies every SyncData key onto the server object, then saves it. A nested reference with no
	/// server object and no ID first gets an empty server object of its class, which is saved and
	/// its app object marked dirty, so that Update uploads that object's own data later. A
	/// reference that has an ID is resolved from the cache, then m_syncList, then a server lookup.
	/// </summary>
	IEnumerator SyncFromAppToServer(SyncObject appObject, ParseObject serverObject, NetworkCallback cb) {
		appObject.Syncing = true;
		while(Application.internetReachability == NetworkReachability.NotReachable) {
			yield return null;
		}
		List<string> keys = new List<string>();
		keys.AddRange(appObject.SyncData.Keys);
		foreach(string key in keys) {
			object val = appObject.SyncData[key];
			if(val is CloudObjectReference) {
				CloudObjectReference objRef = val as CloudObjectReference;
				if(objRef.AppObject != null) {
					if(objRef.ServerObject == null && string.IsNullOrEmpty(objRef.ServerID)) {
						var newObj = new ParseObject(objRef.AppObject.ServerClassName);
						var newObjTask = newObj.SaveAsync();
						while(!newObjTask.IsCompleted) {
							yield return null;
						}
						Debug.Log("SERVER: Created " + objRef.AppObject.ServerClassName + " object with ID " + newObj.ObjectId);
						objRef.ServerObject = newObj;
						objRef.AppObject.ServerID = newObj.ObjectId;
						objRef.AppObject.Dirty = true;
					} else if(objRef.ServerObject == null && objRef.ServerID != String.Empty) {
						if(m_cachedObjects.ContainsKey(objRef.ServerID)) {
							objRef.ServerObject = m_cachedObjects[objRef.ServerID];

						} else if(m_syncList.ContainsKey(objRef.AppObject)) {
							objRef.ServerObject = m_syncList[objRef.AppObject];
						} else {
							var task = ParseObject.GetQuery(objRef.AppObject.ServerClassName).GetAsync(objRef.AppObject.ServerID);
							while(!task.IsCompleted) {
								yield return null;
							}
							if(!task.IsFaulted && !task.IsCanceled) {
								objRef.ServerObject = task.Result;
							} else {
								Debug.LogError("Server error trying to sync object of type " + objRef.AppObject.ServerClassName + ". With id " + objRef.ServerID);
								Dictionary<string, string> errorLog = new Dictionary<string, string>();
								errorLog.Add(appObject.ServerClassName, objRef.ServerID);
							}
						}
					}
				}
				// FastSync skips object and file fields so only plain values are uploaded. It is
				// reset to false at the end of every save. A reference with no server object (its
				// fetch failed, or it links no app object) leaves the server's pointer as it is.
				if(!appObject.FastSync && objRef.ServerObject != null) {
					if(serverObject.ContainsKey(key))
						serverObject[key] = objRef.ServerObject;
					else
						serverObject.Add(key, objRef.ServerObject);
				}
			} else if(val is CloudFileReference) {
				if(!appObject.FastSync && (val as CloudFileReference).Filename != "nosave") {
					CloudFileReference fileRef = val as CloudFileReference;
					if(fileRef.ServerFile == null && fileRef.URL == String.Empty) {
						if(fileRef.Bytes == null || fileRef.Bytes.Length == 0) {
							if(serverObject.ContainsKey(key)) {
								serverObject.Remove(key);
							}
						} else {
							ParseFile file = new ParseFile(fileRef.Filename, fileRef.Bytes, fileRef.MimeType);
							var savetask = file.SaveAsync();
							while(!savetask.IsCompleted) {
								yield return null;
							}
							// A failed upload leaves the file unsent, so the next save of this object tries it again.
							if(savetask.IsFaulted || savetask.IsCanceled) {
								continue;
							}
							fileRef.ServerFile = file;
							fileRef.URL = file.Url.AbsoluteUri;
							fileRef.Status = CloudFileReference.FileStatus.Syncronized;
							serverObject[key] = file;
							// Saved again so the local file keeps the URL; a new object is saved once registered.
							if(appObject.Registered)
								appObject.Dirty = true;
						}
					} else if(fileRef.ServerFile != null && !serverObject.ContainsKey(key)) {
						// A file already uploaded for another object (a branded copy of a custom food) is
						// pointed at from this one too.
						serverObject[key] = fileRef.ServerFile;
					}
				}
			} else if(val is CloudGeoPoint) {
				CloudGeoPoint pair = val as CloudGeoPoint;
				ParseGeoPoint geoPoint = pair.ToParse();
				if(serverObject.ContainsKey(key)) {
					serverObject[key] = geoPoint;
				} else {
					serverObject.Add(key, geoPoint);
				}
			} else if(key != "sessionToken") {
				if(serverObject.ContainsKey(key)) {
					serverObject[key] = val;
				} else {
					serverObject.Add(key, val);
				}
			}
		}
		// isNew is captured before ServerID is overwritten. Dirty is cleared before the save, so
		// an edit made while the save is in flight marks the object dirty again, and Update picks
		// it up once Syncing is false.
		bool isNew = appObject.ServerID == String.Empty;
		appObject.ServerID = serverObject.ObjectId;
		appObject.Dirty = false;
		// Private or owner-linked objects wait, with no timeout, for a logged-in user. Then the
		// ACL is set and Owner is set to that user.
		if(!appObject.PublicRead || !appObject.PublicWrite || appObject.LinkOwner) {
			while(ParseUser.CurrentUser == null) {
				yield return null;
			}
			serverObject.ACL = appObject.CreateACL();
			if(!serverObject.ContainsKey("Owner")) {
				serverObject.Add("Owner", ParseUser.CurrentUser);
			} else {
				serverObject["Owner"] = ParseUser.CurrentUser;
			}
		}
		// A non-empty string in "results" is blanked before every save.
		if(serverObject.ContainsKey("results") && serverObject["results"] is string && serverObject["results"].ToString() != String.Empty) {
			serverObject["results"] = String.Empty;
			Debug.LogError("HAD TO CLEAR RESULTS FIELD");
		}
		var objTask = serverObject.SaveAsync();
		while(!objTask.IsCompleted) {
			yield return null;
		}
		if(objTask.IsFaulted) {
			System.AggregateException error = objTask.Exception.Flatten();
			Debug.LogError(appObject.ServerClassName + " Syncing to server failed on ID '" + serverObject.ObjectId + "' " + error.InnerExceptions[0].Message);
		} else {
			Debug.Log(appObject.ServerClassName + " object Sync'd to server: " + appObject.ServerID);
		}
		// Assigned again after the save, because a new object gets its ID only from the save.
		appObject.ServerID = serverObject.ObjectId;
		// Registration is reported for new or unregistered objects, together with the save's
		// failure flag.
		if(isNew || !appObject.Registered) {
			appObject.NotifyRegistrationComplete(appObject, objTask.IsFaulted);
		}
		// Only a successful save is cached, since a failed new object has no ObjectId to key it
		// by.
		if(!objTask.IsFaulted) {
			AddCachedServerObject(serverObject);
		}
		if(cb != null) {
			cb(appObject, objTask.IsFaulted);
		}

		appObject.Syncing = false;
		appObject.SyncComplete(objTask.IsFaulted);
		appObject.FastSync = false;
	}

	/// <summary>
	/// A second registration of the same object is logged and ignored. An object with a ServerID is
	/// fetched and merged; one without gets a new ParseObject and an upload.
	/// </summary>
	public void RegisterObject(SyncObject syncdObject, NetworkCallback callback) {
		if(m_syncList.ContainsKey(syncdObject)) {
			Debug.LogError("Trying to add object twice! " + syncdObject.ServerClassName);
			return;
		}
		if(!string.IsNullOrEmpty(syncdObject.ServerID)) {
			StartCoroutine(RegisterExistingObject(syncdObject, callback));
		} else {
			if(syncdObject.ServerClassName == "_User") {
				Debug.LogError("User is trying to get registered without the user ID!!");
			}
			ParseObject pObj = new ParseObject(syncdObject.ServerClassName);
			StartCoroutine(SyncFromAppToServer(syncdObject, pObj, callback));
			// StartCoroutine has already run the upload up to its first yield; the mapping is
			// added right away so later saves reuse this ParseObject.
			if(!m_syncList.ContainsKey(syncdObject))
				m_syncList.Add(syncdObject, pObj);
			else
				m_syncList[syncdObject] = pObj;
		}
	}

	/// <summary>
	/// Looks in the cache first. A _User is looked up through the user query, and any other class
	/// is fetched by class and ID. A failed lookup reports failure to both the callback and
	/// registration.
	/// </summary>
	IEnumerator RegisterExistingObject(SyncObject syncdObject, NetworkCallback cb) {
		while(Application.internetReachability == NetworkReachability.NotReachable) {
			yield return null;
		}
		ParseObject pObj = null;
		if(m_cachedObjects.ContainsKey(syncdObject.ServerID)) {
			pObj = m_cachedObjects[syncdObject.ServerID];
		}
		if(pObj == null) {
			string className = syncdObject.ServerClassName;
			if(className == "_User") {
				var task = ParseUser.Query.GetAsync(syncdObject.ServerID);
				while(!task.IsCompleted) {
					yield return null;
				}
				Debug.Log("User retrieved");
				if(task.IsFaulted || task.IsCanceled) {
					foreach(Exception inner in task.Exception.InnerExceptions) {
						Debug.LogError((inner as ParseException).Code + " error trying to retreive user " + syncdObject.ServerID);
					}
					if(cb != null) {
						cb(syncdObject, true);
					}
					syncdObject.NotifyRegistrationComplete(syncdObject, true);
					yield break;
				}
				pObj = task.Result;
				if(pObj != null && !m_cachedObjects.ContainsKey(pObj.ObjectId)) {
					m_cachedObjects.Add(pObj.ObjectId, pObj);
				}
			} else {
				if(syncdObject.ServerID == "JrrkEddoSG") {
					Debug.LogError("SERVER: Loading object " + syncdObject.ServerID);
				}
				pObj = ParseObject.CreateWithoutData(className, syncdObject.ServerID);
				var task = pObj.FetchAsync();
				while(!task.IsCompleted) {
					yield return null;
				}
				Debug.Log("Object retrieved");
				if(task.IsFaulted || task.IsCanceled) {
					foreach(Exception inner in task.Exception.InnerExceptions) {
						Debug.LogError((inner as ParseException).Code + " error trying to retrieve " + className + " " + syncdObject.ServerID);
					}
					if(cb != null) {
						cb(syncdObject, true);
					}
					syncdObject.NotifyRegistrationComplete(syncdObject, true);
					yield break;
				}
				if(syncdObject.ServerID == "JrrkEddoSG") {
					Debug.LogError("SERVER: Object Loaded " + syncdObject.ServerID);
				}
				pObj = task.Result;
				if(pObj != null && !m_cachedObjects.ContainsKey(pObj.ObjectId)) {
					m_cachedObjects.Add(pObj.ObjectId, pObj);
				}
			}
		}
		if(pObj == null) {
			if(cb != null) {
				cb(syncdObject, true);
			}
			syncdObject.NotifyRegistrationComplete(syncdObject, true);
			yield break;
		}
		// Dirty local data wins over the server copy and is uploaded without waiting; otherwise
		// the server data is merged and waited for.
		if(syncdObject.Dirty) {
			StartCoroutine(SyncFromAppToServer(syncdObject, pObj, cb));
		} else {
			yield return StartCoroutine(SyncFromServerToApp(syncdObject, pObj, cb));
			syncdObject.Syncing = false;
		}
		// The mapping is added only after the fetch, so an entry made meanwhile for the same
		// object is logged instead of replaced.
		if(m_syncList.ContainsKey(syncdObject)) {
			Debug.LogError(syncdObject.GetType().ToString() + " has a circular reference!!");
		} else {
			m_syncList.Add(syncdObject, pObj);
		}
		if(!m_cachedObjects.ContainsKey(pObj.ObjectId)) {
			m_cachedObjects.Add(pObj.ObjectId, pObj);
		}
	}

	/// <summary>
	/// Dirty is cleared as each object is queued, so the next frame does not start a second upload
	/// for the same change.
	/// </summary>
	void Update() {
		m_dirtyObjects.Clear();
		foreach(SyncObject syncd in m_syncList.Keys) {
			if(!syncd.Syncing && syncd.Dirty) {
				m_dirtyObjects.Add(syncd);
				syncd.Dirty = false;
			}
		}
		foreach(SyncObject syncd in m_dirtyObjects) {
			// Checked again in case the object left m_syncList while the list was being built.
			if(m_syncList.ContainsKey(syncd)) {
				StartCoroutine(SyncFromAppToServer(syncd, m_syncList[syncd], DirtyError));
			}
		}
	}

	private void DirtyError(SyncObject obj, bool failed) {
		if(failed) {
			Debug.LogError("Dirty object " + obj.ServerClassName + " failed to save properly.");
		}
	}

    /// <summary>
    /// Saves an ErrorReport row with the OS version string, the error code and message, and the
    /// current user when logged in. The save is not awaited.
    /// </summary>
    public void ReportNetworkError(ParseException e) {
        ParseObject obj = ParseObject.Create("ErrorReport");
		obj.Add("Build", Environment.OSVersion.ToString());
		obj.Add("Error", e.Code.ToString());
		obj.Add("Message", e.Message);
		if (ParseUser.CurrentUser != null) {
			obj.Add("Owner", ParseUser.CurrentUser);
		}
		obj.SaveAsync();
    }
}
