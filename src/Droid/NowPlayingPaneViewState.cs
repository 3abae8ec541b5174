/*
 * States of the now-playing pane: shown, hidden on pause, or moving.
 */
namespace Music.Droid
{
    public enum NowPlayingPaneViewState
    {
        Shown, HiddenOnPause, Moving
    }
}
