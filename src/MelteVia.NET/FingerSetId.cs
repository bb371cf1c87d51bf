/*
 * Sequential ids for which fingers an image holds: UNKNOWN as 0, each single finger, four-finger
 * sets per hand and both thumbs. Segmentation passes one to the native extraction.
 */
namespace MelteVia.NET
{
    #pragma warning disable 1591
    public enum FingerSetId
    {
        UNKNOWN,
        RIGHT_THUMB,
        RIGHT_INDEX_FINGER,
        RIGHT_MIDDLE_FINGER,
        RIGHT_RING_FINGER,
        RIGHT_LITTLE_FINGER,
        LEFT_THUMB,
        LEFT_INDEX_FINGER,
        LEFT_MIDDLE_FINGER,
        LEFT_RING_FINGER,
        LEFT_LITTLE_FINGER,
        RIGHT_4_FINGERS,
        LEFT_4_FINGERS,
        BOTH_THUMBS
    }
}
