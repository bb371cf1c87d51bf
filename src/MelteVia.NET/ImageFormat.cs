/*
 * Pixel layouts; ImageExtensions.ToBitmap reads GRAY8 data as one byte per pixel.
 */
namespace MelteVia.NET
{
    #pragma warning disable 1591
    public enum ImageFormat
    {
        GRAY8,
        ARGB32
    }
}
