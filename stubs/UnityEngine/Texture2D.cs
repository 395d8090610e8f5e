// Stand-in for Unity's UnityEngine.Texture2D (engine not available here): RGBA pixels, PNG/JPG through StbImageSharp/StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Pixels live in a CPU byte array. PNG and JPG data are decoded and PNG encoded through
    /// StbImageSharp, with FlipRows switching between its top-row-first order and the bottom-first
    /// order kept here.
    /// </summary>
    public class Texture2D : Texture
    {
        // RGBA32, the bottom row first as Unity keeps it.
        private byte[] _pixels;

        /// <summary>
        /// The format and mipmap arguments are ignored: every texture here is RGBA32 with no
        /// mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new byte[width * height * 4];
        }

        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            _pixels = FlipRows(image.Data);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(FlipRows(_pixels), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// This is empty here, while Unity's Apply uploads the changed pixels to the GPU; this stub
        /// reads them straight from its array.
        /// </summary>
        public void Apply()
        {
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length && i * 4 < _pixels.Length; i++)
            {
                _pixels[i * 4] = ToByte(colors[i].r);
                _pixels[i * 4 + 1] = ToByte(colors[i].g);
                _pixels[i * 4 + 2] = ToByte(colors[i].b);
                _pixels[i * 4 + 3] = ToByte(colors[i].a);
            }
        }

        public Color[] GetPixels()
        {
            var colors = new Color[width * height];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = new Color(_pixels[i * 4] / 255f, _pixels[i * 4 + 1] / 255f, _pixels[i * 4 + 2] / 255f, _pixels[i * 4 + 3] / 255f);
            }
            return colors;
        }

        private static byte ToByte(float v) => (byte)(Mathf.Clamp01(v) * 255f + 0.5f);

        private byte[] FlipRows(byte[] source)
        {
            var result = new byte[source.Length];
            int row = width * 4;
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(source, y * row, result, (height - 1 - y) * row, row);
            }
            return result;
        }
    }
}
