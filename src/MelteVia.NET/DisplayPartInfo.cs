/*
 * Describes one display part as an id, a DisplayType and a Left/Top/Width/Height rectangle, laid
 * out in sequence with 1-byte packing for native interop.
 */
using System.Runtime.InteropServices;

namespace MelteVia.NET
{
    #pragma warning disable 1591
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct DisplayPartInfo
		{
            public int Ident;
            public DisplayType DisplayType;
            public int Left;
            public int Top;
            public int Width;
            public int Height;
		}
}
