// Stand-in for Parse.ParseQuery<T> of the Parse .NET/Unity SDK: the constraints become the REST
// "where" JSON of GET /classes/<class>. Each call returns a new query, as the SDK's do.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        readonly string m_className;
        readonly JsonObject m_where;
        int m_limit = -1;
        string m_order;

        internal ParseQuery(string className) : this(className, new JsonObject())
        {
        }

        ParseQuery(string className, JsonObject where)
        {
            m_className = className;
            m_where = where;
        }

        ParseQuery<T> Copy()
        {
            return new ParseQuery<T>(m_className, (JsonObject)m_where.DeepClone()) { m_limit = m_limit, m_order = m_order };
        }

        ParseQuery<T> Where(string key, JsonNode condition)
        {
            ParseQuery<T> query = Copy();
            query.m_where[key] = condition;
            return query;
        }

        /// <summary>Adds an operator ($gt, $ne ...) to the key's conditions.</summary>
        ParseQuery<T> Where(string key, string op, JsonNode value)
        {
            ParseQuery<T> query = Copy();
            JsonObject conditions = query.m_where[key] as JsonObject;
            if (conditions == null || conditions.ContainsKey("__type"))
            {
                conditions = new JsonObject();
                query.m_where[key] = conditions;
            }
            conditions[op] = value;
            return query;
        }

        public ParseQuery<T> Limit(int count)
        {
            ParseQuery<T> query = Copy();
            query.m_limit = count;
            return query;
        }

        public ParseQuery<T> OrderByDescending(string fieldName)
        {
            ParseQuery<T> query = Copy();
            query.m_order = "-" + fieldName;
            return query;
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            return Where(key, ParseRest.Encode(value));
        }

        public ParseQuery<T> WhereNotEqualTo(string key, object value)
        {
            return Where(key, "$ne", ParseRest.Encode(value));
        }

        public ParseQuery<T> WhereGreaterThan(string key, object value)
        {
            return Where(key, "$gt", ParseRest.Encode(value));
        }

        public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value)
        {
            return Where(key, "$gte", ParseRest.Encode(value));
        }

        public ParseQuery<T> WhereLessThan(string key, object value)
        {
            return Where(key, "$lt", ParseRest.Encode(value));
        }

        public ParseQuery<T> WhereLessThanOrEqualTo(string key, object value)
        {
            return Where(key, "$lte", ParseRest.Encode(value));
        }

        public ParseQuery<T> WhereContains(string key, string substring)
        {
            // This stub escapes each regex metacharacter with a backslash, where the SDK wraps the
            // substring in \Q...\E. Both match the text literally.
            StringBuilder pattern = new StringBuilder();
            foreach (char c in substring)
            {
                if ("\\^$.|?*+()[]{}".IndexOf(c) >= 0)
                    pattern.Append('\\');
                pattern.Append(c);
            }
            return Where(key, "$regex", JsonValue.Create(pattern.ToString()));
        }

        public ParseQuery<T> WhereWithinDistance(string key, ParseGeoPoint point, ParseGeoDistance maxDistance)
        {
            return Where(key, "$nearSphere", ParseRest.Encode(point)).Where(key, "$maxDistance", JsonValue.Create(maxDistance.Radians));
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            return ParseRest.Run<IEnumerable<T>>(() =>
            {
                string path = "/classes/" + m_className + "?where=" + Uri.EscapeDataString(m_where.ToJsonString());
                if (m_limit >= 0)
                    path += "&limit=" + m_limit;
                if (m_order != null)
                    path += "&order=" + Uri.EscapeDataString(m_order);
                Dictionary<string, object> answer = (Dictionary<string, object>)ParseRest.Call("GET", path, null);
                List<T> results = new List<T>();
                foreach (object row in (List<object>)answer["results"])
                    results.Add(Row((Dictionary<string, object>)row));
                return results;
            });
        }

        public Task<T> GetAsync(string objectId)
        {
            return ParseRest.Run(() => Row((Dictionary<string, object>)ParseRest.Call("GET", "/classes/" + m_className + "/" + Uri.EscapeDataString(objectId), null)));
        }

        T Row(Dictionary<string, object> fields)
        {
            ParseObject obj = ParseObject.Create(m_className);
            obj.Apply(fields, true);
            return (T)obj;
        }
    }
}
