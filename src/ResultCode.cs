/*
 * Outcome codes for operations, covering success, connectivity, permission, storage, YouTube
 * player and HTTP status failures.
 */
namespace Music
{
    public enum ResultCode
    {
        /// <summary>
        /// Error is zero, so an unassigned or default ResultCode reads as Error rather than
        /// Success.
        /// </summary>
        Error,
        Success,
        HttpError,
        NoConnectivity,
        Unreachable,
        YouTubeScreenOff,
        DisplayOverOtherAppsPermissionDenied,
        CloudPlaylistBlobNotFound,
        SessionRace,
        DeviceStorageFileNotFound,
        DeviceStoragePermissionDenied,
        DeviceStorageOpenFileStreamException,
        YouTubeSongNotFound,
        YouTubeProjector_Unsettled,
        YouTubeProjector_Paused,
        YouTubeProjector_ActivityBaseNotRunning,
        YouTubeProjector_ActivityBaseNull,
        YouTubeProjector_FloatingNotShown,
        YouTubePlayerView_UnableToAddWindow,
        /// <summary>
        /// These enum values are positional; the HTTP number appears only in the name.
        /// </summary>
        NotModified_304,
        BadRequest_400,
        Unauthorized_401,
        Forbidden_403,
        NotFound_404,
        InternalServerError_500,
        BadGateway_502,
        ServiceUnavailable_503
    }
}
