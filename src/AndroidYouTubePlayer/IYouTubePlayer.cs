/*
 * Contract for a YouTube player: load a video by id, play, pause, seek in whole seconds, and add
 * or remove listeners.
 */
namespace AndroidYouTubePlayer
{
    public interface IYouTubePlayer
    {
        string GetPlayerOriginUrl();
        void LoadVideo(string videoId);
        void Play();
        void Pause();
        void SeekTo(int seconds);
        bool AddListener(Music.IYouTubePlayerListener listener);
        bool RemoveListener(Music.IYouTubePlayerListener listener);
    }
}
