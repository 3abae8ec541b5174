/*
 * Cloud playlist tab kinds: YouTube and online music, in order.
 */
namespace Music.Droid
{
    public enum CloudPlaylistTabType
    {
        YouTube, OnlineMusic
    }
}
