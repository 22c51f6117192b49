// Stands in for SimpleJSON's JSONClass: a JSON object that keeps its keys in order; foreach
// yields KeyValuePair<string, JSONNode>.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>
    /// Ordered JSON object; a missing key gives a detached missing node, unlike SimpleJSON, whose
    /// lazy creator adds the key once assigned.
    /// </summary>
    public class JSONClass : JSONNode, IEnumerable
    {
        OrderedDictionary<string, JSONNode> m_items = new OrderedDictionary<string, JSONNode>();

        public JSONClass() : base(Kind.Group)
        {
        }

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                return m_items.TryGetValue(aKey, out node) ? node : new JSONNode();
            }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get { return m_items.Values; }
        }

        // Sets the key, replacing any value it had.
        public override void Add(string aKey, JSONNode aItem)
        {
            m_items[aKey] = aItem;
        }

        public override bool HasKey(string aKey)
        {
            return m_items.ContainsKey(aKey);
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, JSONNode> item in m_items)
            {
                writer.WritePropertyName(item.Key);
                item.Value.Write(writer);
            }
            writer.WriteEndObject();
        }
    }
}
