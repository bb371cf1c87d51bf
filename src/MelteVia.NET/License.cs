/*
 * A license entry: an int id and a name held inline as an ANSI buffer of TL_MAX_STRING_SIZE + 1
 * characters.
 */
using System.Runtime.InteropServices;

namespace MelteVia.NET
{
    #pragma warning disable 1591
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
		public struct License
		{
            public int Id;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = SafeNativeMethods.TL_MAX_STRING_SIZE + 1)]
            public string Name;
		}
}
