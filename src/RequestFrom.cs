/*
 * Request origins; NonUI is zero, so it is the default.
 */
namespace Music
{
    public enum RequestFrom
    {
        NonUI,

        FromUser_MainUI,

        FromUser_Notification_MediaSession_FloatingView
    }
}
