// Stands in for SimpleJSON's JSONNode (the SimpleJSON script for Unity): a parsed or built JSON
// value. The parsing and the writing are handed on to System.Text.Json. A plain JSONNode is a
// leaf (string, number, bool) or the "missing" node that a missing key or index gives back; the
// missing node compares == null and reads as "", 0 and false.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        internal enum Kind { Missing, String, Number, Bool, Group }

        internal Kind m_kind;
        internal string m_text;

        internal JSONNode(Kind kind = Kind.Missing, string text = null)
        {
            m_kind = kind;
            m_text = text;
        }

        public virtual JSONNode this[string aKey]
        {
            get { return new JSONNode(); }
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return new JSONNode(); }
        }

        // Arrays, objects and the missing node read as ""; setting the value of one does nothing.
        public virtual string Value
        {
            get { return m_text ?? string.Empty; }
            set
            {
                if (m_kind == Kind.Missing || m_kind == Kind.Group)
                    return;
                m_kind = Kind.String;
                m_text = value;
            }
        }

        public virtual int AsInt
        {
            get { return (int)AsDouble; }
        }

        public virtual float AsFloat
        {
            get { return (float)AsDouble; }
        }

        public virtual bool AsBool
        {
            get
            {
                bool result;
                return bool.TryParse(Value, out result) && result;
            }
        }

        double AsDouble
        {
            get
            {
                double result;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        public virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public virtual bool HasKey(string aKey)
        {
            return false;
        }

        /// <summary>The node's JSON text.</summary>
        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal virtual void Write(Utf8JsonWriter writer)
        {
            switch (m_kind)
            {
                case Kind.String: writer.WriteStringValue(m_text); break;
                case Kind.Number: writer.WriteRawValue(m_text); break;
                case Kind.Bool: writer.WriteBooleanValue(m_text == "true"); break;
                default: writer.WriteNullValue(); break;
            }
        }

        /// <summary>Base64 of the node's JSON text; LoadFromBase64 reads it back.</summary>
        public string SaveToBase64()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(ToString()));
        }

        /// <summary>Writes the node's JSON text to the file, making its folder if needed.</summary>
        public void SaveToFile(string aFileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(aFileName)));
            File.WriteAllText(aFileName, ToString());
        }

        /// <summary>Parses JSON text; text that is not JSON gives null.</summary>
        public static JSONNode Parse(string aJSON)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(aJSON ?? string.Empty))
                {
                    return FromElement(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>Reads what SaveToBase64 wrote; anything else gives null.</summary>
        public static JSONNode LoadFromBase64(string aBase64)
        {
            try
            {
                return Parse(Encoding.UTF8.GetString(Convert.FromBase64String(aBase64 ?? string.Empty)));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty property in element.EnumerateObject())
                        obj.Add(property.Name, FromElement(property.Value));
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                        array.Add(string.Empty, FromElement(item));
                    return array;
                case JsonValueKind.String:
                    return new JSONNode(Kind.String, element.GetString());
                case JsonValueKind.Number:
                    // The number's own text is kept, so nothing is lost on a round trip.
                    return new JSONNode(Kind.Number, element.GetRawText());
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JSONNode(Kind.Bool, element.GetRawText());
                default:
                    return new JSONNode();
            }
        }

        public static implicit operator string(JSONNode d)
        {
            return ReferenceEquals(d, null) ? null : d.Value;
        }

        // A missing node (a key or index that is not there, or a JSON null) equals null.
        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null)
                return ReferenceEquals(a, null) || a.m_kind == Kind.Missing;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }
    }
}
