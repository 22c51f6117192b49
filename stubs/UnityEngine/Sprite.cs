// Stands in for UnityEngine.Sprite: a part of a texture that an image shows.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        // The part of the texture, kept for the host and the UI stand-ins to read.
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }
}
