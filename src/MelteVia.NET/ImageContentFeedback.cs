/*
 * Results of checking an image's content: OK, no finger, or too few fingers.
 */
namespace MelteVia.NET
{
    #pragma warning disable 1591
    public enum ImageContentFeedback
    {
        OK,
        NO_FINGER,
        TOO_FEW_FINGERS
    }
}
