using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SourceAFIS;
using SourceAFIS.API;
using Wsq;

namespace WebApiSelfHostWin
{
    public static class Globals
    {
        // Set by the request threads, read by the thread that writes the live stream.
        public static volatile bool StartStream;

        /// <summary>Base64 of the ISO/IEC 19794-2 minutiae record of the print in bmp (500 ppi).</summary>
        public static string BmpToISO(Bitmap bmp)
        {
            var template = new FingerprintTemplate(ToGray(bmp), bmp.Width, bmp.Height, 500);
            return Convert.ToBase64String(IsoRecord.Write(template));
        }

        /// <summary>Base64 of the WSQ file of bmp; bitrate is in hundredths of a bit per pixel (75 = 0.75).</summary>
        public static string CompressToWSQ(Bitmap bmp, int bitrate, int ppi)
        {
            return Convert.ToBase64String(WsqEncoder.Encode(ToGray(bmp), bmp.Width, bmp.Height, bitrate / 100.0, ppi));
        }

        /// <summary>One gray level a pixel: the mean of its red, green and blue.</summary>
        private static byte[] ToGray(Bitmap bmp)
        {
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            var row = new byte[data.Stride];
            var gray = new byte[bmp.Width * bmp.Height];
            for (int y = 0; y < bmp.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, data.Stride);
                for (int x = 0; x < bmp.Width; x++)
                {
                    gray[y * bmp.Width + x] = (byte)((row[3 * x] + row[3 * x + 1] + row[3 * x + 2]) / 3);
                }
            }
            bmp.UnlockBits(data);
            return gray;
        }
    }
}
