/*
 * Twelve single-bit flags: the left hand uses bits 0 to 5 and the right hand bits 6 to 11, each
 * starting with an unknown finger. For example, LEFT_THUMB | RIGHT_THUMB = 2 + 128 = 130.
 */
using System;

namespace MelteVia.NET
{
    #pragma warning disable 1591
    [Flags]
    public enum FingerPositions
    {
        LEFT_UNKNOWN_FINGER = 1 << 0,
        LEFT_THUMB = 1 << 1,
        LEFT_INDEX_FINGER = 1 << 2,
        LEFT_MIDDLE_FINGER = 1 << 3,
        LEFT_RING_FINGER = 1 << 4,
        LEFT_LITTLE_FINGER = 1 << 5,
        RIGHT_UNKNOWN_FINGER = 1 << 6,
        RIGHT_THUMB = 1 << 7,
        RIGHT_INDEX_FINGER = 1 << 8,
        RIGHT_MIDDLE_FINGER = 1 << 9,
        RIGHT_RING_FINGER = 1 << 10,
        RIGHT_LITTLE_FINGER = 1 << 11
    }
}
