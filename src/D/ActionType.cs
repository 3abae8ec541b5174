namespace Music.D
{
    /// <summary>
    /// Action ids of the playlist page's header, for the playlist's toolbar action.
    /// </summary>
    public static class ActionType
    {
        public const int ToggleSubscribe = (int)PlaylistItemActionType.ToggleSubscribe;
        public const int AddSongs = (int)PlaylistItemActionType.AddSongs;
        public const int ToggleOffline = (int)PlaylistItemActionType.ToggleOffline;
    }
}
