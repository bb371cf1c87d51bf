/*
 * Analyses that can be combined; ScannerViewModel passes NONE (0) to request none.
 */
using System;

namespace MelteVia.NET
{
    #pragma warning disable 1591
    [Flags]
    public enum ImageContentAnalysis
    {
        NONE = 0,
        ATTACK_DETECTION = 1,
        NFIQ2 = 2
    }
}
