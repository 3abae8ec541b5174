/*
 * Android bound service that hosts media playback in the foreground. Callers get it asynchronously
 * through BindService, whose connection completes a task with the service instance. Notification
 * buttons reach it as start intents, which it forwards to the media session handler. While in the
 * foreground it pauses playback on the audio-becoming-noisy broadcast, and it unregisters that
 * receiver when it leaves the foreground or is destroyed.
 */
using Android.App;
using Android.Runtime;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Media;
using Android.Content.PM;

namespace Music.D
{
    [Service(Name = "named.AudioService", Exported = false, ForegroundServiceType = ForegroundService.TypeMediaPlayback)]
    [IntentFilter(new[] { MediaNotificationManager.ActionPlay, MediaNotificationManager.ActionPause, MediaNotificationManager.ActionNext, MediaNotificationManager.ActionPrevious, MediaNotificationManager.ActionToggleFavorite, MediaNotificationManager.ActionStop })]
    public class AudioService : Android.App.Service
    {
        // Returned from OnBind; because the service runs in-process, the connection casts it back
        // to reach the service object directly.
        class ServiceBinder : Android.OS.Binder
        {
            public AudioService Service { get; }

            public ServiceBinder(AudioService service)
            {
                Service = service;
            }
        }

        // Turns the binder callback into a task: GetService hands out the pending task until
        // OnServiceConnected completes it.
        class LocalServiceConnection : Java.Lang.Object, IServiceConnection, IServiceGetter
        {
            TaskCompletionSource<AudioService> tcs = new TaskCompletionSource<AudioService>();

            public Task<AudioService> GetService()
            {
                return tcs.Task;
            }

            public void OnServiceConnected(ComponentName name, IBinder binder)
            {
                var audioService = ((ServiceBinder)binder).Service;
                tcs.TrySetResult(audioService);
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                Logger.LogDebugUnexpectedError("AudioService", "OnServiceDisconnected");

                // Replacing the source makes later GetService calls wait for the next connection,
                // while tasks already handed out stay completed with the old instance.
                tcs = new TaskCompletionSource<AudioService>();
            }
        }

        public static IServiceGetter BindService()
        {
            var context = App.Instance.AppContext;
            var intent = new Android.Content.Intent(context, typeof(AudioService));
            var localServiceConnection = new LocalServiceConnection();
            // AutoCreate starts the service if it is not running; the returned getter's task
            // completes only when the system calls OnServiceConnected.
            context.BindService(intent, localServiceConnection, Bind.AutoCreate);
            return localServiceConnection;
        }

        public bool ServiceForegroundActive { get; private set; } = false;
        AndroidBroadcastReceiver audioNoisyReceiver = null;

        public override IBinder OnBind(Intent intent)
        {
            return new ServiceBinder(this);
        }

        public override void OnDestroy()
        {
            Logger.LogDebugUnexpectedError("AudioService", "OnDestroy");

            audioNoisyReceiver?.Unregister();
            audioNoisyReceiver = null;

            base.OnDestroy();
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Notification action intents arrive here; intent can be null when the system restarts
            // the service, and a null action is passed on then.
            MediaSessionActionHandler.HandleNotificationActions(intent?.Action);

            return base.OnStartCommand(intent, flags, startId);
        }

        public void StartForeground_Wake_Wifi(int id, Notification notification)
        {
            StartForeground(id, notification);

            ServiceForegroundActive = true;

            // The receiver is built once and reused; each call registers it again, matched by
            // Unregister when leaving the foreground.
            if (audioNoisyReceiver == null)
            {
                audioNoisyReceiver = new AndroidBroadcastReceiver(new[] { "android.media.AUDIO_BECOMING_NOISY" }, App.Instance.AppContext, false);
                audioNoisyReceiver.Received += (s, e) =>
                {
                    NowPlayingData.Store.Instance.Pause(stop: true, isEvent: true, "AudioBecomingNoisy");
                };
            }
            audioNoisyReceiver.Register();
        }

        public void StopForeground_Wake_Wifi(bool removeNotification)
        {
            StopForeground(removeNotification);

            ServiceForegroundActive = false;

            audioNoisyReceiver?.Unregister();
        }
    }
}
