/*
 * Maps a Jamendo track record into an immutable online song entry. Each text field is sanitized in
 * the constructor. The description becomes a link to the track's short URL when one exists, and
 * the listen count becomes a formatted plays tag only when it is positive. Metadata is reported as
 * complete, and playback resolves through the Jamendo provider using the track id.
 */
using System;

namespace Music
{
    public sealed class JamendoSongItemImpl : OnlineSongItemImpl
    {
        public JamendoSongItemImpl(JamendoSong data)
        {
            ImplType = AppResource.String.title_jamendo;

            UriRetrieverKey = CommonUtilities.Sanitize(data.id);

            Name = CommonUtilities.Sanitize(data.name);
            Artist = CommonUtilities.Sanitize(data.artist_name);
            Album = CommonUtilities.Sanitize(data.album_name);
            // The record's duration is given in seconds.
            Duration = CommonUtilities.FromSeconds_NormalizedToNonNegativeSeconds(data.duration);
            HtmlLongDescription = string.Empty;
            // A missing or whitespace-only short URL leaves the description empty instead of
            // producing an empty link.
            if (!string.IsNullOrWhiteSpace(data.shorturl))
            {
                HtmlLongDescription = $"<p><a href='{CommonUtilities.Sanitize(data.shorturl)}'>{AppResource.String.title_jamendo}</a></p>";
            }
            AdditionalDescriptions = Array.Empty<string>();
            // This comparison is false when stats is null, so a missing stats block and a zero
            // count both produce no tag.
            if (data.stats?.rate_listened_total > 0)
            {
                // The count is shortened by KiloFormat and inserted into the localized plays text.
                var p = PlatformUtilities.FormatUnicodeWrap(AppResource.String.song_info_plays, CommonUtilities.KiloFormat(data.stats.rate_listened_total));
                AdditionalDescriptions = new[] { p };
            }
            CoverArtUri = CommonUtilities.Sanitize(data.image);
            // This source supplies only one image, so there is no large cover.
            CoverArtUriLarge = string.Empty;
        }

        public override string ImplType { get; }

        public override string UriRetrieverKey { get; }

        public override string Name { get; }

        public override string Artist { get; }

        public override string Album { get; }

        public override string HtmlLongDescription { get; }

        public override TimeSpan Duration { get; }

        public override string[] AdditionalDescriptions { get; }

        public override string CoverArtUri { get; }

        public override string CoverArtUriLarge { get; }

        public override MetadataType MissingMetadata => MetadataType.None;

        public override IPlayableProvider Provider => JamendoProvider.Instance;
    }
}
