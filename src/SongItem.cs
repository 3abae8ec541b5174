/*
 * Wraps a serializable song record whose Data payload is one of several provider-specific types,
 * and exposes display and availability properties for it. On first use the payload is turned into
 * a SongItemImpl, which supplies the raw values and the playback provider. The provider type
 * decides flags such as download and offline-cache permission. Display properties read the impl,
 * either fall back to or are overridden by per-song metadata from the metadata store, and keep
 * each result in the cached property bag under the property's name.
 * InvalidateIfSongMetadataChanged empties that bag so the next read recomputes from current
 * metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    // each type of SongItem can switch between the online and offline modes
    // hide impl object
    public abstract class SongItem : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Last metadata update stamp seen by InvalidateIfSongMetadataChanged. It starts at zero,
        /// so the first metadata with a nonzero stamp clears the cache.
        /// </summary>
        private long lastKnownSongMetadataUpdateTimeUtcTicks = 0;

        private SongItemImpl songItemImpl = null;

        [XmlIgnore]
        public abstract string PodcastFeedUrl { get;  set; }


        public SongCreatedBy CreatedBy { get; set; }

        /// <summary>
        /// In XML the element name records the concrete payload class, so reading back restores the
        /// same type. The payload's runtime type in turn selects the impl through its
        /// SongItemImplAttribute.
        /// </summary>
        [XmlElement("YouTubeSong", typeof(YouTubeSong))]
        [XmlElement("SoundCloudSong", typeof(SoundCloudSong))]
        [XmlElement("JamendoSong", typeof(JamendoSong))]
        [XmlElement("DeviceSong", typeof(DeviceSong))]
        [XmlElement("OneDriveSong", typeof(OneDriveSong))]
        [XmlElement("GoogleDriveSong", typeof(GoogleDriveSong))]
        [XmlElement("DropboxSong", typeof(DropboxSong))]
        [XmlElement("PodcastSong", typeof(PodcastSong))]
        public object Data { get; set; }

        /// <summary>
        /// Built from Data on first access and reused for the life of this object, because the
        /// field is assigned only while it is still null.
        /// </summary>
        [XmlIgnore]
        public SongItemImpl SongItemImpl => songItemImpl ?? (songItemImpl = Music.SongItemImpl.Get(this));

        [XmlIgnore]
        public string UniqueId => SongItemImpl.UniqueId;

        [XmlIgnore]
        public bool IsYouTube => SongItemImpl.Provider is YouTubeProvider;

        [XmlIgnore]
        public bool IsSoundCloud => SongItemImpl.Provider is SoundCloudProvider;

        // Right now we only support SoundCloud as online.
        [XmlIgnore]
        public bool IsOnlineMusic => IsSoundCloud;

        // either offline playable or can be downloaded to offline mode
        [XmlIgnore]
        public bool IsOfflineMusic => IsOnDevice || IsUserDownloaded || AllowDownload;

        [XmlIgnore]
        public bool AllowDownload
        {
            // YouTube is never downloadable, SoundCloud follows the app setting, and any other
            // provider returns true.
            get
            {
                // YouTube API ToS section I.2.c deprecates the use of IsolatedStorage to cache or store Videos.
                if (IsYouTube)
                    return false;

                // We don't have official confirmation from SoundCloud.
                if (IsSoundCloud)
                    return AppSettingsData.Store.Instance.AllowSoundCloudDownload();

                // Other sources allow downloads.
                return true;
            }
        }


        [XmlIgnore]
        public bool AllowOfflineCachePlaying
        {
            get
            {
                // YouTube API ToS section I.2.c deprecates the use of IsolatedStorage to cache or store Videos.
                if (IsYouTube)
                    return false;

                // Only impls deriving from OnlineSongItemImpl are asked. For every other impl the
                // cast yields null and the result is true.
                var impl = SongItemImpl as OnlineSongItemImpl;
                return impl == null || // most platforms don't have the Soundcloud source so just return true
                                       // we allow SoundCloud songs and podcasts to ba cached and played in offline mode
                       impl.AllowOfflineCachePlaying;
            }
        }


        // currently kind of duplicate with PodcastFeedUrl, because the SongItem may be saved as podcast placeholder without real Xml
        [XmlIgnore]
        public bool IsPodcast => !string.IsNullOrEmpty(PodcastFeedUrl);


        [XmlIgnore]
        public string ImplType => SongItemImpl.ImplType;


        public string Name
        {
            get
            {
                // The impl's name is the default, and a non-empty user title from the metadata
                // store replaces it. For example, an impl name of "Track 01" with a stored title
                // "Sunrise" gives "Sunrise" until the bag is cleared.
                if(!CachedPropertyBag.TryGetValue("Name", out object value))
                {
                    value = SongItemImpl.Name;
                    // overide if user has setted
                    var titleByUser = SongMetadataData.Store.Instance.GetSongMetadata_Nullable(this)?.Title ?? string.Empty;
                    if (!string.IsNullOrEmpty(titleByUser))
                        value = titleByUser;
                    CachedPropertyBag["Name"] = value;
                }
                return (string)value;
            }
        }

        public string Subtitle
        {
            get
            {
                // Joins a duration text, added only when Duration is nonzero, with the impl's
                // extra descriptions using a bullet separator. A zero duration plus one plays
                // entry gives just that entry. Duration is read through its own cached getter, so
                // it already includes the metadata fallback.
                if (!CachedPropertyBag.TryGetValue("Subtitle", out object value))
                {
                    // limited information in the list view
                    var moreInfoList = new List<string>();
                    var moreInfoDuration = Duration;
                    if (moreInfoDuration != TimeSpan.Zero)
                        moreInfoList.Add(moreInfoDuration.ToSongDurationString());
                    moreInfoList.AddRange(SongItemImpl.AdditionalDescriptions);

                    value = moreInfoList.JoinUnicodeWrap(" • ");
                    CachedPropertyBag["Subtitle"] = value;
                }
                return (string)value;
            }
        }

        public string PubDateDescription
        {
            get
            {
                if (!CachedPropertyBag.TryGetValue("PubDateDescription", out object value))
                {
                    // Only podcast impls have a publish date, and the second item of the
                    // readable-string tuple is used. Other impls get an empty string.
                    value = (SongItemImpl is PodcastSongItemImpl impl) ? impl.PubDate.ToReadableString().Item2 : string.Empty;
                    CachedPropertyBag["PubDateDescription"] = value;
                }
                return (string)value;
            }
        }

        public string NormalizedLongDescription
        {
            get
            {
                if (!CachedPropertyBag.TryGetValue("NormalizedLongDescription", out object value))
                {
                    // Because the result is kept in the bag, a description the impl fills in later
                    // (SoundCloud does this in GetHtmlLongDescription) is only seen after the bag
                    // is cleared.
                    value = HtmlLongDescription.NormalizeHtml();
                    CachedPropertyBag["NormalizedLongDescription"] = value;
                }
                return (string)value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                if (!CachedPropertyBag.TryGetValue("Duration", out object value))
                {
                    value = SongItemImpl.Duration;
                    // A zero impl duration counts as unknown and is replaced by the stored
                    // metadata duration. It stays zero when no metadata exists.
                    if ((TimeSpan)value == TimeSpan.Zero)
                        value = SongMetadataData.Store.Instance.GetSongMetadata_Nullable(this)?.GetDuration() ?? TimeSpan.Zero;
                    CachedPropertyBag["Duration"] = value;
                }
                return (TimeSpan)value;
            }
        }

        public string Artist
        {
            get
            {
                if (!CachedPropertyBag.TryGetValue("Artist", out object value))
                {
                    value = SongItemImpl.Artist;
                    // Unlike Name, a non-empty impl value wins here. Metadata is used only when
                    // the impl gives null or empty.
                    if (string.IsNullOrEmpty((string)value))
                        value = SongMetadataData.Store.Instance.GetSongMetadata_Nullable(this)?.GetArtist() ?? string.Empty;
                    CachedPropertyBag["Artist"] = value;
                }
                return (string)value;
            }
        }
        public string Album
        {
            get
            {
                if (!CachedPropertyBag.TryGetValue("Album", out object value))
                {
                    value = SongItemImpl.Album;
                    if (string.IsNullOrEmpty((string)value))
                        value = SongMetadataData.Store.Instance.GetSongMetadata_Nullable(this)?.Album ?? string.Empty;
                    CachedPropertyBag["Album"] = value;
                }
                return (string)value;
            }
        }

        public string ArtistAlbum
        {
            get
            {
                if (!CachedPropertyBag.TryGetValue("ArtistAlbum", out object value))
                {
                    var title = Name;
                    var artist = Artist;
                    var album = Album;
                    // Parts that repeat the title are dropped, as is an album equal to the artist,
                    // using EqualsIgnoreCase. For example, Name "Intro", Artist "intro" and Album
                    // "Live" clear the artist, so the result is just "Live". When both parts
                    // remain, each is Unicode-wrapped around a bullet.
                    if (artist.EqualsIgnoreCase(title))
                        artist = string.Empty;
                    if (album.EqualsIgnoreCase(title) || album.EqualsIgnoreCase(artist))
                        album = string.Empty;

                    if (string.IsNullOrEmpty(artist) || string.IsNullOrEmpty(album))
                    {
                        value = artist + album;
                    }
                    else
                    {
                        value = artist.UnicodeWrap() + " • ".UnicodeWrap() + album.UnicodeWrap();
                    }
                    CachedPropertyBag["ArtistAlbum"] = value;
                }
                return (string)value;
            }
        }

        public string CoverArtUri
        {
            get
            {
                if (!CachedPropertyBag.TryGetValue("CoverArtUri", out object value))
                {
                    value = SongItemImpl.CoverArtUri;
                    if (string.IsNullOrEmpty((string)value))
                        value = SongMetadataData.Store.Instance.GetSongMetadata_Nullable(this)?.CoverArtUri ?? string.Empty;
                    CachedPropertyBag["CoverArtUri"] = value;
                }
                return (string)value;
            }
        }

        public string HtmlLongDescription => SongItemImpl.HtmlLongDescription ?? string.Empty;

        /// <summary>
        /// Empty values are replaced with localized unknown-artist or unknown-album text through
        /// GetOrDefault. ArtistAlbumOrUnknown uses the unknown-artist text.
        /// </summary>
        public string ArtistOrUnknown => Artist.GetOrDefault(AppResource.String.title_unknown_artist);
        public string AlbumOrUnknown => Album.GetOrDefault(AppResource.String.title_unknown_album);
        public string ArtistAlbumOrUnknown => ArtistAlbum.GetOrDefault(AppResource.String.title_unknown_artist);


        // Urls for the Player
        public string CoverArtUriLarge => SongItemImpl.CoverArtUriLarge.GetOrDefault(CoverArtUri);

        public bool IsAvailableOffline => !string.IsNullOrEmpty(LocalUri);

        public bool IsOnDevice
        {
            get
            {
                return SongItemImpl.Provider is DeviceStorageProvider;
            }
        }

        public bool IsFromStorageProvider
        {
            get
            {
                return SongItemImpl.Provider is StorageProvider;
            }
        }

        public string LocalUri => SongItemImpl.LocalUri;

        /// <summary>
        /// Asked of the download manager on every read and never stored in the property bag.
        /// </summary>
        public DownloadManager.DownloadState DownloadState => DownloadManager.Instance.GetDownloadState(this);

        public bool IsPreloaded => DownloadData.Store.Instance.PreloadedItems.Contains(UniqueId);

        /// <summary>
        /// A preloaded item counts as user-downloadable even when already downloaded, and it is
        /// excluded from IsUserDownloaded, so preloaded content never reports as a user download.
        /// </summary>
        public bool IsUserDownloadable => (DownloadState == DownloadManager.DownloadState.Streaming || IsPreloaded);

        public bool IsUserDownloaded => (DownloadState == DownloadManager.DownloadState.Downloaded && !IsPreloaded);


        public static bool IsPodcastSongItem(string songUniqueId)
        {
            return TryGetFeedUrl(songUniqueId, out string _);
        }

        /// <summary>
        /// The feed URL is the text before the first "|&lt;podcast&gt;|" marker, matched ignoring
        /// case. For "abc|&lt;podcast&gt;|42" this gives "abc" and true. With no marker, or a
        /// marker at index 0, feedUrl stays empty and the method returns false.
        /// </summary>
        public static bool TryGetFeedUrl(string songUniqueId, out string feedUrl)
        {
            feedUrl = string.Empty;
            int idx = songUniqueId.IndexOf("|<podcast>|", StringComparison.OrdinalIgnoreCase);
            if (idx > 0)
            {
                feedUrl = songUniqueId.Substring(0, idx);
            }
            return !string.IsNullOrEmpty(feedUrl);
        }

        public Task<OperationResult<string>> GetUri(bool fromUser, bool download)
        {
            return SongItemImpl.GetUri(fromUser, download);
        }


        /// <summary>
        /// When the metadata's update stamp differs from the last one seen, the whole bag is
        /// cleared, so Name, Artist, Duration and the other cached properties recompute with the
        /// new values. An unchanged stamp leaves the bag as it is.
        /// </summary>
        public void InvalidateIfSongMetadataChanged(SongMetadata metadata)
        {
            // as the InvalidateIfSongMetadataChanged is now explicitly called from user related operations, this check to decrease times is maybe unnecessary
            if (lastKnownSongMetadataUpdateTimeUtcTicks != metadata.LastUpdateTimeUtcTicks)
            {
                lastKnownSongMetadataUpdateTimeUtcTicks = metadata.LastUpdateTimeUtcTicks;
                CachedPropertyBag.Clear();
            }
        }

        public string DownloadStateString()
        {
            // A preloaded item gets a suffix, for example "Downloaded (IsPreloaded)".
            return IsPreloaded ? $"{DownloadState} ({nameof(IsPreloaded)})" : DownloadState.ToString();
        }

        //
        // Xml serialization
        //
        protected void CopyFrom(SongItem source)
        {
            // These are plain assignments, so Data ends up referring to the same payload object as
            // the source.
            CreatedBy = source.CreatedBy;
            Data = source.Data;
            // PodcastFeedUrl setter will check whether the SongIdMap is changed
            PodcastFeedUrl = source.PodcastFeedUrl;
        }
    }
}
