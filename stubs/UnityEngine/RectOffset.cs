// Stands in for UnityEngine.RectOffset: the padding of a layout.
namespace UnityEngine
{
    public class RectOffset
    {
        public int left { get; set; }
    }
}
