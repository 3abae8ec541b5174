/*
 * Actions a song item can raise, from click and context menu through library, download, queue,
 * navigation, removal and sharing.
 */
namespace Music
{
    public enum SongItemActionType
    {
        ContextMenuEnabled,
        Click,
        InfoButton,
        Info,
        AddToLibrary,
        Download,
        PlayNext,
        AddToQueue,
        AddToButton,
        AddTo,
        GoToArtist,
        GoToAlbum,
        GoToPodcast,
        Remove,
        DeleteDownload,
        DeleteFromLibrary,
        Share
    }
}
