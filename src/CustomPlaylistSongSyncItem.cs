namespace Music;

/// <summary>
/// One song of one custom playlist, as sync records it. Two items are equal when they name the same
/// playlist (ignoring case, as playlists are matched) and the same song, so sets hold each pair once.
/// </summary>
public sealed class CustomPlaylistSongSyncItem : IEquatable<CustomPlaylistSongSyncItem>
{
    public string PlaylistName { get; set; }

    public string SongUniqueId { get; set; }

    public static CustomPlaylistSongSyncItem Create(PlaylistSongItem song, string playlistName)
    {
        return new CustomPlaylistSongSyncItem { PlaylistName = playlistName, SongUniqueId = song.UniqueId };
    }

    public bool Equals(CustomPlaylistSongSyncItem other)
    {
        return other != null
            && StringComparer.CurrentCultureIgnoreCase.Equals(PlaylistName, other.PlaylistName)
            && StringComparer.OrdinalIgnoreCase.Equals(SongUniqueId, other.SongUniqueId);
    }

    public override bool Equals(object obj) => Equals(obj as CustomPlaylistSongSyncItem);

    public override int GetHashCode()
    {
        return HashCode.Combine(StringComparer.CurrentCultureIgnoreCase.GetHashCode(PlaylistName ?? string.Empty), StringComparer.OrdinalIgnoreCase.GetHashCode(SongUniqueId ?? string.Empty));
    }
}
