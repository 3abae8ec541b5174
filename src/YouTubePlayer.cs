/*
 * Declares callbacks a YouTube player listener receives for state changes and errors, plus a
 * bridge exposing duration, position and buffered values.
 */
using AndroidYouTubePlayer;

namespace Music
{
    public interface IYouTubePlayerListener
    {
        void OnStateChange(YouTubePlayerConstants.PlayerState state, IPlayerBridge bridge);

        void OnError(YouTubePlayerConstants.PlayerError error);
    }

    public interface IPlayerBridge
    {
        int DurationSeconds { get; }
        int PositionSeconds { get; }
        int BufferedSeconds { get; }
    }
}
