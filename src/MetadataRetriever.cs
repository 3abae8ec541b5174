/*
 * Abstract entry point for updating a SongMetadata from a song. The shared Instance is bound to
 * the Android implementation when the type initializes.
 */
using System.Threading.Tasks;

namespace Music
{
    public abstract class MetadataRetriever
    {
        public static MetadataRetriever Instance { get; } = new Music.D.AndroidMetadataRetriever();
        public abstract Task UpdateMetadata(SongMetadata metadataToUpdate, SongItem songItem, MetadataType metadataToExtract);
    }
}
