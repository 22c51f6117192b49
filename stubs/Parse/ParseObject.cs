// Stand-in for Parse.ParseObject and ParseExtensions of the Parse .NET/Unity SDK: a row of a
// parse-server class, saved, fetched and deleted over the REST API. Only keys changed since the
// last save are sent.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        // What a changed key sends on save: its value, an increment, a delete or relation adds.
        internal static readonly object SetOp = new object();
        internal static readonly object DeleteOp = new object();

        internal sealed class IncrementOp
        {
            public long Amount;
        }

        internal sealed class AddRelationOp
        {
            public readonly List<ParseObject> Objects = new List<ParseObject>();
        }

        readonly Dictionary<string, object> m_data = new Dictionary<string, object>();
        internal readonly Dictionary<string, object> m_changes = new Dictionary<string, object>();
        ParseACL m_acl;

        public ParseObject(string className)
        {
            ClassName = className;
            IsDataAvailable = true;
        }

        public ParseObject() : this(null)
        {
        }

        internal string ClassName { get; private set; }

        public static ParseObject Create(string className)
        {
            // Only "_User" and "_Role" get their own classes here. Any other name, including a
            // registered subclass's name or another built-in class such as "_Installation", gives
            // a plain ParseObject. The SDK instead builds the subclass registered for that name.
            switch (className)
            {
                case "_User":
                    return new ParseUser();
                case "_Role":
                    return new ParseRole();
                default:
                    return new ParseObject(className);
            }
        }

        public static ParseObject CreateWithoutData(string className, string objectId)
        {
            ParseObject obj = Create(className);
            obj.ObjectId = objectId;
            obj.IsDataAvailable = false;
            return obj;
        }

        public static T CreateWithoutData<T>(string objectId) where T : ParseObject
        {
            // Any T other than ParseUser or ParseRole gets a null class name, so Create builds a
            // plain ParseObject. For a subclass T, the cast then throws InvalidCastException. The
            // SDK uses the class name registered for T instead.
            string className = typeof(T) == typeof(ParseUser) ? "_User" : typeof(T) == typeof(ParseRole) ? "_Role" : null;
            return (T)CreateWithoutData(className, objectId);
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className);
        }

        /// <summary>Deletes the objects in one POST /batch.</summary>
        public static Task DeleteAllAsync<T>(IEnumerable<T> objects) where T : ParseObject
        {
            return ParseRest.Run(() =>
            {
                JsonArray requests = new JsonArray();
                // Every delete goes into this one batch request, however many objects there are,
                // whereas the SDK splits long lists into batches of at most 50.
                foreach (T obj in objects)
                    requests.Add(new JsonObject { ["method"] = "DELETE", ["path"] = ParseRest.MountPath + obj.Path });
                if (requests.Count == 0)
                    return;
                List<object> results = (List<object>)ParseRest.Call("POST", "/batch", new JsonObject { ["requests"] = requests });
                foreach (object result in results)
                {
                    Dictionary<string, object> answer = (Dictionary<string, object>)result;
                    if (answer.ContainsKey("error"))
                    {
                        Dictionary<string, object> error = (Dictionary<string, object>)answer["error"];
                        throw new ParseException((ParseException.ErrorCode)Convert.ToInt32(error["code"]), error["error"] as string);
                    }
                }
            });
        }

        public string ObjectId { get; internal set; }
        public DateTime? CreatedAt { get; private set; }
        public DateTime? UpdatedAt { get; private set; }
        public bool IsDataAvailable { get; private set; }

        public ParseACL ACL
        {
            get { return m_acl; }
            set
            {
                m_acl = value;
                m_changes["ACL"] = SetOp;
            }
        }

        public ICollection<string> Keys
        {
            get { return m_data.Keys; }
        }

        public virtual object this[string key]
        {
            get { return m_data[key]; }
            set
            {
                m_data[key] = value;
                m_changes[key] = SetOp;
            }
        }

        public bool ContainsKey(string key)
        {
            return m_data.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            if (m_data.ContainsKey(key))
                throw new ArgumentException("Key already exists", key);
            this[key] = value;
        }

        public virtual void Remove(string key)
        {
            m_data.Remove(key);
            m_changes[key] = DeleteOp;
        }

        public T Get<T>(string key)
        {
            return ParseRest.ConvertTo<T>(m_data[key]);
        }

        public void Increment(string key)
        {
            m_data.TryGetValue(key, out object current);
            m_data[key] = current is double || current is float ? Convert.ToDouble(current) + 1 : Convert.ToInt64(current) + 1;
            m_changes.TryGetValue(key, out object op);
            if (op == null)
                m_changes[key] = new IncrementOp { Amount = 1 };
            else if (op is IncrementOp)
                ((IncrementOp)op).Amount++;
            else
                m_changes[key] = SetOp;
        }

        public Task SaveAsync()
        {
            return ParseRest.Run(Save);
        }

        public Task DeleteAsync()
        {
            return ParseRest.Run(() => ParseRest.Call("DELETE", Path, null));
        }

        internal virtual string Path
        {
            get { return "/classes/" + ClassName + (string.IsNullOrEmpty(ObjectId) ? string.Empty : "/" + ObjectId); }
        }

        /// <summary>POST (new) or PUT (existing) of the changed keys; the answer's fields are taken in.</summary>
        internal void Save()
        {
            bool isNew = string.IsNullOrEmpty(ObjectId);
            if (!isNew && m_changes.Count == 0)
                return;
            // Unsaved objects and files that this one refers to are saved first, as the SDK does.
            foreach (KeyValuePair<string, object> change in m_changes)
            {
                // Only a value set directly on a changed key is saved first. Unsaved objects or
                // files inside lists or dictionaries are not, though the SDK also saves those
                // nested children before the parent.
                if (change.Value != SetOp || !m_data.ContainsKey(change.Key))
                    continue;
                if (m_data[change.Key] is ParseObject other && other != this && string.IsNullOrEmpty(other.ObjectId))
                    other.Save();
                else if (m_data[change.Key] is ParseFile file && file.Url == null)
                    file.Save();
            }
            JsonObject body = new JsonObject();
            foreach (KeyValuePair<string, object> change in m_changes)
            {
                if (change.Value == DeleteOp)
                {
                    if (!isNew)
                        body[change.Key] = new JsonObject { ["__op"] = "Delete" };
                }
                else if (change.Value is IncrementOp increment)
                {
                    body[change.Key] = new JsonObject { ["__op"] = "Increment", ["amount"] = increment.Amount };
                }
                else if (change.Value is AddRelationOp relation)
                {
                    JsonArray objects = new JsonArray();
                    foreach (ParseObject obj in relation.Objects)
                        objects.Add(ParseRest.Encode(obj));
                    body[change.Key] = new JsonObject { ["__op"] = "AddRelation", ["objects"] = objects };
                }
                else
                {
                    body[change.Key] = EncodeChange(change.Key);
                }
            }
            Dictionary<string, object> answer = (Dictionary<string, object>)ParseRest.Call(isNew ? "POST" : "PUT", Path, body);
            m_changes.Clear();
            Apply(answer, false);
            if (isNew && CreatedAt.HasValue && !UpdatedAt.HasValue)
                UpdatedAt = CreatedAt;
            Saved();
        }

        /// <summary>GET of the whole row; keys changed here and not yet saved keep their value.</summary>
        internal virtual void Fetch()
        {
            if (string.IsNullOrEmpty(ObjectId))
                throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "The object has no objectId to fetch.");
            Apply((Dictionary<string, object>)ParseRest.Call("GET", Path, null), true);
            Saved();
        }

        internal virtual JsonNode EncodeChange(string key)
        {
            return key == "ACL" ? m_acl?.ToJson() : ParseRest.Encode(m_data[key]);
        }

        /// <summary>Called after a save or fetch (the current user keeps its file up to date).</summary>
        internal virtual void Saved()
        {
        }

        /// <summary>Takes in the fields of a REST answer (a row, or the answer to a save).</summary>
        internal void Apply(Dictionary<string, object> fields, bool wholeRow)
        {
            if (wholeRow)
                foreach (string key in new List<string>(m_data.Keys))
                    if (!fields.ContainsKey(key) && !m_changes.ContainsKey(key))
                        m_data.Remove(key);
            foreach (KeyValuePair<string, object> field in fields)
            {
                switch (field.Key)
                {
                    case "objectId":
                        ObjectId = (string)field.Value;
                        break;
                    case "createdAt":
                        CreatedAt = ParseRest.ParseDate(field.Value);
                        break;
                    case "updatedAt":
                        UpdatedAt = ParseRest.ParseDate(field.Value);
                        break;
                    case "ACL":
                        m_acl = ParseACL.FromJson((Dictionary<string, object>)field.Value);
                        break;
                    case "sessionToken":
                        if (this is ParseUser user)
                            user.SessionToken = (string)field.Value;
                        break;
                    case "__type":
                    case "className":
                        break;
                    default:
                        if (!m_changes.ContainsKey(field.Key))
                            m_data[field.Key] = field.Value;
                        break;
                }
            }
            IsDataAvailable = true;
        }

        /// <summary>The whole object as REST JSON (the current user's file).</summary>
        internal JsonObject ToJson()
        {
            JsonObject json = new JsonObject { ["objectId"] = ObjectId };
            if (CreatedAt.HasValue)
                json["createdAt"] = ParseRest.FormatDate(CreatedAt.Value);
            if (UpdatedAt.HasValue)
                json["updatedAt"] = ParseRest.FormatDate(UpdatedAt.Value);
            if (m_acl != null)
                json["ACL"] = m_acl.ToJson();
            foreach (KeyValuePair<string, object> pair in m_data)
                json[pair.Key] = ParseRest.Encode(pair.Value);
            return json;
        }
    }

    public static class ParseExtensions
    {
        public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject
        {
            return ParseRest.Run(() =>
            {
                obj.Fetch();
                return obj;
            });
        }
    }
}
