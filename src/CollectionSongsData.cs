namespace Music;

/// <summary>
/// The library's song table, keyed by unique id and saved apart from CollectionData, so playlist
/// changes do not rewrite every song.
/// </summary>
public class CollectionSongsData
{
    public static readonly StorageInstance<CollectionSongsData> Store = new StorageInstance<CollectionSongsData>(OnLoaded, OnPrepared);

    private static void OnLoaded(CollectionSongsData instance)
    {
        instance.Songs ??= new OrdinalIgnoreCaseDictionary<CollectionSongItem>();
    }

    /// <summary>
    /// The library's views are built from the loaded songs.
    /// </summary>
    private static void OnPrepared(CollectionSongsData instance)
    {
        CollectionData.Store.Instance.InvalidateViews(songsView: true, artistAlbumsView: true);
    }

    public OrdinalIgnoreCaseDictionary<CollectionSongItem> Songs { get; set; }
}
