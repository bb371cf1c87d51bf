// Shared by the GreenBit and SecuGen stand-ins (stubs/GreenBit, stubs/SecuGen): draws the grayscale image
// that a simulated scanner captures. It is not any vendor's code.
using System;

namespace Stubs
{
    internal static class SimulatedFinger
    {
        /// <summary>
        /// A GRAY8 image: white (255) around `fingers` dark ridged ovals side by side. The seed sets the ridge
        /// period, the core and the ridges' wobble, so each device and object gives its own print.
        /// </summary>
        public static byte[] Draw(int width, int height, int fingers, int seed)
        {
            var pixels = new byte[width * height];
            double period = 7 + seed % 4, wobble = 2 + seed % 3, shift = seed % 11 - 5;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double cx = (x * fingers / width + 0.5) * width / fingers, cy = height / 2.0;
                    double dx = (x - cx) / (0.4 * width / fingers), dy = (y - cy) / (0.42 * height);
                    byte v = 255;
                    if (dx * dx + dy * dy < 1)
                    {
                        double px = x - cx - shift * 2, py = y - cy + shift * 3;
                        double r = Math.Sqrt(px * px + py * py) + 4 * Math.Sin(wobble * Math.Atan2(py, px));
                        v = (byte)(130 + 110 * Math.Sin(2 * Math.PI * r / period));
                    }
                    pixels[y * width + x] = v;
                }
            }
            return pixels;
        }

        public static int Seed(string text)
        {
            int seed = 17;
            foreach (char c in text)
            {
                seed = (seed * 31 + c) & 0xFFFFFF;
            }
            return seed;
        }
    }
}
