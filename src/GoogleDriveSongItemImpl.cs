#define DEBUG
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
#if DEBUG
#endif

namespace Music
{
    public class GoogleDriveSongItemImpl : OnlineSongItemImpl
    {
        public GoogleDriveSongItemImpl(GoogleDriveSong data)
        {
            ImplType = AppResource.String.title_google_drive;
            UriRetrieverKey = CommonUtilities.Sanitize(data.id);

            string name = CommonUtilities.Sanitize(data.name);
            string title = CommonUtilities.GetFileNameNoThrow(name, withExtension: false);

            Name = title;
            Artist = string.Empty;
            Album = string.Empty;
            Duration = TimeSpan.Zero;
            HtmlLongDescription = name;
            string extension = CommonUtilities.GetFileExtensionNoThrow(name);
            if (CommonUtilities.EqualsIgnoreCase(".mp3", extension))
            {
                AdditionalDescriptions = [];
            }
            else
            {
                AdditionalDescriptions = [extension.TrimStart('.')];
            }
            CoverArtUri = string.Empty;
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

        public override MetadataType MissingMetadata => MetadataType.All;

        public override IPlayableProvider Provider => GoogleDriveStorageProvider.Instance;
    }

    [SongItemImpl(Type = typeof(GoogleDriveSongItemImpl))]
    public class GoogleDriveSong
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class GoogleDriveQueryResult
    {
        public string nextPageToken { get; set; }
        public List<GoogleDriveSong> files { get; set; }
    }

    public class GoogleDriveStartPageTokenJson
    {
        public string startPageToken { get; set; }
    }

    public class GoogleDriveChangesResult
    {
        public List<GoogleDriveSong> changes { get; set; }
    }

    [SongItemImpl(Type = typeof(OneDriveSongItemImpl))]
    public class OneDriveSong
    {
        public string id { get; set; }
        public string name { get; set; }
        public Audio audio { get; set; }
    }

    public class OneDriveQueryResult
    {
        [JsonPropertyName("@odata.nextLink")] public string odata_nextLink { get; set; }
        [JsonPropertyName("@odata.deltaLink")] public string odata_deltaLink { get; set; }
        public List<OneDriveSong> value { get; set; }
    }

    public class Audio
    {
        public string album { get; set; }
        public string albumArtist { get; set; }
        public string artist { get; set; }
        public int duration { get; set; }
        public string title { get; set; }
    }

    public class AuthTokenJson
    {
        public int expires_in { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
    }
}
