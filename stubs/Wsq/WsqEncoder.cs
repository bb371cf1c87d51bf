// Stand-in for a WSQ (Wavelet Scalar Quantization) fingerprint image encoder. It is not any WSQ library's
// code and does no wavelet compression: between WSQ's markers and frame header it stores the image's
// pixels quantized by the bitrate and run-length coded, so its bytes are computed from the image passed.
using System;
using System.Collections.Generic;
using System.Text;

namespace Wsq
{
    public static class WsqEncoder
    {
        private const int SOI = 0xFFA0, EOI = 0xFFA1, SOF = 0xFFA2, SOB = 0xFFA3, COM = 0xFFA8;

        public static byte[] Encode(byte[] gray, int width, int height, double bitrate, int ppi)
        {
            var b = new List<byte>();
            void U16(int v) { b.Add((byte)(v >> 8)); b.Add((byte)v); }
            int step = Math.Max(1, (int)Math.Round(12 / bitrate));
            byte[] comment = Encoding.ASCII.GetBytes("PPI " + ppi);
            U16(SOI);
            U16(COM);
            U16(2 + comment.Length);
            b.AddRange(comment);
            U16(SOF);
            U16(17);
            b.Add(0);   // black
            b.Add(255); // white
            U16(height);
            U16(width);
            b.Add(0);   // scale exponent
            U16(step);  // scale: the quantization step
            b.Add(0);
            U16(0);     // shift
            b.Add(2);   // encoder
            U16(0);     // software
            U16(SOB);
            U16(3);
            b.Add(0);
            // Runs of (count, level): neither byte reaches 0xFF, so no marker shows up inside the data.
            for (int i = 0; i < gray.Length;)
            {
                byte level = (byte)Math.Min(254, gray[i] / step);
                int n = 1;
                while (n < 254 && i + n < gray.Length && Math.Min(254, gray[i + n] / step) == level) n++;
                b.Add((byte)n);
                b.Add(level);
                i += n;
            }
            U16(EOI);
            return b.ToArray();
        }
    }
}
