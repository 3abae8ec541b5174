using System.Collections.Generic;

namespace Music
{
    [SongItemImpl(Type = typeof(DropboxSongItemImpl))]
    public class DropboxSong
    {
        /// <summary>
        /// Without file extension.
        /// </summary>
        public string name { get; set; } // Song name without file extension
        public string id { get; set; }
    }

    public class SearchMatchV2
    {
        public MetadataV2 metadata { get; set; }
    }

    public class MetadataV2
    {
        public DropboxSong metadata { get; set; }
    }

    public class DropboxQueryResult
    {
        public List<SearchMatchV2> matches { get; set; }
        /// <summary>
        /// When true, call again with the cursor and the same search query.
        /// </summary>
        public bool has_more { get; set; } // If true call this API again with latest cursor (pass search query too)

        public string cursor { get; set; } // Use this to retrieve next batch of data
    }

    public class DropboxLatestCursorJson
    {
        /// <summary>
        /// Used to retrieve the list of changed songs.
        /// </summary>
        public string cursor { get; set; } // Use this to retrieve the list of change song
    }

    public class DropboxChangesResult
    {
        public List<DropboxSong> entries { get; set; }
    }
}
