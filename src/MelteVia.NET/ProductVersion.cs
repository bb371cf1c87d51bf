/*
 * Major, minor and patch numbers as three packed ints for native interop.
 */
using System.Runtime.InteropServices;

namespace MelteVia.NET
{
    #pragma warning disable 1591
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ProductVersion
		{
            public int Major;
            public int Minor;
            public int Patch;
		}
}
