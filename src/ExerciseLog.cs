/*
 * Tracks one workout session: which workout blueprint it came from, when it started, its number,
 * notes, the IDs of its recorded exercise instances, and an optional selfie. Persistent values
 * live in the keyed store. The lists of new instances and blueprints are plain fields, and
 * UpdateInstanceIDs turns the instances into stored IDs after registering each one with
 * ExerciseDatabase. The selfie is kept both as a CloudFileReference and as a file under
 * persistentDataPath named from LogNumber. SelfieImage decrypts whichever source it reads with a
 * key built from the log's and the user's server IDs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class ExerciseLog : SaveableSyncObject
{
    public ExerciseLog() : base()
    {
        // Assign default values (null/0 might cause errors)
        this.PublicRead                                = false;
        this.PublicWrite                               = false;
        this.ExerciseLogActive                         = this.ExerciseLogActive;
        this.ExerciseInstanceIDs                       = this.ExerciseInstanceIDs;
        this.MyWorkoutBlueprintID                      = this.MyWorkoutBlueprintID;
        this.StartExerciseDate                         = this.StartExerciseDate;
        // This comes after ExerciseInstanceIDs because its default is that array's length, which
        // is 0 once the empty array is stored.
        this.OriginalExerciseInstancesSaved            = this.OriginalExerciseInstancesSaved;
        this.LogNumber                                 = this.LogNumber;
        this.SelfieRotation                            = this.SelfieRotation;
        this.CurrentWeight                             = this.CurrentWeight;
        this.Notes                                     = Notes;
    }

    public ExerciseLog(WorkoutBlueprint myBluePrint_) : base()
    {
        this.PublicRead                                = false;
        this.PublicWrite                               = false;
        this.MyWorkoutBlueprintID                      = myBluePrint_.UniqueID;
        // Stored as local time, while the getter's default is UTC.
        this.StartExerciseDate                         = System.DateTime.UtcNow.ToLocalTime();
        this.ExerciseLogActive                         = this.ExerciseLogActive;
        this.ExerciseInstanceIDs                       = this.ExerciseInstanceIDs;
        this.CurrentWeight                             = this.CurrentWeight;
        this.Notes                                     = this.Notes;
        // Log numbers count up from the manager's current log count: with 4 logs, the new one is
        // number 5. The number also names the selfie file.
        this.LogNumber                                 = ExerciseLogManager.Instance.GetLogCount() + 1;
        this.SelfieRotation                            = this.SelfieRotation;
        this.OriginalExerciseInstancesSaved            = 0;
        // The workout's blueprint objects are added by reference into NewExerciseBlueprints, which
        // its field initializer has already created.
        this.NewExerciseInstances                      = new List<ExerciseInstance>();

        // Copy all blueprints
        foreach (ExerciseBlueprint blueprint in myBluePrint_.Exercises)
            NewExerciseBlueprints.Add(blueprint);
    }

    public List<ExerciseInstance> NewExerciseInstances = new List<ExerciseInstance>();
    public List<ExerciseBlueprint> NewExerciseBlueprints = new List<ExerciseBlueprint>();

    public WorkoutBlueprint MyWorkoutBlueprint { get; private set; }

    public string MyWorkoutBlueprintID { get { return (string)this.Get("MyWorkoutBlueprintID", string.Empty); } set { this.Set("MyWorkoutBlueprintID", value); } }
    public bool ExerciseLogActive { get { return (bool)this.Get("ExerciseLogActive", false); } set { this.Set("ExerciseLogActive", value); } }
    /// <summary>
    /// Stored under the key "InstanceIDs", not under the property name.
    /// </summary>
    public string[] ExerciseInstanceIDs { get { return (string[])this.Get("InstanceIDs", new string[]{}); } set { this.Set("InstanceIDs", value); } }
    public DateTime StartExerciseDate { get { return (DateTime)this.Get("StartExerciseDate", DateTime.UtcNow); } set { this.Set("StartExerciseDate", value); } }
    public float CurrentWeight { get { return (float)this.Get("CurrentWeight", 0.0f); } set { this.Set("CurrentWeight", value); } }
    public string Notes { get { return (string)this.Get("Notes", string.Empty); } set { this.Set("Notes", value); } }
    public int LogNumber { get { return (int)this.Get("LogNumber", -1); } set { this.Set("LogNumber", value); } }
    public int SavedCaloriesBurned { get { return (int)this.Get("SavedCaloriesBurned", 0); } set { this.Set("SavedCaloriesBurned", value); } }

    public int OriginalExerciseInstancesSaved
    {
        get
        {
            // Until a value is stored, this reports how many instance IDs the log already has.
            int originalExerciseInstancesSaved = (int)this.Get("OriginalExerciseInstancesSaved", ExerciseInstanceIDs.Length);
            return originalExerciseInstancesSaved;
        }
        set
        {
            this.Set("OriginalExerciseInstancesSaved", value);
        }
    }

    public CloudFileReference Selfie
    {
        get
        {
            return (CloudFileReference)Get("Selfie", new CloudFileReference());
        }
        set
        {
            Set("Selfie", value);
            SelfieSave();
        }
    }

    public string SelfieKey
    {
        get
        {
            // The decryption key joins the log's ServerID and the user's ServerID, so both must be
            // the same at read time as when the stored bytes were produced.
            return ServerID + FitnessUser.Instance.ServerID;
        }
    }

    public int SelfieRotation
    {
        get
        {
            return (int)Get("SelfieRotation", 0);
        }
        set
        {
            Set("SelfieRotation", value);
        }
    }

    public bool HasSelfie
    {
        get
        {
            // A local file alone makes this true: LogNumber 3 checks for "3Selfie.jpg" in
            // persistentDataPath. Otherwise NotSet gives false, ServerOnly gives true without any
            // bytes, and any other status needs more than one byte.
            string filename = Path.Combine(Application.persistentDataPath, LogNumber + "Selfie" + ".jpg");

            if ( File.Exists(filename) )
            {
                return true;
            }


            if (Selfie.Status == CloudFileReference.FileStatus.NotSet)
            {        
                return false;
            }
            else
            {
                if (Selfie.Status != CloudFileReference.FileStatus.ServerOnly)
                {
                    if (Selfie.Bytes == null || Selfie.Bytes.Length <= 1)
                    {
                        return false;
                    }
                }
            }


            return true;
        }
    }

    public Texture2D SelfieImage
    {
        get
        {
            string filename = Path.Combine(Application.persistentDataPath, LogNumber + "Selfie" + ".jpg");
            byte[] selfieData = null;

            // Synchronized server bytes win over the disk file. Both are decrypted with SelfieKey,
            // so the disk copy written by SelfieSave holds the same form as Selfie.Bytes.
            if ( Selfie.Status == CloudFileReference.FileStatus.Syncronized )
            {
                selfieData = Selfie.Bytes;
                Debug.LogError("Reading selfie from server");
            }
            else
            {
                if ( File.Exists(filename) )
                {           
                    selfieData = File.ReadAllBytes(filename);
                    Debug.LogError("Reading selfie from disk");
                }
                else
                {
                    Debug.LogError("Neither server or disk selfie available");
                }
            }

            if (selfieData == null || selfieData.Length <= 1)
            {
                return null;
            }

            // The 320 by 800 size is only a starting point; LoadImage resizes the texture to fit
            // the decoded image.
            Texture2D selfieImage = new Texture2D(320, 800);

            byte[] decryptedImage = Belmelor.Crypto.decrypt(selfieData, SelfieKey);

            selfieImage.LoadImage(decryptedImage);

            return selfieImage;
        }
    }

    public void UpdateInstanceIDs()
    {
        List<string> ids = new List<string>();

        if (this.ExerciseInstanceIDs.Length > 0)
        {
            foreach(string id in this.ExerciseInstanceIDs)
            {
                ids.Add(id);
            }
        }

        // Each new instance is added to ExerciseDatabase and its UniqueID appended after the
        // existing IDs. The list is not cleared, so a second call appends the same IDs again.
        for (int x = 0; x < NewExerciseInstances.Count; x++)
        {
            ExerciseDatabase.Instance.AddObject(NewExerciseInstances[x]);
            ids.Add(NewExerciseInstances[x].UniqueID);
        }

        this.ExerciseInstanceIDs = ids.ToArray();

        // Afterwards the saved count equals the full ID count.
        this.OriginalExerciseInstancesSaved = this.ExerciseInstanceIDs.Length;
    }

    public void SelfieSave()
    {
        // Bytes of length 0 or 1 are not written to disk, but the log is still marked dirty and
        // the device is still recorded as the last to touch it.
        if (Selfie.Bytes != null && Selfie.Bytes.Length > 1)
        {
            Debug.LogError("Saving image to disk");

            string filename = Path.Combine(Application.persistentDataPath, LogNumber + "Selfie" + ".jpg");
            File.WriteAllBytes(filename, Selfie.Bytes);
        }

        LocalUser.Instance.LastTouchedBy = FitnessUser.DeviceID;
        Dirty = true;
    }
}
