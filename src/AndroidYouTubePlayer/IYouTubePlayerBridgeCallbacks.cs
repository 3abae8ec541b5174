/*
 * Callbacks a player bridge relies on: a load attempt count, the listener collection and a ready
 * signal.
 */
using System.CodeDom.Compiler;

namespace AndroidYouTubePlayer
{
    public interface IYouTubePlayerBridgeCallbacks
    {
        int LoadAttemptCount { get; }

        System.Collections.Generic.ICollection<Music.IYouTubePlayerListener> Listeners { get; }

        void OnPlayerReady();
    }
}
