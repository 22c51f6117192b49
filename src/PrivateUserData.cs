/*
 * Private half of the user record, stored in Parse's _User class, holding a reference to the
 * public half. CloudUser calls Init to create the public data when missing and to record device
 * and language. Username lives in PlayerPrefs rather than in the synced fields.
 */
using Parse;
using UnityEngine;

public class PrivateUserData : SyncObject 
{
    #region CONSTRUCTORS
    public PrivateUserData()
    {
    }
    public override string ServerClassName
    {
        get
        {
            return "_User"; // Magic ParseUser class access, used for fields where ParseUser has specific behavior
        }
    }
    #endregion CONSTRUCTORS

    public virtual void Init()
    {
        // Creates public data only when it is absent, so repeated Init calls keep an existing
        // public object.
        if (PublicData == null || PublicData.AppObject == null)
        {
            PublicUserData publicData = new PublicUserData();
            publicData.Init();
            PublicData = new CloudObjectReference(publicData);
        }
        Device = Application.platform.ToString();
        Language = Application.systemLanguage.ToString();
        // Self-assignment writes the current value (false by default) through Set.
        HasReferral = HasReferral;
        Debug.Log("private init called");
    }

    #region FIELDS
    public string Username
    {
        // Device-local only; PlayerPrefs.DeleteAll in CloudUser.Logout erases it.
        get {return PlayerPrefs.GetString("Username", string.Empty); }
        set { PlayerPrefs.SetString("Username", value); }
    }

    public string Email
    {
        // The lowercase key matches the email column that Parse keeps on _User.
        get { return (string)Get("email", string.Empty); }
        set { Set("email", value); }
    }

    public CloudObjectReference PublicData
    {
        get { return (CloudObjectReference)Get("PublicData", new CloudObjectReference()); }
        set 
        {
            // Changing the reference once verified is logged as an error but still applied.
            // CloudUser.InstanceSDK must be set.
            if (CloudUser.InstanceSDK.Verified)
            {
                Debug.LogError("SOMEONE IS MODIFYING THE USER!!");
            }
            Set("PublicData", value);
        }
    }

    public CloudObjectReference SaveData
    {
        get { return (CloudObjectReference)Get("SaveData", new CloudObjectReference()); }
        set { Set("SaveData", value); }
    }

    public int LoginCount
    {
        get { return (int)Get("LoginCount", 1); }
        set { Set("LoginCount", value); }
    }

    public bool Verified
    {
        // No setter: this class only reads the value and never writes it.
        get { return (bool)Get("Verified", false); }      // Is the email address verified
    }

    public string Device
    {
        get { return (string)Get("Device", string.Empty); }
        set { Set("Device", value); }
    }

    public string Language
    {
        get { return (string)Get("Language", string.Empty); }
        set { Set("Language", value); }
    }

    public bool HasReferral
    {
        get { return (bool)Get("HasReferral", false); }
        set { Set("HasReferral", value); }
    }
    #endregion FIELDS
}
