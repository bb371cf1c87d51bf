using System.Collections.Generic;

namespace WebApiSelfHostWin
{
    public static class MainClass
    {
        /// <summary>
        /// The GreenBit device names of the last listing, in the SDK's order, so that a name's index is
        /// the SDK's device index. Replaced whole, never changed in place, as requests run on many threads.
        /// </summary>
        public static List<string> DevicesList = new List<string>();
    }
}
