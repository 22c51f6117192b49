using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Handles logs for exercises, logs being sessions of exercise.
/// </summary>
public class ExerciseLogManager : SaveableManager<ExerciseLog>
{
    #region Instance Variables
    #endregion

    #region Properties
    public static ExerciseLogManager Instance
    {
        get;
        private set;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Instance is set before base.Awake so anything the base runs during Awake can already reach
    /// this manager.
    /// </summary>
    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    //First time load
    public void LoadAllFromServer()
    {
        base.LoadAllFromServer(false, string.Empty);
    }

    //Later loads
    public void RefreshFromServer()
    {
        RefreshFromServer(false, string.Empty);
    }

    //Handling logical deletion
    private void DeleteListedExerciseInstances(string[] exInstIDs_)
    {
        int myLength = exInstIDs_.Length;
        for (int i = 0; i < myLength; i++)
        {
            Debug.LogError("Deleting Exercise Instance with ID: " + exInstIDs_[i]);
            ExerciseDatabase.Instance.DeleteObject(exInstIDs_[i]);
        }
    }
    #endregion

    #region Getters
    
    //returns the newset exercise log.
    public ExerciseLog LatestExerciseLog
    {
        get
        {
            if (m_uidTable.Count == 0 || m_uidTable.ContainsKey(LatestExerciseLogID) == false)
            {
                return null;
            }
            else 
            {
                return m_uidTable[LatestExerciseLogID];
            } 
        }
    }

    public string LatestExerciseLogID
    {
        get
        {
            // The latest log ID lives in the save system, not in the log table, so it can outlast
            // the logs it names.
            return SaveSystem.GetString("LatestExerciseLogID", string.Empty);
        }

        set
        {
            SaveSystem.SetString("LatestExerciseLogID", value);
        }
    }

    //Returns a sorted list of the workout logs
    public List<ExerciseLog> GetAllExerciseLogsByDate()
    {
        //Using a list, sorted by date below
        List<ExerciseLog> retList = new List<ExerciseLog>(m_uidTable.Values);
        retList.Sort((a, b) => a.StartExerciseDate.CompareTo(b.StartExerciseDate));

        return retList;
    }

    public ExerciseLog GetExerciseLog(string exLogID_)
    {
        if (m_uidTable.ContainsKey(exLogID_) == true)
        {
            return m_uidTable[exLogID_];
        }
        else
        {
            return null;
        }
    }

    //Returns how many calories the user burned on the passed date
    public int GetCaloriesBurnedByDate(DateTime myDate)
    {
        List<ExerciseLog> allLogs = GetAllExerciseLogsByDate();
        int caloriesBurned = 0;
        if (allLogs.Count > 0)
        {
            for (int i = 0; i < allLogs.Count; i++)
            {
                if (allLogs[i].StartExerciseDate.Date == myDate.Date)
                {
                    caloriesBurned += allLogs[i].SavedCaloriesBurned;
                }

                //The list is sorted, so if we're past the current day and not finding matches there is no point in continuing
                else if (allLogs[i].StartExerciseDate.Date > myDate.Date)
                {
                    break;
                }
            }
        }

        return caloriesBurned;
    }

    public int GetLogCount()
    {
        return m_uidTable.Count;
    }
    #endregion

    //Deprecated...
    //for removing dupes
    public void DeleteAllExerciseLogsLocally()
    {
        ExerciseLog[] logs = SaveableSyncObject.LoadAllFromDisk<ExerciseLog>("ExerciseLog");

        foreach (ExerciseLog currLog in logs)
        {
            currLog.DeleteFileOnly();
        }
    }

    public void ClearAllLocalExerciseData(bool removePrefs_)
    {
        // Every log in the table has its file deleted here.
        List<ExerciseLog> allLogs = GetAllExerciseLogsByDate();
        for (int i = 0; i < allLogs.Count; i++)
        {
            allLogs[i].DeleteFileOnly();
        }
        ExerciseDatabase.Instance.DeleteAllWorkoutsLocally();
        ExerciseDatabase.Instance.DeleteAllExerciseInstancesLocally();
        ExerciseDatabase.Instance.DeleteAllExerciseBlueprintsLocally();

        // PlayerPrefs.DeleteAll clears every stored preference, not only exercise data.
        if (removePrefs_ == true)
        {
            PlayerPrefs.DeleteAll();
        }
    }
}
