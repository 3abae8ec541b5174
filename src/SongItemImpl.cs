/*
 * Defines what each provider-specific song implementation must supply and builds the right one for
 * a SongItem. Get reads the SongItemImplAttribute on the runtime type of the item's Data and
 * constructs the named type, passing that payload as the only constructor argument. A null payload
 * or a type without the attribute yields EmptySongItemImpl.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Music
{
    // This provides ViewModel access to the Impl classes used inside SongItem.
    public abstract class SongItemImpl
    {
        public abstract string ImplType { get; }

        // UriRetriever uses this to resolve the Uri, used for offline file indexing
        public abstract string UriRetrieverKey { get; }
        public abstract string Name { get; }
        public abstract string Artist { get; }
        public abstract string Album { get; }
        public abstract string HtmlLongDescription { get; }

        public abstract TimeSpan Duration { get; }
        public abstract string[] AdditionalDescriptions { get; }

        public abstract string CoverArtUri { get; }
        public abstract string CoverArtUriLarge { get; }

        public abstract string LocalUri { get; }
        public abstract MetadataType MissingMetadata { get; }

        // Internal
        public string UniqueId => Provider.GetSongUniqueId(UriRetrieverKey);

        // requests, but does not start a download
        public abstract Task<OperationResult<string>> GetUri(bool fromUser, bool download);

        public abstract IPlayableProvider Provider { get; }

        /// <summary>
        /// Construction uses reflection, so the attribute's Type must derive from SongItemImpl and
        /// have a public constructor that accepts the payload type; otherwise Activator or the cast
        /// throws.
        /// </summary>
        public static SongItemImpl Get(SongItem songItem)
        {
            if (songItem.Data is object data)
            {
                if (data.GetType().GetTypeInfo().GetCustomAttributes(typeof(SongItemImplAttribute), true).FirstOrDefault() is SongItemImplAttribute imlAttribute)
                {
                    return (SongItemImpl)Activator.CreateInstance(imlAttribute.Type, data);
                }
            }
            return new EmptySongItemImpl();
        }
    }

    /// <summary>
    /// Placed on payload classes, where Type names the impl class that Get creates for that
    /// payload.
    /// </summary>
    public class SongItemImplAttribute : Attribute
    {
        public Type Type { get; set; }
    }
}
