/*
 * Anonymous per-install record synced through SyncObject. Init fills its fields from the device
 * and from PlayerPrefs. A completed registration saves the server ID back to PlayerPrefs, so later
 * launches pick up the same record.
 */
using Parse;
using UnityEngine;


public class AnonUser : SyncObject
{
    public void Init()
    {
        // Reuses the stored install ID or generates a GUID. Writing it back at once keeps the same
        // ID on later launches.
        DeviceID = PlayerPrefs.GetString("InstallID", System.Guid.NewGuid().ToString());
        PlayerPrefs.SetString("InstallID", DeviceID);
        LoginCount = 1;
        OS = SystemInfo.operatingSystem;
        // Self-assignment passes Get's value (fallback 0) back through Set, so the field is set
        // even when it is unchanged.
        RecordedVids = RecordedVids;
        PicsTaken = PicsTaken;

        // Empty until NotifyRegistrationComplete has stored an ID under AnonID.
        ServerID = PlayerPrefs.GetString("AnonID", string.Empty);

        ConvertedToUser = false;
    }

    public override void NotifyRegistrationComplete(SyncObject obj, bool failed)
    {
        base.NotifyRegistrationComplete(obj, failed);
        // Written after the base handler runs, whether or not failed is true; Init reads it back
        // on the next launch.
        PlayerPrefs.SetString("AnonID", ServerID);
    }

    #region SYNCED FIELDS
    public string DeviceID
    {
        get { return (string)Get("DeviceID", string.Empty); }
        set { Set("DeviceID", value); }
    }

    public int LoginCount
    {
        get { return (int)Get("LoginCount", 1); }
        set { Set("LoginCount", value); }
    }

    public string OS
    {
        get { return (string)Get("OS", string.Empty); }
        set { Set("OS", value); }
    }

    public int RecordedVids
    {
        get { return (int)Get("RecordedVids", 0); }
        set { Set("RecordedVids", value); }
    }

    public int PicsTaken
    {
        get { return (int)Get("PicsTaken", 0); }
        set { Set("PicsTaken", value); }
    }

    public CloudGeoPoint Location
    {
        get { return (CloudGeoPoint)Get("Location", new CloudGeoPoint()); }
        set { Set("Location", value); }
    }

    public bool ConvertedToUser
    {
        get { return (bool)Get("ConvertedToUser", false); }
        set { Set("ConvertedToUser", value); }
    }
    #endregion
}
