/*
 * Holds SoundCloud track, user and playlist records, search and media result shapes, and the impl
 * that turns a track record into display values. SoundCloudSong carries SongItemImplAttribute, so
 * SongItemImpl.Get builds a SoundCloudSongItemImpl from it. The impl sanitizes and copies the
 * fields it needs once, in its constructor. Only the HTML long description is filled later, by
 * GetHtmlLongDescription, which asks SoundCloudProvider for the full track when the record carries
 * no description.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Music
{
    [SongItemImpl(Type = typeof(SoundCloudSongItemImpl))]
    public class SoundCloudSong
    {
        // SC sanitizes in %3c
        [System.Xml.Serialization.XmlIgnore]// this data field is added after 1.7.2
        public string description { get; set; }
        public long id { get; set; }
        public User user { get; set; }
        public string title { get; set; }
        public string permalink_url { get; set; }
        public string artwork_url { get; set; }
        public int duration { get; set; }
        /// <summary>
        /// Nullable. Only a positive count produces a plays entry in the descriptions.
        /// </summary>
        public long? playback_count { get; set; }
        public string SpotifyTrackId { get; set; } = string.Empty;
        public string SpotifyArtistId { get; set; } = string.Empty;
    }

    public class User
    {
        public string avatar_url { get; set; }
        public string username { get; set; }
    }


    // playlist
    public class SoundCloudPlaylist 
    {
        public long id { get; set; }
        public int track_count { get; set; }
        public string description { get; set; }
        public string title { get; set; }
        public string artwork_url { get; set; }

        public User user { get; set; }

        public List<SoundCloudSong> tracks { get; set; }
    }

    public class SoundCloudSearchResult 
    {
        public List<SoundCloudSong> collection { get; set; }
    }

    public class SoundCloudPlaylistSearchResult 
    {
        public List<SoundCloudPlaylist> collection { get; set; }
    }

    public class SoundCloudReturnDetailJson
    {
        public SoundCloudReturnMediaJson media { get; set; }
    }

    public class SoundCloudReturnMediaJson
    {
        public List<SoundCloudReturnTranscodingsJson> transcodings { get; set; }
    }

    public class SoundCloudReturnTranscodingsJson
    {
        public string url { get; set; }
    }

    public class Media
    {
        public string url { get; set; }
    }

    public sealed class SoundCloudSongItemImpl : OnlineSongItemImpl
    {
        public override string ImplType { get; }

        // Like: "117636341"
        public override string UriRetrieverKey { get; }

        public override string Name { get; }

        public override string Artist { get; }
        public override string Album { get; }
        public override string HtmlLongDescription => htmlLongDescription;

        public override TimeSpan Duration { get; }
        public override string[] AdditionalDescriptions { get; }

        public override string CoverArtUri { get; }
        public override string CoverArtUriLarge { get; }
        public override MetadataType MissingMetadata => MetadataType.None;



        /// <summary>
        /// Used only to build the link header of the long description.
        /// </summary>
        private readonly string permalinkUrl;
        private readonly string description;
        /// <summary>
        /// Starts empty and is replaced by GetHtmlLongDescription, so HtmlLongDescription stays
        /// empty until that method has stored a result.
        /// </summary>
        private string htmlLongDescription;

        public SoundCloudSongItemImpl(SoundCloudSong data)
        {
            ImplType = AppSettingsData.SoundCloudTitle;
            // The track id, formatted with the invariant culture, is the retriever key that the
            // provider also turns into the UniqueId.
            UriRetrieverKey = data.id.ToString(CultureInfo.InvariantCulture);

            Name = data.title.Sanitize();
            Artist = data.user?.username.Sanitize();
            Album = string.Empty;
            Duration = data.duration.FromMilliseconds_NormalizedToNonNegativeSeconds();
            permalinkUrl = data.permalink_url.Sanitize();
            description = data.description.Sanitize();
            htmlLongDescription = string.Empty;
            AdditionalDescriptions = Array.Empty<string>();
            // A null count compares as false, so tracks without a count keep an empty description
            // array.
            if (data.playback_count > 0)
            {
                var plays = AppResource.String.song_info_plays.FormatUnicodeWrap(data.playback_count.Value.KiloFormat());
                AdditionalDescriptions = new[] { plays };
            }

            // The large cover swaps the "-large." size token, so "x-large.jpg" becomes
            // "x-t500x500.jpg". A URI without the token is reused unchanged, and a null URI stays
            // null.
            CoverArtUri = data.artwork_url.Sanitize();
            // Note data.artwork_url: maybe not exist, size not exactly "100x100"
            CoverArtUriLarge = CoverArtUri?.Replace("-large.", "-t500x500.", StringComparison.Ordinal);

            SpotifyTrackId = data.SpotifyTrackId.Sanitize();
            SpotifyArtistId = data.SpotifyArtistId.Sanitize();
        }

        public override IPlayableProvider Provider => SoundCloudProvider.Instance;

        /// <summary>
        /// Follows the app-wide offline cache setting, which SongItem.AllowOfflineCachePlaying
        /// consults for non-YouTube online songs.
        /// </summary>
        public override bool AllowOfflineCachePlaying => AppSettingsData.Store.Instance.AllowOfflineCachePlaying();

        public string SpotifyTrackId { get; }
        public string SpotifyArtistId { get; }

        /// <summary>
        /// Resolves in three steps: a description already stored, then the header plus the record's
        /// own description, then a network fetch by track id. Successful results are stored in
        /// htmlLongDescription. A failed fetch returns only the header without storing it, so the
        /// next call tries again.
        /// </summary>
        public async Task<string> GetHtmlLongDescription()
        {
            if (!string.IsNullOrWhiteSpace(HtmlLongDescription))
            {
                return HtmlLongDescription;
            }

            // clickable title link with actual title
            // from ux rule, a ahref title must be the external Url domain only
            var header = string.Empty;
            if (!string.IsNullOrWhiteSpace(permalinkUrl))
            {
                // The link text is the provider title rather than the song title. With no
                // permalink the header stays empty.
                header += $"<p><a href='{permalinkUrl}'>{AppSettingsData.SoundCloudTitle}</a></p>";
            }

            if (!string.IsNullOrEmpty(description))
            {
                return htmlLongDescription = header + description;
            }

            // fetch a single song
            // The description is html-encoded string
            var result = await SoundCloudProvider.LoadSingleSongDetail(UriRetrieverKey).ConfigureAwait(false);
            if (result.Code == ResultCode.Success)
            {
                return htmlLongDescription = header + result.Result.description.Sanitize();
            }

            return header;
        }
    }
}
