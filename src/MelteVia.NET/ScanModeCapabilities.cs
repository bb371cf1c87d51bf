/*
 * Packed interop struct of three one-byte flags describing which scan modes are available.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelteVia.NET
{
    #pragma warning disable 1591
		/// <summary>
		/// Pack = 1 with I1 bools gives a three-byte layout with no padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ScanModeCapabilities
		{
			[MarshalAs(UnmanagedType.I1)]
            public bool SupportsScanMode;       
			[MarshalAs(UnmanagedType.I1)]
            public bool SupportsAutoScan;    
			[MarshalAs(UnmanagedType.I1)]
            public bool SupportsManualScan;    
		}
}
