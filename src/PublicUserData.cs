/*
 * Public half of a user profile, synced to the PublicUserData server class.
 */
using Parse;
using UnityEngine;

public class PublicUserData : SyncObject 
{
    #region CONSTRUCTORS
    public PublicUserData()
    {
    }
    public override string ServerClassName
    {
        get
        {
            return "PublicUserData";
        }
    }

    public virtual void Init()
    {
        Debug.Log("Public init called");
        // Self-assignment stores the display name (empty by default) through Set.
        DisplayName = DisplayName;
    }
    #endregion CONSTRUCTORS

    #region FIELDS
    public virtual string DisplayName
    {
        get { return (string)Get("DisplayName", string.Empty); }
        set { Set("DisplayName", value); }
    }

    public bool Banned
    {
        // Read-only here; nothing in this class sets it.
        get { return (bool)Get("Banned", false); }
    }
    #endregion FIELDS
}
