/*
 * Synced location sample that is flagged Current when created.
 */
using Parse;

public class GeoPresence : SyncObject
{
    public GeoPresence()
    {
        // Writes the location back through Set; a new point defaults to 0,0.
        Location = Location;
        Current = true;
    }

    #region FIELDS
    public CloudGeoPoint Location
    {
        get { return (CloudGeoPoint)Get("Location", new CloudGeoPoint()); }
        set { Set("Location", value); }
    }

    public bool Current
    {
        get { return (bool)Get("Current", false); }
        set { Set("Current", value); }
    }
    #endregion FIELDS
}
