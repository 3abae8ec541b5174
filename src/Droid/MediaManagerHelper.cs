/*
 * Reads the Android media player service through the binder of the media manager's current audio
 * player, returning null when there is no binder.
 */
using Plugin.MediaManager;

namespace Music.Droid {

    public static class MediaManagerHelper {

        public static UniversalAudioService GetAndroidMediaService_Nullable() {
            return GetAndroidMediaService_Nullable<UniversalAudioService>() as UniversalAudioService;
        }

        static MediaServiceBase GetAndroidMediaService_Nullable<T>() where T : MediaServiceBase {
            var binder = ((AudioPlayerBase<T>)CrossMediaManager.Current.AudioPlayer).Binder;
            return binder?.GetMediaPlayerService<T>();
        }
    }
}
