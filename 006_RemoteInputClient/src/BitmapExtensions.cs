/*
 * Scales and tints GDI+ bitmaps and turns them into WPF image sources. Each method leaves its
 * input unchanged and returns a new object. ResizeBitmap and Multiply always produce 32-bit ARGB
 * bitmaps, whatever the source format. ToImageSource passes the bitmap through an in-memory PNG so
 * that WPF can show it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RemoteInput.Client
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Returns a new bitmap of the given size; the caller disposes it.
        /// </summary>
        public static Bitmap ResizeBitmap(this Bitmap bitmap, int width, int height)
        {
            // An ARGB target starts fully transparent, so transparent parts of the source stay
            // transparent after scaling.
            var result = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(bitmap, 0, 0, width, height);
            }

            return result;
        }

        /// <summary>
        /// Returns a new bitmap whose colour channels are multiplied by red/255, green/255 and
        /// blue/255; alpha stays.
        /// </summary>
        public static Bitmap Multiply(this Bitmap bitmap, byte red, byte green, byte blue)
        {
            var result = new Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    System.Drawing.Color pixel = bitmap.GetPixel(x, y);

                    // Each channel product is at most 255 * 255 = 65025 and the integer division
                    // truncates, so the result stays in 0..255. For example, R 200 with red 128
                    // gives 25600 / 255 = 100.
                    result.SetPixel(x, y, System.Drawing.Color.FromArgb(pixel.A, pixel.R * red / 255, pixel.G * green / 255, pixel.B * blue / 255));
                }
            }

            return result;
        }

        public static ImageSource ToImageSource(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad makes EndInit read the whole stream at once. The using block disposes the
                // stream as soon as the method returns.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // A frozen image is read-only and can be used from threads other than the one that
                // built it.
                image.Freeze();

                return image;
            }
        }
    }
}
