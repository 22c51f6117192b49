// Stands in for UnityEngine.TextAsset: a text file that Resources loads.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset()
        {
            text = string.Empty;
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
