// Stands in for SimpleJSON's JSONArray: a JSON array; foreach yields its items as JSONNode.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONArray : JSONNode, IEnumerable
    {
        List<JSONNode> m_items = new List<JSONNode>();

        public JSONArray() : base(Kind.Group)
        {
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < m_items.Count ? m_items[aIndex] : new JSONNode(); }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get { return m_items; }
        }

        // The key is not used: the item is appended.
        public override void Add(string aKey, JSONNode aItem)
        {
            m_items.Add(aItem);
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONNode item in m_items)
                item.Write(writer);
            writer.WriteEndArray();
        }
    }
}
