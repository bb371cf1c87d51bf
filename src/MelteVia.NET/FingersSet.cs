/*
 * A yes/no record per finger for native interop, with twelve fields in the same order as the
 * FingerPositions bits, left hand first.
 */
using System.Runtime.InteropServices;

namespace MelteVia.NET
{
    #pragma warning disable 1591
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct FingersSet
		{
			/// <summary>
			/// Each bool is marshalled as one byte (I1) rather than the default four-byte BOOL.
			/// With Pack = 1 the native struct is therefore 12 bytes, and field n sits at byte
			/// offset n.
			/// </summary>
			[MarshalAs(UnmanagedType.I1)]
            public bool LEFT_UNKNOWN_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool LEFT_THUMB;
			[MarshalAs(UnmanagedType.I1)]
            public bool LEFT_INDEX_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool LEFT_MIDDLE_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool LEFT_RING_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool LEFT_LITTLE_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool RIGHT_UNKNOWN_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool RIGHT_THUMB;
			[MarshalAs(UnmanagedType.I1)]
            public bool RIGHT_INDEX_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool RIGHT_MIDDLE_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool RIGHT_RING_FINGER;
			[MarshalAs(UnmanagedType.I1)]
            public bool RIGHT_LITTLE_FINGER;
		}
}
