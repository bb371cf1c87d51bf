/*
 * Holds the device names returned to the client, starting with an empty list.
 */
using System.Collections.Generic;

namespace WebApiSelfHostWin.Classes
{
    public class Devices
    {
        public List<string> DevicesList { get; set; }
        public Devices()
        {
            DevicesList = new List<string>();
        }
    }
}
