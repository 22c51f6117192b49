// Stands in for SimpleJSON's static JSON helper: parses text and builds leaf and array nodes.
using System.Globalization;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }

        public static JSONNode Node(string value)
        {
            return new JSONNode(JSONNode.Kind.String, value);
        }

        public static JSONNode Node(int value)
        {
            return new JSONNode(JSONNode.Kind.Number, value.ToString(CultureInfo.InvariantCulture));
        }

        // The shortest text that reads back as the same float.
        public static JSONNode Node(float value)
        {
            return new JSONNode(JSONNode.Kind.Number, value.ToString(CultureInfo.InvariantCulture));
        }

        public static JSONNode Node(bool value)
        {
            return new JSONNode(JSONNode.Kind.Bool, value ? "true" : "false");
        }

        // Each value becomes a string node of its text.
        public static JSONNode ArrayNode(object[] values)
        {
            JSONArray array = new JSONArray();
            foreach (object value in values)
                array.Add(string.Empty, Node(value.ToString()));
            return array;
        }
    }
}
