/*
 * Shapes for a Jamendo search response: a header with a status, a code and an error message, plus
 * a list of songs carrying id, title, duration, artist, album, link, cover art and listen-count
 * stats. The SongItemImpl attribute links JamendoSong to JamendoSongItemImpl.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Music
{
    [SongItemImpl(Type = typeof(JamendoSongItemImpl))]
    public class JamendoSong
    {
        public string id { get; set; }
        public string name { get; set; } // Song name
        public int duration { get; set; } // Duration
        public string artist_name { get; set; } // Composer
        public string album_name { get; set; } // Album
        public string shorturl { get; set; } // Music link
        public string image { get; set; }// Cover art
        public Stats stats { get; set; }//MatchRelevance
    }

    public class Stats 
    {
        public long rate_listened_total { get; set; }//MatchRelevance
    }
    public class Headers
    {
        public string status { get; set; }
        public int code { get; set; }
        public string error_message { get; set; }
    }

    public class JamendoSearchResult
    {
        public Headers headers { get; set; }
        public List<JamendoSong> results { get; set; }
    }
}
