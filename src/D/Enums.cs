namespace Music.D
{
    public static class Enums
    {
        /// <summary>
        /// Action ids that the list rows invoke on their item's action, whatever the item type.
        /// </summary>
        public static class DeviceActionName
        {
            public const int Play = (int)PlaylistItemActionType.PlayClick;
            /// <summary>
            /// A swiped row leaves the list it is shown in: the queue or the playlist.
            /// </summary>
            public const int RemoveFromMusicLibrary = (int)SongItemActionType.Remove;
        }
    }
}
