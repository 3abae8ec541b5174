#define DEBUG
using System;
using System.Threading.Tasks;
#if DEBUG
#endif

namespace Music
{
    [SongItemImpl(Type = typeof(DeviceSongItemImpl))]
    public class DeviceSong
    {
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public int Duration { get; set; }
        public string OriginalFileNameWithExtension { get; set; }
        public string ContentUri { get; set; }
        public string FileUri { get; set; }
    }

    public sealed class DeviceSongItemImpl : SongItemImpl
    {
        private readonly string contentUri;
        private readonly string fileUri;

        public DeviceSongItemImpl(DeviceSong data)
        {
            contentUri = CommonUtilities.Sanitize(data.ContentUri);
            fileUri = CommonUtilities.Sanitize(data.FileUri);

            ImplType = AppResource.String.title_on_device;
            UriRetrieverKey = data.ContentUri;
            Name = CommonUtilities.Sanitize(data.Title);
            Artist = CommonUtilities.Sanitize(data.Artist);
            Album = CommonUtilities.Sanitize(data.Album);
            Duration = CommonUtilities.FromMilliseconds_NormalizedToNonNegativeSeconds(data.Duration);

            string fileName = CommonUtilities.Sanitize(data.OriginalFileNameWithExtension);
            HtmlLongDescription = fileName + "<br><br>" + data.ContentUri;

            string fileExtension = CommonUtilities.GetFileExtensionNoThrow(fileName);
            if (CommonUtilities.EqualsIgnoreCase(".mp3", fileExtension))
            {
                AdditionalDescriptions = [];
            }
            else
            {
                AdditionalDescriptions = [fileExtension.TrimStart('.')];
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

        public override string LocalUri => UriRetrieverKey;

        public override MetadataType MissingMetadata => MetadataType.CoverArtUri;

        public override IPlayableProvider Provider => DeviceStorageProvider.Instance;

        public override async Task<OperationResult<string>> GetUri(bool fromUser, bool download)
        {
            ResultCode? fileResult = null;
            string failedFileUri = null;
            var result = await Provider.GetPlayUri(contentUri, fromUser, download);
            var contentResult = result.Code;
            if (result.Code != ResultCode.Success && !string.IsNullOrEmpty(fileUri))
            {
                result = await Provider.GetPlayUri(fileUri, fromUser, download);
                fileResult = result.Code;
                if (result.Code != ResultCode.Success)
                {
                    var lastIndex = fileUri.LastIndexOf('/');
                    var file = fileUri[..(lastIndex+1)];
                    failedFileUri = $"Space({fileUri.Contains(' ', StringComparison.Ordinal)}) {file}";
                }
            }

            Logger.LogEvent("DeviceFileAccess",
                            (nameof(DeviceSongItemImpl) + "_FileUri", failedFileUri),
                            (nameof(DeviceSongItemImpl) + "_" + nameof(ResultCode), $@"Content({contentResult}) File({fileResult})"));
            return result;
        }
    }
}
