/*
 * Turns songs, playlists and podcasts into share text for the platform share sheet. Each public
 * entry point builds a SharedItem of text, title and link through a GetText overload and passes it
 * to the private Share. That method defaults an empty title to the app name and appends an
 * invitation line plus the store URL. Links point at the configured web URL when one is set, else
 * at a source-specific page or a YouTube search.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using Music.D;

namespace Music
{
    public static class ShareHelper
    {
        public static void ShareApp()
        {
            // An all-empty item shares only the invitation and store link, under the app name as
            // title.
            Share(new SharedItem(string.Empty, string.Empty, string.Empty));
        }

        public static void Share(this SongItem song)
        {
            Logger.LogDebug(nameof(Share), nameof(SongItem));
            Share(GetText(song));
        }

        public static void Share(this SongItem[] songs)
        {
            Logger.LogDebug(nameof(Share), "SongItem[]");
            // Several songs give text only; title and link stay empty, so the title becomes the
            // app name.
            Share(new SharedItem(GetText(songs), string.Empty, string.Empty));
        }

        public static void Share(this PlaylistItem playlistItem)
        {
            Logger.LogDebug(nameof(Share), nameof(PlaylistItem));
            Share(GetText(playlistItem));
        }

        public static void Share(this PlaylistItem[] playlistItems)
        {
            Logger.LogDebug(nameof(Share), "PlaylistItem[]");
            // Each playlist contributes only its text, and entries are separated by a blank line.
            var sb = string.Join(Environment.NewLine + Environment.NewLine, playlistItems.Select(k => GetText(k).Text));
            Share(new SharedItem(sb, string.Empty, string.Empty));
        }

        public static void Share(this PodcastItem item)
        {
            Logger.LogDebug(nameof(Share), nameof(PodcastItem));
            Share(GetText(item));
        }

        private static SharedItem GetText(SongItem song)
        {
            string link = GetLink(song);

            var sb = new StringBuilder();
            // The name goes on the first line and the link on the second; the name also becomes
            // the share title.
            sb.AppendLine(song.Name);
            sb.Append(link);

            return new SharedItem(sb.ToString(), song.Name, link);
        }

        private static string GetText(SongItem[] songs)
        {
            var sb = string.Join(Environment.NewLine + Environment.NewLine, songs.Select(k => GetText(k).Text));

            return sb;
        }

        private static SharedItem GetText(PlaylistItem item)
        {
            string link = string.Empty;

            var sb = new StringBuilder();
            sb.Append(item.Name);

            string webUrl = AppSettingsData.Store.Instance.AppConfig.WebUrl;
            if (!string.IsNullOrEmpty(webUrl))
            {
                // Only feed-backed playlists other than the RecommendedPlaylistBlob feed get a web
                // link, shaped webUrl/p/type/short-name/feed-url with each part escaped. Such a
                // playlist returns here without listing its songs.
                if (item is IFeedable feedableItem && !CommonUtilities.EqualsIgnoreCase("RecommendedPlaylistBlob", feedableItem.FeedUrl))
                {
                    link = string.Format(CultureInfo.InvariantCulture,
                                         "{0}/p/{1}/{2}/{3}",
                                         webUrl,
                                         Uri.EscapeDataString(item.Type.ToString()),
                                         Uri.EscapeDataString(ShortNameAttribute.Get(item.GetType())),
                                         Uri.EscapeDataString(feedableItem.FeedUrl));
                    sb.AppendLine();
                    sb.Append(link);
                    return new SharedItem(sb.ToString(), item.Name, link);
                }
            }

            // Without a web link, the songs' own text follows after a blank line; an empty
            // playlist shares just its name.
            if (item.Songs.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.Append(GetText(item.Songs.ToArray()));
            }
            return new SharedItem(sb.ToString(), item.Name, link);
        }

        private static SharedItem GetText(PodcastItem item)
        {
            var sb = new StringBuilder();
            sb.Append(item.Name);

            // The artist joins the name on the first line after a space, and the feed URL is both
            // the second line and the link.
            string artist = item.Artist;
            if (!string.IsNullOrEmpty(artist))
            {
                sb.Append(' ');
                sb.Append(artist);
            }

            sb.AppendLine();
            sb.Append(item.FeedUrl);

            return new SharedItem(sb.ToString(), item.Name, item.FeedUrl);
        }

        private static string GetLink(SongItem song)
        {
            // The checks run in order and the first match wins: YouTube implementation, SoundCloud
            // data, Jamendo data, podcast episode, then a search by name and artist.
            if (song.SongItemImpl is YouTubeSongItemImpl)
            {
                string webUrl = AppSettingsData.Store.Instance.AppConfig.WebUrl;
                if (!string.IsNullOrEmpty(webUrl))
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0}/s/id/{1}", webUrl, Uri.EscapeDataString(song.SongItemImpl.UriRetrieverKey));
                }
                // With no web URL, a YouTube song links to the short youtu.be form of its
                // retriever key.
                return string.Format(CultureInfo.InvariantCulture, "https://youtu.be/{0}", Uri.EscapeDataString(song.SongItemImpl.UriRetrieverKey));
            }

            if (song.Data is SoundCloudSong sc)
            {
                string webUrl = AppSettingsData.Store.Instance.AppConfig.WebUrl;
                if (!string.IsNullOrEmpty(webUrl))
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0}/sc/id/{1}", webUrl, Uri.EscapeDataString(song.SongItemImpl.UriRetrieverKey));
                }
                // Without a web URL, SoundCloud and Jamendo fall back to the permalink or short
                // URL carried in the song data.
                return sc.permalink_url;
            }

            if (song.Data is JamendoSong je)
            {
                string webUrl = AppSettingsData.Store.Instance.AppConfig.WebUrl;
                if (!string.IsNullOrEmpty(webUrl))
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0}/j/id/{1}", webUrl, Uri.EscapeDataString(song.SongItemImpl.UriRetrieverKey));
                }
                return je.shorturl;
            }

            if (song.SongItemImpl is PodcastSongItemImpl)
            {
                return song.SongItemImpl.UriRetrieverKey;
            }

            // Trim drops the trailing space when Artist is empty. For example, name Hello with no
            // artist gives the query Hello, sent as webUrl/s/Hello or as a YouTube search.
            string query = $@"{song.Name} {song.Artist}".Trim();

            string web = AppSettingsData.Store.Instance.AppConfig.WebUrl;
            if (!string.IsNullOrEmpty(web))
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}/s/{1}", web, Uri.EscapeDataString(query));
            }

            return string.Format(CultureInfo.InvariantCulture, "https://www.youtube.com/results?search_query={0}", Uri.EscapeDataString(query));
        }

        private static void Share(SharedItem item)
        {
            if (string.IsNullOrWhiteSpace(item.Title))
            {
                item.Title = AppResource.String.app_name;
            }

            var appSettings = AppSettingsData.Store.Instance;

            var sb = new StringBuilder();
            // Empty text skips the leading block, so the message starts with the invitation line.
            if (!string.IsNullOrEmpty(item.Text))
            {
                sb.Append(item.Text);
                sb.AppendLine();
                sb.AppendLine();
            }
            sb.AppendLine(PlatformUtilities.FormatUnicodeWrap(AppResource.String.message_tell_friends, AppResource.String.app_name));
            sb.Append(appSettings.AppConfig.PlayStoreUrl);

            AndroidHelper.Share(sb.ToString(), item.Title);
        }

        /// <summary>
        /// Text is the message body, Title the share sheet title and Uri the bare link. Being a
        /// record struct, the Title change in Share alters only the local copy.
        /// </summary>
        private record struct SharedItem(string Text, string Title, string Uri);
    }
}
