/*
 * Turns a YouTube video record into a song entry. The constructor fixes the displayed fields:
 * sanitized title and channel, a duration parsed from the contentDetails string, a year tag and a
 * view-count tag when present, and small and large thumbnails chosen by fallback. The HTML
 * description is built lazily. GetHtmlLongDescription stores its result in htmlLongDescription,
 * which HtmlLongDescription then exposes. It builds from the stored plain description, or fetches
 * the snippet again when there is none. Playback URIs come from the YouTube provider, keyed by the
 * video id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music
{
    public sealed class YouTubeSongItemImpl : SongItemImpl
    {
        /// <summary>
        /// The sanitized plain description from the record, kept only to build the HTML version
        /// later.
        /// </summary>
        private readonly string description;
        /// <summary>
        /// Starts empty and is filled by GetHtmlLongDescription. Until then, HtmlLongDescription
        /// returns an empty string.
        /// </summary>
        private string htmlLongDescription;

        public YouTubeSongItemImpl(YouTubeSong data)
        {
            ImplType = AppResource.String.title_youtube;

            // data.id is read without a null check, so the record must carry an id.
            UriRetrieverKey = CommonUtilities.Sanitize(data.id.videoId);
            Name = CommonUtilities.Sanitize(data.snippet?.title ?? string.Empty);
            Artist = CommonUtilities.Sanitize(data.snippet?.channelTitle ?? string.Empty);
            Album = string.Empty;
            if (!string.IsNullOrEmpty(data.contentDetails?.duration))
            {
                Duration = DateTimeFormatHelper.ParseYouTubeTimeSpan(data.contentDetails.duration);
            }
            else
            {
                Duration = TimeSpan.Zero;
            }

            description = CommonUtilities.Sanitize(data.snippet?.description);
            htmlLongDescription = string.Empty;

            var additionalDescriptions = new List<string>();
            if (!string.IsNullOrEmpty(data.snippet?.publishedAt))
            {
                var publishedDate = DateTimeFormatHelper.ParseInternetDateTime(data.snippet.publishedAt);
                // Only the publishing year is shown as a tag.
                additionalDescriptions.Add(DateTimeFormatHelper.ToYearString(publishedDate));
            }

            // This comparison is false when statistics is null, so no views tag is added.
            if (data.statistics?.viewCount > 0)
            {
                var p = PlatformUtilities.FormatUnicodeWrap(AppResource.String.song_info_views, CommonUtilities.KiloFormat(data.statistics.viewCount));
                additionalDescriptions.Add(p);
            }

            AdditionalDescriptions = additionalDescriptions.ToArray();

            var thumbnail = data.snippet?.thumbnails;
            // With no thumbnails at all, both cover properties stay null.
            if (thumbnail != null)
            {
                CoverArtUri = CommonUtilities.Sanitize(thumbnail.medium?.url);
                // The small cover prefers the medium thumbnail and falls back to the default one.
                if (string.IsNullOrEmpty(CoverArtUri))
                {
                    CoverArtUri = CommonUtilities.Sanitize(thumbnail.@default?.url);
                }

                // The large cover prefers maxres, then standard, then high. The high URL may
                // itself be null.
                if (!string.IsNullOrWhiteSpace(thumbnail.maxres?.url))
                {
                    CoverArtUriLarge = CommonUtilities.Sanitize(thumbnail.maxres.url);
                }
                else if (!string.IsNullOrWhiteSpace(thumbnail.standard?.url))
                {
                    CoverArtUriLarge = CommonUtilities.Sanitize(thumbnail.standard.url);
                }
                else
                {
                    CoverArtUriLarge = CommonUtilities.Sanitize(thumbnail.high?.url);
                }
            }

            SpotifyTrackId = CommonUtilities.Sanitize(data.SpotifyTrackId);
            SpotifyArtistId = CommonUtilities.Sanitize(data.SpotifyArtistId);
        }

        public override string ImplType { get; }

        public override string UriRetrieverKey { get; }
        
        public override string Name { get; }

        public override string Artist { get; }

        public override string Album { get; }

        public override string HtmlLongDescription => htmlLongDescription;

        public override TimeSpan Duration { get; }

        public override string[] AdditionalDescriptions { get; }

        public override string CoverArtUri { get; }

        public override string CoverArtUriLarge { get; }

        public override string LocalUri => string.Empty;

        public override MetadataType MissingMetadata => MetadataType.None;

        public override IPlayableProvider Provider => YouTubeProvider.Instance;

        public string SpotifyTrackId { get; }

        public string SpotifyArtistId { get; }

        public override Task<OperationResult<string>> GetUri(bool fromUser, bool download)
        {
            return Provider.GetPlayUri(UriRetrieverKey, fromUser, download);
        }

        public async Task<string> GetHtmlLongDescription()
        {
            // Once a description has been built, later calls return it without any work.
            if (!string.IsNullOrWhiteSpace(HtmlLongDescription))
            {
                return HtmlLongDescription;
            }

            var url = "https://www.youtube.com/watch?v=" + UriRetrieverKey;
            var header = $"<p><a href='{url}'>{AppResource.String.title_youtube}</a></p>";

            // A stored description avoids a network call entirely.
            if (!string.IsNullOrEmpty(description))
            {
                return htmlLongDescription = header + description;
            }

            // Otherwise a one-entry dictionary is keyed by the video id. The code reads
            // data.snippet afterwards, so it relies on the call to fill that same object.
            var dictionary = new Dictionary<string, YouTubeSong>();
            var id = UriRetrieverKey;
            var data = new YouTubeSong();
            dictionary[id] = data;
            var result = await YouTubeProvider.PopulateYouTubeDetails(dictionary, YouTubeProvider.YouTubeJsonDetailType.Snippet);
            if (result == ResultCode.Success)
            {
                // The result is cached even when the fetched description is empty, because the
                // header alone is not blank.
                return htmlLongDescription = header + CommonUtilities.Sanitize(data.snippet?.description);
            }
            // On failure the header is returned but not cached, so the next call tries the fetch
            // again.
            return header;
        }
    }
}
