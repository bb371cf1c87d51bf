/*
 * Scanner models with explicit numeric codes; zero means unknown.
 */
namespace MelteVia.NET
{
    #pragma warning disable 1591
    public enum ScannerType
    {
        UNKNOWN = 0,
        LT_QUATTRO = 150,
        LT_QUATTRO_COMPACT = 170
    }
}
