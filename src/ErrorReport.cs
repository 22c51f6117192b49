/*
 * Synced error record stamped with build, device and username on construction, with an optional
 * Parse error code.
 */
using Parse;

public class ErrorReport : SyncObject
{
    public ErrorReport()
    {
        // Self-assignment stores the default build string (app ID and version) through Set.
        Build = Build;
        DeviceID = FitnessUser.DeviceID;
        Username = FitnessUser.Instance.Username;
    }

    public ErrorReport(ParseException.ErrorCode code)
    {
        Build = Build;
        // Stores the enum member name, not the numeric code.
        Error = code.ToString();
        DeviceID = FitnessUser.DeviceID;
        Username = FitnessUser.Instance.Username;
    }

    #region FIELDS
    public string Build
    {
        // The fallback is rebuilt from UIManager on each read until a value is set.
        get { return (string)Get("Build", UIManager.AppID + " " + UIManager.Version); }
        set { Set("Build", value); }
    }

    public string Error
    {
        get { return (string)Get("Error", string.Empty); }
        set { Set("Error", value); }
    }

    public string Message
    {
        get { return (string)Get("Message", string.Empty); }
        set { Set("Message", value); }
    }

    public string DeviceID
    {
        get { return (string)Get("DeviceID", string.Empty); }
        set { Set("DeviceID", value); }
    }

    public string Username
    {
        get { return (string)Get("Username", string.Empty); }
        set { Set("Username", value); }
    }
    #endregion FIELDS
}
