/*
 * Fills a SongMetadata from the audio behind a SongItem using Android's MediaMetadataRetriever,
 * reading only the fields whose flags are set in the requested MetadataType. UpdateMetadata
 * resolves the song's URI and opens it as a data source. A file-protocol path is opened through a
 * file descriptor, and any other string is opened as a URI with no headers. It then reads the
 * tags, and hands cover art to ExtractEmbeddedPictureImageUri, which saves the embedded picture as
 * a PNG in the personal folder. LastResultCode gets either the URI failure code or Success; if
 * opening the source throws, it keeps its previous value.
 */
namespace Music.Droid
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Android.Media;

    using Java.IO;

    using Plugin.MediaManager;

    public class AndroidMetadataRetriever : MetadataRetriever
    {
        /// <summary>
        /// Shared header map, not modified in this class, so the URI overload of SetDataSourceAsync
        /// always receives a non-null dictionary.
        /// </summary>
        private static readonly Dictionary<string, string> EmptyHeaders = new Dictionary<string, string>();

        public override async Task UpdateMetadata(SongMetadata metadataToUpdate, SongItem songItem, MetadataType metadataToExtract)
        {
            var fileUriResult = await songItem.GetUri(false).ConfigureAwait(false);
            // On a failed URI lookup the code is copied into the metadata and no tag fields are
            // touched.
            if (fileUriResult.Code != ResultCode.Success)
            {
                metadataToUpdate.LastResultCode = fileUriResult.Code;
                return;
            }

            var localFilePath = fileUriResult.Result;

            using (var retriever = new MediaMetadataRetriever())
            {
                var success = false;
                try
                {
                    // A file-protocol path has its protocol stripped and is read through a
                    // FileInputStream's descriptor; the file and stream are disposed only after
                    // SetDataSourceAsync has completed.
                    if (CommonUtilities.IsFileProtocol(localFilePath))
                    {
                        using (var file = new Java.IO.File(CommonUtilities.RemoveFileProtocol(localFilePath)))
                        using (var inputStream = new FileInputStream(file))
                        {
                            await retriever.SetDataSourceAsync(inputStream.FD).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        await retriever.SetDataSourceAsync(localFilePath, EmptyHeaders).ConfigureAwait(false);
                    }

                    success = true;
                    Logger.LogExpectedError("UpdateMetadata", "Success");
                }
                catch (Exception e)
                {
                    Logger.LogExpectedError("UpdateMetadata", e.Message);
                }

                // Extraction runs only when the data source opened; after a thrown exception
                // nothing is read and LastResultCode is left as it was.
                if (success)
                {
                    if (metadataToExtract.HasFlag(MetadataType.Title)) metadataToUpdate.Title = CommonUtilities.Sanitize(retriever.ExtractMetadata(MetadataKey.Title));
                    if (metadataToExtract.HasFlag(MetadataType.Artist)) metadataToUpdate.Artist = CommonUtilities.Sanitize(retriever.ExtractMetadata(MetadataKey.Artist));
                    // The album artist is read under the Artist flag, since no separate flag is
                    // checked for it.
                    if (metadataToExtract.HasFlag(MetadataType.Artist)) metadataToUpdate.Albumartist = CommonUtilities.Sanitize(retriever.ExtractMetadata(MetadataKey.Albumartist));
                    if (metadataToExtract.HasFlag(MetadataType.Album)) metadataToUpdate.Album = CommonUtilities.Sanitize(retriever.ExtractMetadata(MetadataKey.Album));
                    if (metadataToExtract.HasFlag(MetadataType.Duration))
                    {
                        var durationString = retriever.ExtractMetadata(MetadataKey.Duration);
                        // Duration arrives as a millisecond string, so "215000" becomes 215000;
                        // null or non-numeric text leaves DurationMsec unchanged.
                        if (long.TryParse(durationString, out long duration))
                        {
                            metadataToUpdate.DurationMsec = duration;
                        }
                    }

                    if (metadataToExtract.HasFlag(MetadataType.CoverArtUri))
                    {
                        metadataToUpdate.CoverArtUri = await ExtractEmbeddedPictureImageUri(retriever, songItem).ConfigureAwait(false);
                    }

                    metadataToUpdate.LastResultCode = ResultCode.Success;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when there is no embedded picture or any step throws (the
        /// exception is logged), and otherwise a file-protocol URI of the saved PNG. The file name
        /// is derived from the song's UniqueId, so re-extracting the same song overwrites its
        /// earlier image.
        /// </summary>
        private static async Task<string> ExtractEmbeddedPictureImageUri(MediaMetadataRetriever retriever, SongItem songItem)
        {
            var imageUri = string.Empty;
            try
            {
                var embeddedPictureBytes = retriever.GetEmbeddedPicture();
                if (embeddedPictureBytes != null)
                {
                    var fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), CommonUtilities.GetDigitLowerLetterHyphen(songItem.UniqueId) + ".png");
                    using (var bitmap = await Android.Graphics.BitmapFactory.DecodeByteArrayAsync(embeddedPictureBytes, 0, embeddedPictureBytes.Length).ConfigureAwait(false))
                    using (var fileStream = new MemoryStream())
                    {
                        // The bitmap is fully re-encoded as PNG into memory first, then written to
                        // disk in a single WriteAllBytes call.
                        await bitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Png, 100, fileStream).ConfigureAwait(false);
                        System.IO.File.WriteAllBytes(fileName, fileStream.ToArray());
                        imageUri = CommonUtilities.AppendFileProtocol(fileName);

                        CoverArtManager.LogEvent("GetEmbeddedPicture");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return imageUri;
        }
    }
}
