/*
 * A placeholder song that can never play. Both its nested provider and its own GetUri complete at
 * once with an Error result and empty strings. Its key is the constant class name and its name is
 * the unknown-artist text. The other strings and the cover URIs stay null, except
 * AdditionalDescriptions, which is an empty array.
 */
using System;
using System.Threading.Tasks;

namespace Music
{
    public class EmptySongItemImpl : SongItemImpl
    {
        /// <summary>
        /// Provider stub. GetSongUniqueId hands back the key unchanged, and no URI is ever
        /// produced.
        /// </summary>
        public class EmptyPlayableProvider : IPlayableProvider
        {
			public static readonly EmptyPlayableProvider Instance = new EmptyPlayableProvider();

            public Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download)
            {
                // Returns an already completed task without any I/O.
                return Task.FromResult(new OperationResult<string>(ResultCode.Error, string.Empty, string.Empty));
            }

            public string GetSongUniqueId(string uriRetrieverKey)
            {
                return uriRetrieverKey;
            }
        }

        public override string ImplType { get; }

        /// <summary>
        /// Every instance shares this key, so all empty songs map to one unique id through the
        /// provider.
        /// </summary>
        public override string UriRetrieverKey => nameof(EmptySongItemImpl);

        public override string Name => AppResource.String.title_unknown_artist;

        public override string Artist { get; }

        public override string Album { get; }

        public override string HtmlLongDescription { get; }

        public override TimeSpan Duration { get; }

        /// <summary>
        /// Starts as an empty array so callers can enumerate it without a null check.
        /// </summary>
        public override string[] AdditionalDescriptions { get; } = Array.Empty<string>();

        public override string CoverArtUri { get; }

        public override string CoverArtUriLarge { get; }

        public override string LocalUri { get; }

        public override MetadataType MissingMetadata { get; }

        public override IPlayableProvider Provider => EmptyPlayableProvider.Instance;

        public override Task<OperationResult<string>> GetUri(bool fromUser, bool download)
        {
            return Task.FromResult(new OperationResult<string>(ResultCode.Error, string.Empty, string.Empty));
        }
    }
}
