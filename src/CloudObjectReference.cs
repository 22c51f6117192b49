/*
 * Points at a synced object through either the app-side SyncObject or a raw ParseObject, resolving
 * ServerID from whichever is present.
 */
using Parse;

public class CloudObjectReference
{

    #region SYNC REP
    public string ServerID
    {
        get
        {
            // AppObject takes precedence over ServerObject; with neither set, the ID is empty.
            if (AppObject != null)
            {
                return AppObject.ServerID;
            }
            else if (ServerObject != null)
            {
                return ServerObject.ObjectId;
            }
            else
            {
                return string.Empty;
            }
        }
        set
        {
            // Only AppObject can store the ID. Otherwise the value is dropped, with a warning
            // unless the current ServerObject is already the logged-in user.
            if (AppObject != null)
            {
                AppObject.ServerID = value;
            }
            else if ((ParseUser.CurrentUser == null) || (ServerID != ParseUser.CurrentUser.ObjectId))
            {
                UnityEngine.Debug.LogWarning("AppObject was null when server ID was set. This could be a failure to initialize properly? Object ID is " + value);
            }
        }
    }
    #endregion SYNC REP

    #region CONSTRUCTORS
    public CloudObjectReference()
    {
    }

    public CloudObjectReference(string objectID, ParseObject obj)
    {
        // ServerObject is assigned first, so the ServerID setter's check and later reads see obj's
        // ObjectId rather than objectID.
        ServerObject = obj;
        ServerID = objectID;
    }

    public CloudObjectReference(SyncObject appObject)
    {
        AppObject = appObject;
    }
    #endregion CONSTRUCTORS

    #region PUBLIC MEMBERS
    public ParseObject ServerObject;
    public SyncObject AppObject;
    #endregion PUBLIC MEMBERS
}
