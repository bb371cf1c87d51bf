/*
 * Two display kinds, MONOCHROME as 0 and COLOR as 1.
 */
namespace MelteVia.NET
{
    #pragma warning disable 1591
    public enum DisplayType
    {
        MONOCHROME,
        COLOR
    }
}
