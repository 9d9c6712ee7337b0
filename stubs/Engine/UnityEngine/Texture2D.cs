// Stand-in for the engine's Texture2D: real pixels (row 0 at the bottom), with SkiaSharp as the
// image codec. There is no renderer, so ReadPixels reads a blank screen.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Object
    {
        Color32[] _pixels;

        public int width { get; private set; }
        public int height { get; private set; }
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _pixels = new Color32[width * height];
        }

        public bool LoadImage(byte[] data)
        {
            using SKBitmap bitmap = SKBitmap.Decode(data);
            if (bitmap == null)
            {
                return false;
            }
            // The format property keeps its earlier value in this stub, unlike Unity, where
            // LoadImage changes the texture's format to suit the decoded image.
            width = bitmap.Width;
            height = bitmap.Height;
            _pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    SKColor c = bitmap.GetPixel(x, height - 1 - y);
                    _pixels[y * width + x] = new Color32(c.Red, c.Green, c.Blue, c.Alpha);
                }
            }
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates outside the texture are always clamped to the nearest edge here, whereas
            // Unity clamps or repeats them according to the texture's wrap mode.
            return _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Lerp(a, b, fy);
        }

        static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        // The pixels are read where they are set: there is no GPU copy to bring up to date.
        public void Apply()
        {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, Color.black);
                }
            }
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            using SKBitmap bitmap = new SKBitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[y * width + x];
                    bitmap.SetPixel(x, height - 1 - y, new SKColor(c.r, c.g, c.b, c.a));
                }
            }
            return bitmap.Encode(SKEncodedImageFormat.Jpeg, quality).ToArray();
        }
    }
}
