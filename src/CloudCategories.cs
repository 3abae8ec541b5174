/*
 * Plain data shapes for a tree of cloud content: a root holds categories, and each category holds
 * playlists.
 */
using System.Collections.Generic;

namespace Music
{
    public class CloudCategories
    {
        public List<CloudCategory> Categories { get; set; }
    }

    public class CloudCategory
    {
        public string BlobName { get; set; }

        public string Name { get; set; }

        public List<CloudPlaylist> Playlists { get; set; }
    }

    /// <summary>
    /// Besides display fields and image URLs, a playlist keeps separate YouTube and SoundCloud song
    /// lists; SongCount is stored on its own and nothing here keeps it in step with those lists.
    /// </summary>
    public class CloudPlaylist
    {
        public string BlobName { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string SongExample { get; set; }

        public int SongCount { get; set; }

        public string ImageUrl { get; set; }

        public string OriginalImageUrl { get; set; }

        public List<YouTubeSong> YouTubeSongs { get; set; }

        public List<SoundCloudSong> SoundCloudSongs { get; set; }
    }
}
