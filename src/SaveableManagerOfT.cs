/*
 * Keeps an in-memory catalogue of saveable objects of type T, indexed both by local unique id and
 * by stored server id, and fills it from disk files, from text assets under a Resources folder, or
 * from server queries. A server load runs as a coroutine: it waits until no earlier query of its
 * kind is outstanding, asks the server for matching ids, and then walks the returned ids five per
 * frame, registering each object so that ObjectRegistered can add it to the tables. AddObject and
 * AddObjectLocal keep both tables in step and raise added or updated events. Removal and deletion
 * take entries out of both tables and delete the object's file, and DeleteObject also deletes it
 * on the server. Each manager adds itself to the shared s_managers list when it wakes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SaveableManager<T> : SaveableManager where T : SaveableSyncObject, new()
{
    /// <summary>
    /// When left empty, LoadAllFromDisk never falls back to loading text assets from Resources.
    /// </summary>
    public string DefaultResourcesFolder = string.Empty;

    /// <summary>
    /// Keyed by each object's UniqueID; GetObject, GetAll and the added, updated and all-loaded
    /// events all read from this table.
    /// </summary>
    protected Dictionary<string, T> m_uidTable = new Dictionary<string, T>();
    /// <summary>
    /// Keyed by StoredServerID, so only objects that have one appear here; the slow loaders check
    /// it to decide whether a returned id needs a new object.
    /// </summary>
    protected Dictionary<string, T> m_serverIDTable = new Dictionary<string, T>();
    /// <summary>
    /// Starts at DateTime.MinValue and is passed to the base-type find calls; it is reset to the
    /// current UTC time as soon as each query is sent, not when its results arrive.
    /// </summary>
    protected DateTime m_lastServerQuery = DateTime.MinValue;

    /// <summary>
    /// Set while a base-type query is outstanding and cleared in QueryResults, so a second
    /// DoLoadAllFromServer waits a frame at a time until the first gets its results; the subclass
    /// path uses its own flag.
    /// </summary>
    private bool m_querying = false;
    private bool m_subQuerying = false;

    /// <summary>
    /// Set true by AllDataLoaded and never set back to false here.
    /// </summary>
    public bool DataLoaded { get; private set; }

    public event EventHandler OnItemAdded;
    public event EventHandler OnItemRemoved;
    public event EventHandler OnItemUpdated;
    public event EventHandler OnServerObjectAdded;
    public event EventHandler OnAllDataLoaded;

    protected virtual void Awake()
    {
        s_managers.Add(this);
    }

    /// <summary>
    /// Reads every .json file in the folder for T's ServerClassName; AddObject registers any object
    /// that has no stored server id yet, and AllDataLoaded fires even when nothing was found.
    /// </summary>
    public virtual void LoadAllFromDisk()
    {
        // get from hard disk and store in memory - WILL be stored with server id and local data ID as well
        T[] res = SaveableSyncObject.LoadAllFromDisk<T>(new T().ServerClassName);

        // Add all objects.
        foreach (T obj in res)
        {
            AddObject(obj);
        }

        // The Resources fallback runs only when the disk folder gave zero objects; a single saved
        // file suppresses it.
        if (res.Length == 0 && DefaultResourcesFolder != string.Empty)
        {
            TextAsset[] resourceData = Resources.LoadAll<TextAsset>(DefaultResourcesFolder);
            Debug.LogError("LOADING " + typeof(T) + " FROM RESOURCES FOLDER: " + resourceData.Length + " assets found.");
            foreach (var textAsset in resourceData)
            {
                T obj = new T();
                obj.Load(textAsset.text);
                AddObject(obj);
            }
        }

        AllDataLoaded();
    }

    /// <summary>
    /// The folder is named by the full type name of subT, not by its ServerClassName, so subclass
    /// files must have been saved under that name to be found.
    /// </summary>
    public virtual void LoadAllSubClassFromDisk<subT>() where subT : T, new()
    {
        // get from hard disk and store in memory - WILL be stored with server id and local data ID as well
        subT[] res = SaveableSyncObject.LoadAllFromDisk<subT>(typeof(subT).ToString());
        // Add all objects.
        foreach (T obj in res)
        {
            AddObject(obj);
        }
        AllDataLoaded();
    }

    public virtual void LoadAllFromServer(bool isPublicClass, string ServerClassName = "")
    {
        StartCoroutine(DoLoadAllFromServer(isPublicClass, ServerClassName));
    }

    IEnumerator DoLoadAllFromServer(bool isPublicClass, string ServerClassName)
    {
        // Yields one frame at a time until the previous base-type query has returned its results.
        while (m_querying)
        {
            yield return null;
        }

        m_querying = true;

        // An empty class name defaults to the full type name of T, for example a namespaced name
        // rather than the short class name.
        if (ServerClassName == string.Empty)
        {
            ServerClassName = typeof(T).ToString();
        }
        if (isPublicClass)
        {
            Server.Instance.FindAllPublicObjects(ServerClassName, QueryResults, m_lastServerQuery);
        }
        else
        {
            Server.Instance.FindClassByOwner(ServerClassName, QueryResults, m_lastServerQuery);
        }
        m_lastServerQuery = DateTime.UtcNow;
    }

    protected virtual void QueryResults(List<string> results)
    {
        // Cleared before the ids are processed so that a waiting query coroutine can proceed in
        // the next frame.
        m_querying = false;
        if (results.Count == 0)
        {
            // NoServerResultsFound is only a hook; the coroutine still starts on an empty list and
            // still runs the orphan pass.
            NoServerResultsFound();
        }
        StartCoroutine(LoadSlowly(results));
    }

    IEnumerator LoadSlowly(List<string> results)
    {
        // Spreads registrations over frames five at a time; with 12 ids it yields after the 5th
        // and 10th and handles the last two in the third frame.
        int count = 5;
        foreach (string id in results)
        {
            // this is either a new object or an updated version of one that already exists
            if (m_serverIDTable.ContainsKey(id))
            {
                // we already have this
                T existingObj = m_serverIDTable[id];
                // A known id is registered again; a successful callback passes it back through
                // AddObject, which replaces the entry and raises OnItemUpdated.
                existingObj.Register(ObjectRegistered);
            }
            else
            {
                // A new object carries only its server id; it enters the tables only if the
                // registration callback reports success.
                T newObj = new T();
                newObj.ServerID = id;
                newObj.Register(ObjectRegistered);
            }

            count--;
            if (count == 0)
            {
                count = 5;
                yield return null;
            }
        }

        // When online, any object in the server table that is neither syncing nor registered is
        // treated as an orphan and handed to OrphanObjectFound.
        if (ConnectionMonitor.IsOnline)
        {
            // Register any objects that are not yet registered.
            foreach (T value in m_serverIDTable.Values)
            {
                if (!value.Syncing)
                {
                    if (!value.Registered)
                    {
                        // The exact type check leaves subclass instances to the subclass loader,
                        // which makes the same check against subT.
                        if (typeof(T) == value.GetType())
                        {
                            OrphanObjectFound(value);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// By default an orphan is simply registered again, which routes it back through
    /// ObjectRegistered.
    /// </summary>
    protected virtual void OrphanObjectFound(T obj)
    {
        obj.Register(ObjectRegistered);
    }

    public virtual void LoadAllSubclassFromServer<subT>(bool isPublicClass, string ServerClassName = "") where subT : T, new()
    {
        StartCoroutine(this.DoLoadAllSubclassFromServer<subT>(isPublicClass, ServerClassName));
    }

    IEnumerator DoLoadAllSubclassFromServer<subT>(bool isPublicClass, string ServerClassName) where subT : T, new()
    {
        while (m_subQuerying)
        {
            yield return null;
        }

        m_subQuerying = true;

        if (ServerClassName == string.Empty)
        {
            ServerClassName = typeof(subT).ToString();
        }
        if (isPublicClass)
        {
            // Unlike the base-type query, no since-time is passed here, and the subclass path
            // keeps no last-query timestamp.
            Server.Instance.FindAllPublicObjects(ServerClassName, SubclassQueryResults<subT>);
        }
        else
        {
            Server.Instance.FindClassByOwner(ServerClassName, SubclassQueryResults<subT>);
        }
    }

    protected virtual void SubclassQueryResults<subT>(List<string> results) where subT : T, new()
    {
        // Releases the subclass flag so the next queued subclass query can run; the base-type flag
        // is untouched.
        m_subQuerying = false;
        if (results.Count == 0)
        {
            NoServerResultsFound();
        }
        StartCoroutine(this.LoadSubSlowly<subT>(results));
    }

    IEnumerator LoadSubSlowly<subT>(List<string> results) where subT : T, new()
    {
        int count = 5;
        foreach (string id in results)
        {
            // this is either a new object or an updated version of one that already exists
            if (m_serverIDTable.ContainsKey(id))
            {
                // we already have this
                T existingObj = m_serverIDTable[id];
                existingObj.Register(ObjectRegistered);
            }
            else
            {
                // Creating subT rather than T lets the later orphan check match it by exact type.
                subT newObj = new subT();
                newObj.ServerID = id;
                newObj.Register(ObjectRegistered);
            }
            count--;
            if (count == 0)
            {
                count = 5;
                yield return null;
            }
        }

        if (ConnectionMonitor.IsOnline)
        {
            // Register any objects that are not yet registered.
            foreach (T value in m_serverIDTable.Values)
            {
                if (!value.Syncing)
                {
                    if (!value.Registered)
                    {
                        if (typeof(subT) == value.GetType())
                        {
                            OrphanObjectFound(value);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Callback for every Register call made by this manager; a failure, or an object that is not a
    /// T, is logged and dropped without touching the tables.
    /// </summary>
    protected virtual void ObjectRegistered(SyncObject obj, bool failed)
    {
        T newObj = obj as T;
        if (newObj == null || failed)
        {
            Debug.LogError("Registring " + (typeof(T)).ToString() + " failed.");
            return;
        }

        // Copying the id into StoredServerID makes AddObject file the object in the server table
        // instead of registering it again.
        newObj.StoredServerID = obj.ServerID;

        // Add to database (if it isn't already there).
        AddObject(newObj);

        ServerObjectAdded(newObj);
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public virtual T GetObject(string id)
    {
        if (m_uidTable.ContainsKey(id))
        {
            return m_uidTable[id];
        }

        return null;
    }

    // This assumes the object is already registered and doesn't need to be synced up with the server.
    public virtual void AddObjectLocal(T newObj)
    {
        if (!String.IsNullOrEmpty(newObj.StoredServerID))
        {
            if (m_serverIDTable.ContainsKey(newObj.StoredServerID))
            {
                // With a duplicate stored server id the object added later replaces the earlier
                // one.
                m_serverIDTable[newObj.StoredServerID] = newObj;
            }
            else
            {
                m_serverIDTable.Add(newObj.StoredServerID, newObj);
            }
        }

        // An existing UniqueID counts as an update, so OnItemUpdated fires instead of OnItemAdded.
        if (m_uidTable.ContainsKey(newObj.UniqueID))
        {
            m_uidTable[newObj.UniqueID] = newObj;
            if (OnItemUpdated != null)
                OnItemUpdated(newObj, EventArgs.Empty);
        }
        else
        {
            m_uidTable.Add(newObj.UniqueID, newObj);
            if (OnItemAdded != null)
                OnItemAdded(newObj, EventArgs.Empty);
        }
    }

    // This will register the object if it has no server id yet.
    public virtual void AddObject(T newObj)
    {
        // Unlike AddObjectLocal, an object without a stored server id is registered unless it is
        // already syncing or registered; when that succeeds, ObjectRegistered calls AddObject
        // again and the second call reports an update.
        if (!String.IsNullOrEmpty(newObj.StoredServerID))
        {
            if (m_serverIDTable.ContainsKey(newObj.StoredServerID))
            {
                m_serverIDTable[newObj.StoredServerID] = newObj;
            }
            else
            {
                m_serverIDTable.Add(newObj.StoredServerID, newObj);
            }
        }
        else if (!newObj.Syncing && !newObj.Registered)
        {
            newObj.Register(ObjectRegistered);
        }

        if (m_uidTable.ContainsKey(newObj.UniqueID))
        {
            m_uidTable[newObj.UniqueID] = newObj;
            if (OnItemUpdated != null)
                OnItemUpdated(newObj, EventArgs.Empty);
        }
        else
        {
            m_uidTable.Add(newObj.UniqueID, newObj);
            if (OnItemAdded != null)
                OnItemAdded(newObj, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Removes the object from both tables and deletes its file but makes no server call;
    /// OnItemRemoved fires even when neither table held the object.
    /// </summary>
    public virtual void RemoveObjectLocally(T obj)
    {
        if (m_uidTable.ContainsKey(obj.UniqueID))
        {
            m_uidTable.Remove(obj.UniqueID);
        }

        if (m_serverIDTable.ContainsKey(obj.StoredServerID))
        {
            m_serverIDTable.Remove(obj.StoredServerID);
        }
        
        // delete the file
        obj.DeleteFileOnly();

        if (OnItemRemoved != null)
            OnItemRemoved(obj, EventArgs.Empty);
    }

    // Deletes from server and locally
    public virtual void DeleteObject(T obj)
    {
        // Deletion requires the object to be in the uid table; otherwise it is logged and nothing
        // is deleted, either locally or on the server.
        if (!m_uidTable.ContainsKey(obj.UniqueID))
        {
            Debug.LogError(obj.UniqueID + " does not exist in the dictionary!");
            return;
        }
        
        if (m_serverIDTable.ContainsKey(obj.StoredServerID))
        {
            m_serverIDTable.Remove(obj.StoredServerID);
        }

        if (m_uidTable.ContainsKey(obj.UniqueID))
        {
            m_uidTable.Remove(obj.UniqueID);
        }

        // Delete it from the server and delete the file.
        obj.Delete();

        if (OnItemRemoved != null)
            OnItemRemoved(obj, EventArgs.Empty);
    }

    // deletes from server and locally
    public virtual void DeleteObject(string uniqueID)
    {
        // Looks up by local unique id, not by server id.
        T found = GetObject(uniqueID);
        if (found != null)
        {
            DeleteObject(found);
        }
        else
        {
            Debug.LogError(uniqueID + " is NOT a valid " + typeof(T) + " object id.");
        }
    }

    protected virtual void ServerObjectAdded(T newObj)
    {
        if(OnServerObjectAdded != null)
            OnServerObjectAdded(newObj, EventArgs.Empty);
    }

    protected virtual void AllDataLoaded()
    {
        DataLoaded = true;

        // The sender is the collection of loaded objects rather than the manager.
        if (OnAllDataLoaded != null)
            OnAllDataLoaded(m_uidTable.Values, EventArgs.Empty);
    }

    /// <summary>
    /// When memory is empty, the files on disk are loaded with AddObjectLocal, which never
    /// registers, so their files can be found and deleted below.
    /// </summary>
    public override void ClearAllLocalData()
    {
        if (m_uidTable.Count == 0)
        {
            foreach (T obj in SaveableSyncObject.LoadAllFromDisk<T>(new T().ServerClassName))
            {
                AddObjectLocal(obj);
            }
        }

        foreach (T value in m_uidTable.Values)
        {
            value.DeleteFileOnly();
        }
        // Both tables are emptied without raising OnItemRemoved.
        m_uidTable.Clear();
        m_serverIDTable.Clear();
    }

    public void ClearAllSubclassLocalData<subT>() where subT : T, new()
    {
        // Always reloads the subclass folder from disk first, so saved files are cleared even if
        // they were never loaded.
        foreach (subT obj in SaveableSyncObject.LoadAllFromDisk<subT>(typeof(subT).ToString()))
        {
            AddObjectLocal(obj);
        }

        // Removals are collected first because removing from the table while enumerating its
        // values would throw.
        List<subT> itemsToDelete = new List<subT>();
        foreach (T value in m_uidTable.Values)
        {
            subT objSub = value as subT;
            if (objSub == null) continue;
            value.DeleteFileOnly();
            itemsToDelete.Add(objSub);
        }
        foreach (subT delItem in itemsToDelete)
        {
            if (m_uidTable.ContainsKey(delItem.UniqueID))
            {
                m_uidTable.Remove(delItem.UniqueID);
            }

            // Here the server table is searched by ServerID rather than StoredServerID.
            if (m_serverIDTable.ContainsKey(delItem.ServerID))
            {
                m_serverIDTable.Remove(delItem.ServerID);
            }
        } 
    }

    public virtual void DeleteAllData(Server.NetworkOperationResult callback)
    {
        StartCoroutine(DoDeleteAllData(callback));
    }

    IEnumerator DoDeleteAllData(Server.NetworkOperationResult callback)
    {
        // Works on a copy so that clearing the tables later cannot disturb the enumeration.
        List<T> data = GetAll();

        bool success = true;
        // Each delete callback counts down; the loop waits until all have returned, and an empty
        // list proceeds at once.
        int count = data.Count;
        foreach (T item in data)
        {
            Server.Instance.DeleteObject(item, (opdone) =>
            {
                count--;
            });
        }

        while (count > 0)
        {
            yield return null;
        }

        // Local files and tables are cleared only after every server delete has called back.
        ClearAllLocalData();

        if (callback != null)
        {
            callback(success);
        }
    }

    public virtual List<T> GetAll()
    {
        // Returns a new list, so changing it does not change the manager's contents.
        List<T> ret = new List<T>();
        ret.AddRange(m_uidTable.Values);
        return ret;
    }

    public void RefreshFromServer(bool isPublic, string className = "")
    {
        LoadAllFromServer(isPublic, className);
    }

    /// <summary>
    /// Called when a server query returns no ids; it does nothing unless overridden.
    /// </summary>
    protected virtual void NoServerResultsFound()
    {
    }
}
