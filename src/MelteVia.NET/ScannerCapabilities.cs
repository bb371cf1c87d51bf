/*
 * Packed interop struct of four one-byte flags describing scanner hardware features.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelteVia.NET
{
    #pragma warning disable 1591
		/// <summary>
		/// The layout is four bytes, one per flag, in declaration order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ScannerCapabilities
		{
			[MarshalAs(UnmanagedType.I1)]
            public bool SupportsDisplay;       
			[MarshalAs(UnmanagedType.I1)]
            public bool SupportsTouch;    
			[MarshalAs(UnmanagedType.I1)]
            public bool SupportsBeep;    
			[MarshalAs(UnmanagedType.I1)]
            public bool SupportsRolling;     
		}
}
