// Stand-in for the GreenBit fingerprint scanner SDK (GBMSAPI). It is not GreenBit's code: two simulated
// devices with only what WebApiSelfHostWin's GreenBit class calls. Each call returns an error code (Ok = 0).
using System;
using Stubs;

namespace GBMSAPI_NET
{
    public static class GbScanners
    {
        public const int Ok = 0, NoSuchDevice = 1, NoCurrentDevice = 2, CannotScanObject = 3;

        private static readonly string[] Errors = { "ok", "no such device", "no device selected", "the device cannot scan that object" };
        private static readonly string[] Names = { "GreenBit SimScan A", "GreenBit SimScan B" };
        private static readonly string[][] Objects =
        {
            new[] { "FLAT_RIGHT_INDEX", "FLAT_LEFT_INDEX", "FLAT_RIGHT_THUMB" },
            new[] { "FLAT_RIGHT_INDEX", "FLAT_4_RIGHT", "FLAT_4_LEFT", "FLAT_2_THUMBS" },
        };
        private static volatile int current = -1;

        public static int ListDevices(out string[] names)
        {
            names = (string[])Names.Clone();
            return Ok;
        }

        public static int SetCurrentDevice(int index)
        {
            if (index < 0 || index >= Names.Length) return NoSuchDevice;
            current = index;
            return Ok;
        }

        public static int ListScannableObjects(out string[] objects)
        {
            int c = current;
            objects = c < 0 ? null : (string[])Objects[c].Clone();
            return c < 0 ? NoCurrentDevice : Ok;
        }

        /// <summary>A GRAY8 image of the object on the current device (A: 320x400, B: 640x480).</summary>
        public static int Capture(string objectName, out byte[] pixels, out int width, out int height)
        {
            int c = current;
            pixels = null;
            width = c == 1 ? 640 : 320;
            height = c == 1 ? 480 : 400;
            if (c < 0) return NoCurrentDevice;
            if (Array.IndexOf(Objects[c], objectName) < 0) return CannotScanObject;
            int fingers = objectName.Contains("4") ? 4 : objectName.Contains("2") ? 2 : 1;
            pixels = SimulatedFinger.Draw(width, height, fingers, SimulatedFinger.Seed(Names[c] + objectName));
            return Ok;
        }

        public static string ErrorText(int code)
        {
            return code >= 0 && code < Errors.Length ? Errors[code] : "unknown error";
        }
    }
}
