/*
 * Touch event states with implicit values 0, 1 and 2.
 */
namespace MelteVia.NET
{
    #pragma warning disable 1591
    public enum TouchAction
    {
        NONE,
        DOWN,
        UP
    }
}
