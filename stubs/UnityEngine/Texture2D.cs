// Stands in for UnityEngine.Texture2D and UnityEngine.TextureFormat: an image that holds real
// pixels in memory. PNG and JPEG are decoded and encoded through SixLabors.ImageSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        // Row by row from the top left, as image files hold them.
        internal Color32[] m_Pixels;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
        }

        // Pixels are always kept as RGBA bytes, whatever the format asked for.
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        // A blank texture, for the engine's blank scene objects.
        public Texture2D() : this(2, 2)
        {
        }

        // There is no graphics card to upload to: readers use the pixels in memory.
        public void Apply()
        {
        }

        // Nothing is drawn here, so the screen read is blank: opaque black. destY counts from the
        // bottom row, as in Unity.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < destY + (int)source.height && y < m_Height; y++)
            {
                for (int x = destX; x < destX + (int)source.width && x < m_Width; x++)
                {
                    if (x >= 0 && y >= 0)
                        m_Pixels[(m_Height - 1 - y) * m_Width + x] = new Color32(0, 0, 0, 255);
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            using (Image<Rgba32> image = ToImage())
            using (MemoryStream stream = new MemoryStream())
            {
                image.SaveAsPng(stream);
                return stream.ToArray();
            }
        }

        public byte[] EncodeToJPG(int quality)
        {
            using (Image<Rgba32> image = ToImage())
            using (MemoryStream stream = new MemoryStream())
            {
                image.SaveAsJpeg(stream, new JpegEncoder { Quality = quality });
                return stream.ToArray();
            }
        }

        // Takes the size of the decoded image. Data that is no PNG or JPEG leaves an 8x8 red
        // placeholder and returns false, as Unity does.
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (Image<Rgba32> image = Image.Load<Rgba32>(data))
                    SetImage(image);
                return true;
            }
            catch (ImageFormatException)
            {
                m_Width = 8;
                m_Height = 8;
                m_Pixels = new Color32[64];
                Array.Fill(m_Pixels, new Color32(255, 0, 0, 255));
                return false;
            }
        }

        // For TextureScale and the encoders: the pixels as an ImageSharp image, and back.
        internal Image<Rgba32> ToImage()
        {
            return Image.LoadPixelData<Rgba32>(MemoryMarshal.Cast<Color32, Rgba32>(m_Pixels.AsSpan()), m_Width, m_Height);
        }

        internal void SetImage(Image<Rgba32> image)
        {
            m_Width = image.Width;
            m_Height = image.Height;
            m_Pixels = new Color32[m_Width * m_Height];
            image.CopyPixelDataTo(MemoryMarshal.Cast<Color32, Rgba32>(m_Pixels.AsSpan()));
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        BGRA32 = 14,
    }
}
