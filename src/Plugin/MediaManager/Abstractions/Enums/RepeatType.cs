/*
 * Repeat modes with explicit values zero to two; None is the default.
 */
namespace Plugin.MediaManager.Abstractions.Enums
{
    public enum RepeatType
    {
        None = 0,
        RepeatOne = 1,
        RepeatAll = 2
    }
}
