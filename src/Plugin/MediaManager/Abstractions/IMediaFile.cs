/*
 * Minimal media item contract: a single readable and writable Url string.
 */
namespace Plugin.MediaManager.Abstractions
{
    public interface IMediaFile
    {
        string Url { get; set; }
    }
}
