/*
 * Converts a GRAY8 Image into a 24 bpp Bitmap by copying each gray byte into the blue, green and
 * red bytes of its pixel, one row at a time.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MelteVia.NET.Demo
{
    public static class ImageExtensions
    {
        /// <summary>
        /// A 24 bpp bitmap of a GRAY8 image.
        /// </summary>
        public static Bitmap ToBitmap(this Image image)
        {
            var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            // The stride can exceed 3 * Width because GDI+ rounds rows up to a multiple of 4
            // bytes. For example, width 5 needs 15 pixel bytes in a 16-byte stride, and the extra
            // byte stays zero.
            var row = new byte[data.Stride];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = image.Data[y * image.Width + x];
                }
                // The whole stride is copied, so row must be stride-sized; Scan0 + y * Stride is
                // the start of row y.
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}
