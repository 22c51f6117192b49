/*
 * A CustomFood saved under the CustomFood server class, whose Dirty writes and Save calls do
 * nothing.
 */
using UnityEngine;

public class FriendFood : CustomFood
{

    public override string ServerClassName
    {
        get
        {
            return "CustomFood";
        }
    }

    public override bool Dirty {
        get
        {
            return base.Dirty;
        }
        set
        {
        }
    }

    override protected void Save()
    {
    }
}
