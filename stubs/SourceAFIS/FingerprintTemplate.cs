// Stand-in for SourceAFIS, the fingerprint template library. It is not SourceAFIS's code: a plain extractor
// whose minutiae are computed from the image passed, with only what WebApiSelfHostWin's Globals calls.
using System;
using System.Collections.Generic;

namespace SourceAFIS
{
    public struct Minutia
    {
        public int X, Y;
        public byte Angle;   // in 1/256 turns
        public byte Quality; // 0..100
        public bool Ending;  // ridge ending, else bifurcation
    }

    public class FingerprintTemplate
    {
        private const int Block = 24;

        public int Width, Height, Dpi;
        public List<Minutia> Minutiae = new List<Minutia>();

        /// <summary>
        /// One minutia in each 24x24 block that holds ridges (contrast over 100), at the block's darkest pixel,
        /// turned along the block's ridge direction; an ending where less than half the block is ridge.
        /// At most 255 minutiae, the ISO record's limit.
        /// </summary>
        public FingerprintTemplate(byte[] gray, int width, int height, int dpi)
        {
            Width = width;
            Height = height;
            Dpi = dpi;
            for (int by = 1; by + Block < height && Minutiae.Count < 255; by += Block)
            {
                for (int bx = 1; bx + Block < width && Minutiae.Count < 255; bx += Block)
                {
                    int min = 255, max = 0, dark = 0, mx = bx, my = by;
                    double gxx = 0, gyy = 0, gxy = 0;
                    for (int y = by; y < by + Block; y++)
                    {
                        for (int x = bx; x < bx + Block; x++)
                        {
                            int v = gray[y * width + x];
                            if (v < min) { min = v; mx = x; my = y; }
                            max = Math.Max(max, v);
                            if (v < 128) dark++;
                            double gx = gray[y * width + x + 1] - gray[y * width + x - 1];
                            double gy = gray[(y + 1) * width + x] - gray[(y - 1) * width + x];
                            gxx += gx * gx;
                            gyy += gy * gy;
                            gxy += gx * gy;
                        }
                    }
                    if (max - min <= 100) continue;
                    double ridge = 0.5 * Math.Atan2(2 * gxy, gxx - gyy) + Math.PI / 2;
                    Minutiae.Add(new Minutia
                    {
                        X = mx,
                        Y = my,
                        Angle = (byte)((int)Math.Round(ridge / (2 * Math.PI) * 256) & 255),
                        Quality = (byte)((max - min) * 100 / 255),
                        Ending = dark * 2 < Block * Block,
                    });
                }
            }
        }
    }
}
