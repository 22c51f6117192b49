/*
 * Adds local JSON persistence to a SyncObject: each instance writes its m_syncData fields to a
 * file named after its unique id, in a folder per server class under the persistent data path, and
 * can read them back. Each value is stored as a string prefixed with its type in angle brackets
 * and is parsed back by ConvertFromString. Marking an object dirty stamps LastSavedUTC and saves
 * to disk, then either registers the object or passes the dirty flag to the base class. Register
 * records the local timestamp first; when registration completes, the object compares it with
 * LastSavedUTC and reloads its local file if the local copy is newer. Static helpers build objects
 * from a single file or from every file in a class folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SimpleJSON;

public class SaveableSyncObject : SyncObject
{
    /// <summary>
    /// Cached file name; it stays empty until the Filename getter or setter runs, and SavePath and
    /// DeleteFileOnly use it directly.
    /// </summary>
    private string m_filename = string.Empty;
    /// <summary>
    /// LastSavedUTC captured before registration or refresh; NotifyRegistrationComplete compares
    /// against it.
    /// </summary>
    private DateTime m_backedUpTimestamp = DateTime.MinValue;

    public SaveableSyncObject()
    {
        Set("LocalFilename", string.Empty);
        Set("UniqueID", string.Empty);
    }

    /// <summary>
    /// True after registration when the local file was judged newer than the server data and was
    /// reloaded.
    /// </summary>
    public bool UsingLocalData { get; private set; }

    public string StoredServerID
    {
        // Kept as a field in the saved data, so an object loaded from disk still has the id it was
        // registered with; Register copies it into an empty ServerID.
        get { return (string)Get("StoredServerID", string.Empty); }
        set { Set("StoredServerID", value); }
    }

    public DateTime LastSavedUTC
    {
        get { return (DateTime)Get("LastSavedUTC", DateTime.MinValue); }
        set { Set("LastSavedUTC", value); }
    }

    public string Filename
    {
        get
        {
            // Falls back to the stored LocalFilename, or else to UniqueID plus .json, which also
            // creates the GUID if there is none yet.
            if (m_filename == string.Empty)
            {
                // we don't have it set in memory, get it from data if it's been saved
                m_filename = Get("LocalFilename", (UniqueID + ".json")).ToString();
            }

            // Passing the name through the setter forces the .json extension and records
            // LocalFilename; since the old and new names match, no file is moved.
            Filename = m_filename;
            return m_filename;
        }
        set
        {
            string oldName = m_filename;

            // SavePath is read before m_filename changes, so it points at the old file; renaming
            // "a.json" to "b" deletes a.json and saves b.json.
            string path = SavePath;

            // Force the extension to .json
            string fname = Path.GetFileNameWithoutExtension(value);
            m_filename = fname + ".json";
            // The name is stored as given, extension and all, while the cached name always ends in
            // .json.
            Set("LocalFilename", value);

            if (File.Exists(path))
            {
                // We check to see if it's renamed
                if (oldName != m_filename)
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    this.Save();
                }
            }
        }
    }

    public virtual string UniqueID
    {
        get 
        {
            string uniqueId = (string)Get("UniqueID", string.Empty);
            if (uniqueId == string.Empty)
            {
                // A missing id is created lazily as a new GUID and stored through the setter.
                uniqueId = System.Guid.NewGuid().ToString();
                UniqueID = uniqueId;
            }
            return uniqueId;
        }
        set
        {
            string oldId = (string)Get("UniqueID", string.Empty);
            Set("UniqueID", value);
            // The file is renamed only when an existing id is replaced; the first assignment
            // leaves the file name alone.
            if (oldId != string.Empty && value != string.Empty)
            {
                Filename = value;
            }
        }
    }

    public string SavePath
    {
        get
        {
            string dir = SaveDirectory;
            // Uses the cached name as it stands, so Filename must have been read or set first;
            // Save does that before writing.
            string path = Path.Combine(dir, m_filename);

            return path;
        }
    }

    public string SaveDirectory
    {
        get { return Path.Combine(Application.persistentDataPath, ServerClassName); }
    }

    public override bool Dirty  	
	{
	    get { return base.Dirty;  }
	    set 
        {
            // Every dirty mark saves locally at once, whether or not the server gets the change.
            if (value)
            {
                LastSavedUTC = DateTime.UtcNow;

                // NOW it has a server ID -- so let's store it on disk
                if (ServerID != string.Empty)
                {
                    StoredServerID = ServerID;
                }

                // Dirty = save locally
                this.Save();

                // An object in the middle of its first registration keeps only the local save.
                if (this.Syncing && !this.Registered)
                {
                    Debug.LogError("ERROR!!! Data won't be sync'd to the server. We are already in the process of syncing.");
                    return;
                }

                // Online unregistered objects are registered instead of being flagged; otherwise
                // the base flag is set only when the object is not both publicly readable and
                // publicly writable.
                if (ConnectionMonitor.IsOnline && !Registered)
                {
                    Register();
                }
                else if (!PublicRead || !PublicWrite)
                {
                    base.Dirty = value;
                }
            }
            else
            {
                base.Dirty = false; 
            }
        }
    }

    public virtual void Load()
    {
        // A missing file is logged and leaves the current data unchanged.
        if (!File.Exists(SavePath))
        {
            Debug.LogError(SavePath + " does not exist. NOT loading.");
            return;
        }
        string jsonString = File.ReadAllText(SavePath);
        if (!string.IsNullOrEmpty(jsonString))
        {
            Load(jsonString);
        }
    }

    public virtual void Load(string rawData)
    {
        // The data is replaced before parsing, so invalid JSON leaves the object with no fields at
        // all.
        m_syncData = new Dictionary<string, object>();
        JSONNode jsonData = SimpleJSON.JSONNode.Parse(rawData);
        if (jsonData == null)
        {
            Debug.LogError("INVALID " + ServerClassName + " DATA!  " + rawData);
            return;
        }

        // Expects the layout written by Save, with all fields under a "KeyClass" object.
        JSONClass data = jsonData["KeyClass"].AsObject;

        foreach (KeyValuePair<string, JSONNode> keyValText in data)
        {
            string key = keyValText.Key;
            object nextData = null;
            // Arrays come back as object arrays whatever their original element type was.
            if (data[key] is JSONArray)
            {
                List<object> values = new List<object>();
                JSONArray array = data[key].AsArray;
                foreach (JSONNode stringData in array)
                {
                    values.Add(ConvertFromString(stringData.Value));
                }
                nextData = values.ToArray();
            }
            else
            {
                string storedData = data[key].Value;
                nextData = ConvertFromString(storedData);
            }
            
            // A key that appears twice keeps its first value.
            if (m_syncData.ContainsKey(key))
            {
                Debug.LogError(key + " is being saved twice in class " + ServerClassName);
                continue;
            }
            m_syncData.Add(key, nextData);
        }
    }

    protected virtual object ConvertFromString(string data)
    {
        object newData = null;
        // Values look like "<System.Int32>42": '>' is at index 13, so the type is "System.Int32"
        // and the value "42", which is parsed to the int 42.
        int typeDel = data.IndexOf(">");

        if (typeDel == -1)
        {
            Debug.LogError("SAVE PROBLEM " + data + " doesn't contain type info!");
            // Text without a type prefix is returned unchanged as a string.
            return data;
        }

        string type = data.Substring(1, typeDel - 1);
        string strData = data.Substring(typeDel + 1, data.Length - typeDel - 1);

        if (type == "CloudFile")
        {
            string url = strData;
            CloudFileReference cloudFile = url == string.Empty ? new CloudFileReference() : new CloudFileReference(url);
            newData = cloudFile;
        }
        else if (type == typeof(float).ToString())
        {
            float floatData = 0;
            if (float.TryParse(strData, out floatData))
            {
                newData = floatData;
            }
        }
        else if (type == typeof(int).ToString()
               || type == (typeof(float)).ToString()
               || type == (typeof(long)).ToString()
               || type == (typeof(int)).ToString())
        {
            // A value that does not parse leaves the result null.
            int intData = 0;
            if (int.TryParse(strData, out intData))
            {
                newData = intData;
            }
        }
        else if(type == typeof(bool).ToString())
        {
            bool boolData = false;
            if(bool.TryParse(strData, out boolData))
            {
                newData = boolData;
            }
        }
        else if (type == typeof(DateTime).ToString())
        {
            // Dates are stored as the long from ToBinary; text that is not a number makes
            // long.Parse throw.
            long timeData = long.Parse(strData);
            newData = DateTime.FromBinary(timeData);
        }
        else
        {
            // Any other type, strings included, comes back as the raw text after the prefix.
            newData = strData;
        }

        return newData;
    }

    protected virtual void Save()
    {
        // Setting the id to itself makes sure one exists before the fields and save path are used.
        if (Path.GetFileNameWithoutExtension(Filename) == string.Empty)
        {
            // Assigning the id to itself runs the getter, which creates a GUID if none exists yet.
            UniqueID = UniqueID;
        }

        JSONClass keyClass = new JSONClass();
        keyClass.Value = ServerClassName;

        JSONClass kd = new JSONClass();
        foreach (string key in m_syncData.Keys)
        {
            object data = m_syncData[key];

            // Null values are skipped, so after loading, those keys are absent rather than null.
            if (data == null)
            {
                continue;
            }

            if (data is CloudFileReference)
            {
                kd.Add(key, SimpleJSON.JSON.Node("<CloudFile>" + (data as CloudFileReference).URL));
            }
            else if (data is string[] ||
                     data is int[] ||
                     data is bool[] ||
                     data is float[] ||
                     data is object[])
            {
                object[] dataData = data as object[];
                List<string> objs = new List<string>();
                // Each element carries its own type prefix, so mixed object arrays keep
                // per-element types.
                foreach (object dat in (System.Collections.IEnumerable)data)
                {
                    objs.Add("<" + (dat.GetType()).ToString() + ">" + dat.ToString());
                }
                dataData = objs.ToArray();

                kd.Add(key, SimpleJSON.JSON.ArrayNode(dataData));
            }
            else if (data is System.Collections.IList)
            {
                // List values are logged and left out of the file.
                Debug.LogError("Lists are not supported by SaveableSyncObjects! Please use an array or write new code. :) List is type:" + data.GetType().ToString()
                               + ". KeyID = " + key + " in a " + ServerClassName + " with objectID " + ServerID);
            }
            else if (data is DateTime)
            {
                // Dates are written with ToBinary so that ConvertFromString can restore them with
                // FromBinary.
                kd.Add(key, SimpleJSON.JSON.Node("<" + (data.GetType()).ToString() + ">" + ((DateTime)data).ToBinary().ToString()));
            }
            else
            {
                kd.Add(key, SimpleJSON.JSON.Node("<" + (data.GetType()).ToString() + ">" + data.ToString()));
            }
        }

        keyClass.Add("KeyClass", kd);

        keyClass.SaveToFile(SavePath);
        
        string saveData = keyClass.ToString();
        Debug.Log("Saving data.. " + saveData);
        // Writes the JSON text to SavePath, which Load reads back with File.ReadAllText.
        File.WriteAllText(SavePath, saveData);
    }

    public void DeleteFileOnly()
    {
        Debug.Log("Deleting " + SavePath);
        // Nothing is deleted while the cached name is empty, even if a file exists under the
        // default name.
        if(m_filename != string.Empty && File.Exists(SavePath))
        {
            File.Delete(SavePath);
        }
    }

    public override void Delete()
    {
        DeleteFileOnly();
        base.Delete();
    }

    public override void RefreshDataFromServer(Server.NetworkCallback callback)
    {
        // Records the local save time before the base class refreshes the data from the server.
        m_backedUpTimestamp = LastSavedUTC;
        base.RefreshDataFromServer(callback);
    }

    public override void Register(Server.NetworkCallback cb)
    {
        if(!String.IsNullOrEmpty(StoredServerID) && ServerID == string.Empty)
        {
            // Restores the server id saved in the data so this object is registered again under
            // that id rather than as a new object.
            ServerID = StoredServerID;
            if (ServerID == string.Empty && PublicRead && PublicWrite)
            {
                Debug.LogError("StoredServerID was empty for " + this.GetType().ToString() + " won't be able to register.");
                return;
            }
        }

        if (ServerID == string.Empty)
        {
            // A brand-new object is stamped with the current time before the timestamp snapshot is
            // taken.
            LastSavedUTC = DateTime.UtcNow;
        }
        m_backedUpTimestamp = LastSavedUTC;
          
        base.Register(cb);
    }

    public override void NotifyRegistrationComplete(SyncObject obj, bool failed)
    {
        base.NotifyRegistrationComplete(obj, failed);

        // A registration that fails while online deletes the local file; a failure while offline
        // keeps it.
        if (ConnectionMonitor.IsOnline && failed)
        {
            Debug.LogError("Deleting local file for " + obj.ServerID);
            // delete this object from the hd, it's not registered
            DeleteFileOnly();

            return;
        }

        string save = obj.ServerID;
        if (string.IsNullOrEmpty(StoredServerID))
        {
            Debug.LogError("Had to set stored server id");
            StoredServerID = obj.ServerID;
            Dirty = true;
        }

        // If LastSavedUTC is now earlier than the snapshot, the local copy wins; a snapshot of
        // 10:05 against a saved time of 10:00 triggers the reload.
        if (this.LastSavedUTC < m_backedUpTimestamp)
        {
            // LOCAL is more recent - restore from our local version
            UsingLocalData = true;

            Debug.LogWarning("Local data is more accurate than server data, restoring from local file!");

            // RESTORE FROM LOCAL FILE
            Load();

            // Load replaced all data, so the server ids are written back before the object is
            // marked dirty again.
            obj.ServerID = save;
            StoredServerID = save;

            // since the backup is more complete, set it dirty to be saved to the server
            Dirty = true;
            return;
        }
        else
        {
            // Server data is more current - overwrite the local stuff.
            UsingLocalData = false;
        }

        // Only save when there is no file yet or the timestamp has changed
        if (!File.Exists(SavePath) || this.LastSavedUTC != m_backedUpTimestamp)
        {
            // Saves when there is no file yet or when the save time differs from the snapshot.
            Save();
        }
    }

    public static T CreateFromFile<T>(string path) where T : SaveableSyncObject, new()
    {
        // A missing path is logged and returns null, which LoadAllFromDisk filters out.
        if (!File.Exists(path))
        {
            Debug.LogError(path + " doesn't exist!!");
            return null;
        }

        string jsonString = File.ReadAllText(path);
        T so = new T();
        // The name is set before loading so the object keeps its existing file instead of one
        // named after a new GUID.
        so.Filename = Path.GetFileName(path);
        so.Load(jsonString);

        return so;
    }

    public static T[] LoadAllFromDisk<T>(string className) where T : SaveableSyncObject, new()
    {
        string searchPath = Path.Combine(Application.persistentDataPath, className);

        if (!Directory.Exists(searchPath))
        {
            // A missing folder yields an empty array, which lets LoadAllFromDisk fall back to
            // Resources.
            return new T[0];
        }

        string[] files = Directory.GetFiles(searchPath, "*.json");
        List<T> updatedResults = new List<T>();
        foreach (string filePath in files)
        {
            T newObj = CreateFromFile<T>(filePath);
            
            if(newObj != null)
                updatedResults.Add(newObj);
        }

        return updatedResults.ToArray();
    }
}
