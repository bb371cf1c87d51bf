/*
 * Adapts the GreenBit SDK's error-code calls to DeviceInfo and Fingerprints results. Each method
 * checks the code and either fills the result or sets ErrMsg from the SDK's error text. GetDevices
 * also replaces MainClass.DevicesList. SelectDevice sets the SDK's current device, which Capture
 * then uses.
 */
using System.Collections.Generic;
using GBMSAPI_NET;

namespace WebApiSelfHostWin
{
    /// <summary>The GreenBit scanners, through the GreenBit SDK. The SDK keeps the current device.</summary>
    public class GreenBit
    {
        public DeviceInfo GetDevices()
        {
            var info = new DeviceInfo();
            string[] names;
            int err = GbScanners.ListDevices(out names);
            if (err != GbScanners.Ok)
            {
                info.ErrMsg = Error(err);
                return info;
            }
            // A failed listing returns earlier, so DevicesList keeps the previous listing.
            MainClass.DevicesList = new List<string>(names);
            info.DevicesList.AddRange(names);
            return info;
        }

        /// <summary>Makes device `index` of MainClass.DevicesList the current one and lists what it can scan.</summary>
        public DeviceInfo SelectDevice(int index)
        {
            var info = new DeviceInfo();
            string[] objects = null;
            int err = GbScanners.SetCurrentDevice(index);
            // Objects are listed only when selecting succeeded; otherwise err keeps the selection
            // error, for example NoSuchDevice for an index outside the devices.
            if (err == GbScanners.Ok) err = GbScanners.ListScannableObjects(out objects);
            if (err != GbScanners.Ok) info.ErrMsg = Error(err);
            else info.ObjectsToScanList.AddRange(objects);
            return info;
        }

        public Fingerprints Capture(string objectName)
        {
            // DeviceName is set before the capture, so an error result still names the device.
            var fp = new Fingerprints { DeviceName = "greenbit" };
            byte[] pixels;
            int width, height;
            int err = GbScanners.Capture(objectName, out pixels, out width, out height);
            if (err != GbScanners.Ok) fp.ErrMsg = Error(err);
            else fp.SetImage(pixels, width, height);
            return fp;
        }

        private static string Error(int code)
        {
            return "GreenBit: " + GbScanners.ErrorText(code);
        }
    }
}
