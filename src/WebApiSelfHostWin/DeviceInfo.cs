using System.Collections.Generic;

namespace WebApiSelfHostWin
{
    /// <summary>
    /// The answer to listing or selecting a scanner: the devices, or the objects the selected one can scan,
    /// and ErrMsg when the scanner's SDK failed.
    /// </summary>
    public class DeviceInfo : Classes.Devices
    {
        public string ErrMsg { get; set; }
        public List<string> ObjectsToScanList { get; set; }

        public DeviceInfo()
        {
            ObjectsToScanList = new List<string>();
        }
    }
}
