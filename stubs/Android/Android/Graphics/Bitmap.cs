// Stand-in for Android.Graphics.Bitmap / BitmapFactory (Xamarin.Android): decodes PNG, JPEG, BMP,
// GIF, TGA with the StbImageSharp package (the decoder MonoGame itself uses) and encodes PNG with
// the BigGustave package.
namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        // RGBA, 8 bits a channel, rows top to bottom.
        private readonly byte[] pixels;

        internal Bitmap(int width, int height, byte[] rgba)
        {
            Width = width;
            Height = height;
            pixels = rgba;
        }

        internal int Width { get; }

        internal int Height { get; }

        public enum CompressFormat
        {
            Png = 1,
        }

        /// <summary>Writes the bitmap to the stream; PNG is lossless, so quality is not used.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (stream == null)
            {
                throw new Java.Lang.Throwable("stream == null");
            }
            if (quality < 0 || quality > 100)
            {
                throw new ArgumentException("quality must be 0..100");
            }
            var builder = BigGustave.PngBuilder.Create(Width, Height, true);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int at = (y * Width + x) * 4;
                    builder.SetPixel(new BigGustave.Pixel(pixels[at], pixels[at + 1], pixels[at + 2], pixels[at + 3], false), x, y);
                }
            }
            builder.Save(stream);
            return true;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no image it can decode, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || offset < 0 || length < 0 || offset + length > data.Length)
            {
                throw new IndexOutOfRangeException();
            }
            try
            {
                using (var stream = new MemoryStream(data, offset, length, false))
                {
                    var image = StbImageSharp.ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                    return new Bitmap(image.Width, image.Height, image.Data);
                }
            }
            catch (System.Exception e)
            {
                Android.Util.Log.Write("skia", "--- Failed to create image decoder with message '" + e.Message + "'");
                return null;
            }
        }
    }
}
