/*
 * Sync modes; Disabled is zero, so an unset mode means disabled.
 */
namespace Music
{
    public enum YouTubePlaylistSyncModeEnum
    { 
        Disabled,
        FromUserOnly,
        FromUserOnlyThenBackground,
        FromUserOnlyOrFirstTimeOnly,
        Background
    }
}
