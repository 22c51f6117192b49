// Stands in for TextureScale, the widely copied Unity wiki script: resizes a texture's pixels in
// place with bilinear filtering, and turns a texture a quarter turn to the left (RotateLeft in
// the selfie windows calls it; three turns make one to the right). Done through ImageSharp.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        using (Image<Rgba32> image = tex.ToImage())
        {
            image.Mutate(x => x.Resize(newWidth, newHeight, KnownResamplers.Triangle));
            tex.SetImage(image);
        }
    }

    public static Texture2D rotateTexture(Texture2D tex)
    {
        using (Image<Rgba32> image = tex.ToImage())
        {
            image.Mutate(x => x.Rotate(RotateMode.Rotate270));
            Texture2D rotated = new Texture2D(image.Width, image.Height);
            rotated.SetImage(image);
            return rotated;
        }
    }
}
