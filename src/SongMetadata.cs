/*
 * Holds the tags read for a song. Its strings start empty rather than null, and the duration is
 * kept in milliseconds.
 */
using System;

namespace Music
{
    public class SongMetadata
    {
        public string Title { get; set; } = string.Empty;

        public string Artist { get; set; } = string.Empty;

        public string Albumartist { get; set; } = string.Empty;

        public string Album { get; set; } = string.Empty;

        public string CoverArtUri { get; set; } = string.Empty;

        public bool IsSucceeded { get; set; }

        public long LastUpdateTimeUtcTicks { get; set; }

        public long DurationMsec { get; set; }

        public string GetArtist()
        {
            var value = Albumartist;
            // The album artist takes precedence. If it is null or empty, the track artist is used,
            // and that may itself be empty.
            if (string.IsNullOrEmpty(value))
            {
                value = Artist;
            }
            return value;
        }

        public TimeSpan GetDuration()
        {
            // Converts the stored milliseconds into a TimeSpan through the shared helper.
            return CommonUtilities.FromMilliseconds_NormalizedToNonNegativeSeconds(DurationMsec);
        }
    }
}
