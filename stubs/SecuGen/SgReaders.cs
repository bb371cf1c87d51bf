// Stand-in for the SecuGen fingerprint reader SDK. It is not SecuGen's code: two simulated readers with only
// what WebApiSelfHostWin's SecugenLibrary calls. Capture returns an error code (Ok = 0).
using System;
using Stubs;

namespace SecuGen
{
    public static class SgReaders
    {
        public const int Ok = 0, NoSuchReader = 1;

        private static readonly string[] Names = { "SecuGen SimPad 1", "SecuGen SimPad 2" };

        public static string[] Attached()
        {
            return (string[])Names.Clone();
        }

        /// <summary>A GRAY8 image of one finger on the named reader (1: 260x300, 2: 300x340).</summary>
        public static int Capture(string readerName, out byte[] pixels, out int width, out int height)
        {
            int i = Array.IndexOf(Names, readerName);
            width = 260 + 40 * i;
            height = 300 + 40 * i;
            pixels = i < 0 ? null : SimulatedFinger.Draw(width, height, 1, SimulatedFinger.Seed(readerName));
            return i < 0 ? NoSuchReader : Ok;
        }
    }
}
