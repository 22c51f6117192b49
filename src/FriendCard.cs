/// <summary>
/// FriendCard keeps a friendship's state and the two parties' details as keyed values read and
/// written through the inherited Get and Set, publicly readable but not publicly writable. Once
/// State first leaves None, the card's unique ID becomes the friend's email.
/// </summary>
public class FriendCard : SaveableSyncObject
{
    public enum FriendState
    {
        None,
        Requested,
        Friends,
        Blocked
    }

    public FriendCard()
    {
        PublicRead = true;
        PublicWrite = false;
        // Each self-assignment passes the property's current value, which is the default when
        // unset, back through Set.
        State = State;
        FriendID = FriendID;
        RequesterID = RequesterID;
        RequesterEmail = RequesterEmail;
        RequesterDisplayName = RequesterDisplayName;
        FriendName = FriendName;
        FriendEmail = FriendEmail;
    }

    public FriendState State
    {
        get { return (FriendState)Get("State", FriendState.None); }
        set
        {
            // This is true only on the first move away from None, for example None to Requested,
            // but not Requested to Friends.
            bool genUniqueID = (State == FriendState.None && value != FriendState.None);
            Set("State", value);
            // State is no longer None here, so the getter yields FriendEmail, and that is written
            // into the base ID.
            if (genUniqueID)
                UniqueID = UniqueID;
        }
    }

    public override string UniqueID
    {
        // While State is None, the base ID is returned unchanged.
        get { return State == FriendState.None ? base.UniqueID : FriendEmail; }
        set { base.UniqueID = value; }
    }

    public string FriendID
    {
        // The stored key differs from the property name, and RequesterID uses its own mismatched
        // key too.
        get { return (string)Get("Friend1ID", string.Empty); }
        set { Set("Friend1ID", value); }
    }

    public string RequesterID
    {
        get { return (string)Get("Friend2ID", string.Empty); }
        set { Set("Friend2ID", value); }
    }

    public string RequesterEmail
    {
        get { return (string)Get("RequesterEmail", string.Empty); }
        set { Set("RequesterEmail", value); }
    }

    public string RequesterDisplayName
    {
        get { return (string)Get("RequesterDisplayName", string.Empty); }
        set { Set("RequesterDisplayName", value); }
    }

    public string FriendName
    {
        get { return (string)Get("FriendName", string.Empty); }
        set { Set("FriendName", value); }
    }

    public string FriendEmail
    {
        get { return (string)Get("FriendEmail", string.Empty); }
        set { Set("FriendEmail", value); }
    }
}
