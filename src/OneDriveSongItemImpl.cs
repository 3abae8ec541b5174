/*
 * Builds a OneDrive song's read-only display fields once, in the constructor, from its API record.
 * The title falls back to the file name, the artist prefers the album artist, and a non-MP3 file
 * gets its extension as an extra description. Cover art is always left empty, which
 * MissingMetadata reports.
 */
using System;

namespace Music
{
	public class OneDriveSongItemImpl : OnlineSongItemImpl
	{
		public OneDriveSongItemImpl(OneDriveSong data)
		{
			ImplType = AppResource.String.title_onedrive;
			UriRetrieverKey = data.id.Sanitize();

			var title = data.audio.title.Sanitize();
			var name = data.name.Sanitize();
			var cleanFileName = name.GetFileNameNoThrow();

			Name = !string.IsNullOrEmpty(title) ? title : cleanFileName;
			// A blank albumArtist, even one of whitespace only, falls back to artist.
			Artist = (!string.IsNullOrWhiteSpace(data.audio.albumArtist) ? data.audio.albumArtist : data.audio.artist).Sanitize();
			Album = data.audio.album.Sanitize();
			Duration = data.audio.duration.FromMilliseconds_NormalizedToNonNegativeSeconds();
			HtmlLongDescription = name;

			var ext = name.GetFileExtensionNoThrow();
			// An .mp3 extension, matched without case, adds nothing; for song.FLAC the description
			// is FLAC, with the dot trimmed.
			if (ext.EqualsIgnoreCase(".mp3"))
				AdditionalDescriptions = Array.Empty<string>();
			else
				AdditionalDescriptions = new[] { ext.TrimStart('.') };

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

		public override MetadataType MissingMetadata
		{
			get
			{
				return MetadataType.CoverArtUri;
			}
		}

		public override IPlayableProvider Provider
		{
			get
			{
				return OneDriveStorageProvider.Instance;
			}
		}
	}
}
