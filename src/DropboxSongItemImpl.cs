/*
 * Builds an online song entry from a Dropbox file record, of which only the id and the file name
 * are used. Every value is fixed in the constructor. Artist, album and cover art are left empty
 * and duration is zero, and MissingMetadata reports All, so real tags have to be obtained
 * elsewhere. Playback goes through the Dropbox storage provider, keyed by the sanitized file id.
 */
using System;

namespace Music
{
    public class DropboxSongItemImpl : OnlineSongItemImpl
    {
        public DropboxSongItemImpl(DropboxSong data)
        {
            ImplType = AppResource.String.title_dropbox;
            UriRetrieverKey = CommonUtilities.Sanitize(data.id);
            var name = CommonUtilities.Sanitize(data.name);
            var pureName = CommonUtilities.GetFileNameNoThrow(name, false);
            Name = pureName;
            Artist = string.Empty;
            Album = string.Empty;
            Duration = TimeSpan.Zero;
            // The full sanitized file name, extension included, becomes the long description.
            HtmlLongDescription = name;
            var extension = CommonUtilities.GetFileExtensionNoThrow(name);
            // For example, "song.flac" yields the extension ".flac" and a single tag "flac".
            // ".mp3", compared ignoring case, yields no tag.
            if (CommonUtilities.EqualsIgnoreCase(".mp3", extension))
            {
                AdditionalDescriptions = Array.Empty<string>();
            }
            else
            {
                AdditionalDescriptions = new[] { extension.TrimStart('.') };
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

        /// <summary>
        /// Everything is reported missing because the constructor fills in no tags.
        /// </summary>
        public override MetadataType MissingMetadata => MetadataType.All;

        public override IPlayableProvider Provider => DropboxStorageProvider.Instance;
    }
}
