/*
 * Result refinement filters; All is zero and therefore the default.
 */
namespace Music
{
    public enum RefineType
    {
        All,
        YouTube,
        OnlineMusic,
        OfflineMusic,
        AvailableOffline
    }
}
