// Stand-in for Parse.ParseACL of the Parse .NET/Unity SDK: who may read and write a row, sent as
// the REST "ACL" JSON ({"*": {"read": true}, "<userId>": {"read": true, "write": true}}).
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Parse
{
    public class ParseACL
    {
        const string Public = "*";

        // For each user id (or "*"), its read and write flags.
        readonly Dictionary<string, bool[]> m_access = new Dictionary<string, bool[]>();

        public ParseACL()
        {
        }

        public ParseACL(ParseUser owner)
        {
            SetReadAccess(owner, true);
            SetWriteAccess(owner, true);
        }

        public bool PublicReadAccess
        {
            get { return Get(Public, 0); }
            set { Set(Public, 0, value); }
        }

        public bool PublicWriteAccess
        {
            get { return Get(Public, 1); }
            set { Set(Public, 1, value); }
        }

        public void SetReadAccess(ParseUser user, bool allowed)
        {
            Set(user.ObjectId, 0, allowed);
        }

        public void SetWriteAccess(ParseUser user, bool allowed)
        {
            Set(user.ObjectId, 1, allowed);
        }

        bool Get(string who, int what)
        {
            return m_access.TryGetValue(who, out bool[] flags) && flags[what];
        }

        void Set(string who, int what, bool allowed)
        {
            if (!m_access.TryGetValue(who, out bool[] flags))
                m_access[who] = flags = new bool[2];
            flags[what] = allowed;
        }

        internal JsonObject ToJson()
        {
            JsonObject json = new JsonObject();
            foreach (KeyValuePair<string, bool[]> entry in m_access)
            {
                JsonObject flags = new JsonObject();
                if (entry.Value[0])
                    flags["read"] = true;
                if (entry.Value[1])
                    flags["write"] = true;
                if (flags.Count > 0)
                    json[entry.Key] = flags;
            }
            return json;
        }

        internal static ParseACL FromJson(Dictionary<string, object> json)
        {
            ParseACL acl = new ParseACL();
            foreach (KeyValuePair<string, object> entry in json)
            {
                Dictionary<string, object> flags = (Dictionary<string, object>)entry.Value;
                acl.Set(entry.Key, 0, flags.ContainsKey("read") && (bool)flags["read"]);
                acl.Set(entry.Key, 1, flags.ContainsKey("write") && (bool)flags["write"]);
            }
            return acl;
        }
    }
}
