// Stand-in for Parse.ParseRole and Parse.ParseRelation<T> of the Parse .NET/Unity SDK: a _Role
// row whose Users relation gets its new members sent as an AddRelation op on save.
namespace Parse
{
    public class ParseRole : ParseObject
    {
        ParseRelation<ParseUser> m_users;

        public ParseRole() : base("_Role")
        {
        }

        public ParseRole(string name, ParseACL acl) : this()
        {
            this["name"] = name;
            ACL = acl;
        }

        public ParseRelation<ParseUser> Users
        {
            get
            {
                if (m_users == null)
                    m_users = new ParseRelation<ParseUser>(this, "users");
                return m_users;
            }
        }
    }

    public class ParseRelation<T> where T : ParseObject
    {
        readonly ParseObject m_parent;
        readonly string m_key;

        internal ParseRelation(ParseObject parent, string key)
        {
            m_parent = parent;
            m_key = key;
        }

        public void Add(T obj)
        {
            m_parent.m_changes.TryGetValue(m_key, out object op);
            ParseObject.AddRelationOp adds = op as ParseObject.AddRelationOp;
            if (adds == null)
            {
                adds = new ParseObject.AddRelationOp();
                m_parent.m_changes[m_key] = adds;
            }
            adds.Objects.Add(obj);
        }
    }
}
