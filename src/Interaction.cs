/*
 * Synced record that links an owner profile to another profile, with block, favorite, like and
 * chat flags.
 */
using Parse;

public class Interaction : SyncObject
{
    public Interaction()
    {
        // Writes defaults for four fields through Set. HasLiked and HasChatted are not written
        // here and read false until set.
        OtherProfile = OtherProfile;
        OwnerProfile = OwnerProfile;
        Blocked = Blocked;
        Favorite = Favorite;
    }

    #region FIELDS
    public CloudObjectReference OtherProfile
    {
        // The fallback is a new empty reference whose ServerID is an empty string.
        get { return (CloudObjectReference)Get("OtherProfile", new CloudObjectReference()); }
        set { Set("OtherProfile", value); }
    }

    public CloudObjectReference OwnerProfile
    {
        get { return (CloudObjectReference)Get("OwnerProfile", new CloudObjectReference()); }
        set { Set("OwnerProfile", value); }
    }

    public bool Blocked
    {
        get { return (bool)Get("Blocked", false); }
        set { Set("Blocked", value); }
    }

    public bool Favorite
    {
        get { return (bool)Get("Favorite", false); }
        set { Set("Favorite", value); }
    }

    public bool HasLiked
    {
        get { return (bool)Get("HasLiked", false); }
        set { Set("HasLiked", value); }
    }

    public bool HasChatted
    {
        get { return (bool)Get("HasChatted", false); }
        set { Set("HasChatted", value); }
    }
    #endregion FIELDS
}
