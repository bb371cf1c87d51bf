/*
 * Bit flags for one hand's fingers that can be combined; for example, THUMB | INDEX_FINGER = 3.
 */
using System;

namespace MelteVia.NET
{
    #pragma warning disable 1591
    [Flags]
    public enum FingerId
    {
        NONE = 0,
        THUMB = 1,
        INDEX_FINGER = 2,
        MIDDLE_FINGER = 4,
        RING_FINGER = 8,
        LITTLE_FINGER = 16
    }
}
