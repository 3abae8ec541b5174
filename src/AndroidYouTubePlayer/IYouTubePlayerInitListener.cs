/*
 * Receives the IYouTubePlayer instance through the single OnReady callback.
 */
using System.CodeDom.Compiler;
using System.Runtime.Versioning;

namespace AndroidYouTubePlayer
{
    public interface IYouTubePlayerInitListener
    {
        void OnReady(IYouTubePlayer youTubePlayer);
    }
}
