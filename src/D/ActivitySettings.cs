/*
 * Builds the settings screen. OnCreate looks up the rows, hides those whose feature is
 * unavailable, and wires each tap to a sync, sign-in/out, permission or link action.
 * OnEnterRunning subscribes to sync and sign-in events and calls each handler once so the labels
 * show the current state. OnExitRunning unsubscribes and writes the Wi-Fi switch back to the
 * settings store before saving it. The version label also works as a hidden control that opens the
 * log or toggles self-host mode.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace Music.D
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class ActivitySettings : BackActivityBase
    {
        TextView syncTextView = null!;
        TextView oneDriveTextView = null!;
        TextView googleDriveTextView = null!;
        TextView dropboxTextView = null!;
        SwitchCompat downloadOnlyWifiSwitch = null!;
        TextView versionTextView = null!;
        /// <summary>
        /// Counts taps on the version label that did not open the log. It is never reset, so the
        /// self-host toggle fires on every twelfth such tap while the activity lives.
        /// </summary>
        private int versionTextViewClickCount = 0;

        protected override int LayoutId => Resource.Layout.activity_settings;
        protected override bool IsPeekVisible => false;

        /// <summary>
        /// Opens this screen from whichever activity App.Instance reports as current, which is
        /// assumed to be non-null.
        /// </summary>
        public static Task Start()
        {
            var activity = App.Instance.CurrentActivity!;
            var intent = new Intent(activity, typeof(ActivitySettings));
            return AndroidHelper.StartActivityHelper(activity, intent, false);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Title = AppResource.String.title_settings;

            var dialogKey = this.FindViewById<ViewGroup>(Resource.Id.dialog_key)!;
            // The row and its click handler are set up only when DialogKeyFragment.AllowDialog is
            // true; otherwise the row stays hidden and has no listener.
            dialogKey.Visibility = DialogKeyFragment.AllowDialog ? ViewStates.Visible : ViewStates.Gone;
            if (dialogKey.Visibility == ViewStates.Visible)
            {
                this.FindViewById<TextView>(Resource.Id.dialog_key_text)!.Text = "Increase YouTube streaming limit";
                dialogKey.SetOnClickListener(new GenericListener(() => DialogKeyFragment.ShowDialog()));
            }

            var privacy = "https://bralabex.example/privacy.html";
            var privacyView = this.FindViewById<ViewGroup>(Resource.Id.button_open_privacy_url)!;
            // The privacy row is hidden, and gets no listener, when the URL string is empty.
            privacyView.Visibility = string.IsNullOrEmpty(privacy) ? ViewStates.Gone : ViewStates.Visible;
            if (privacyView.Visibility == ViewStates.Visible)
            {
                privacyView.SetOnClickListener(new GenericListener(() =>
                {
                    PlatformUtilities.LaunchUrl(privacy, false);
                }));
            }

            this.FindViewById<ViewGroup>(Resource.Id.button_open_subscriptions_url)!.SetOnClickListener(new GenericListener(() =>
            {
                PlatformUtilities.LaunchUrl("https://play.google.com/store/account/subscriptions", false);
            }));

            var button_grant_permission = this.FindViewById<ViewGroup>(Resource.Id.button_grant_permission)!;
            // Shown only while device read permission is missing; a tap asks StorageProvider to
            // refresh device storage with the flag set. Visibility is decided once here and is not
            // rechecked on resume.
            button_grant_permission.Visibility = DeviceStorageProvider.Instance.ReadPermissionGranted ? ViewStates.Gone : ViewStates.Visible;
            if (button_grant_permission.Visibility == ViewStates.Visible)
            {
                button_grant_permission.SetOnClickListener(new GenericListener(async () =>
                {
                    await StorageProvider.RefreshDevice(true);
                }));
            }

            syncTextView = this.FindViewById<TextView>(Resource.Id.sync_text_view)!;
            this.FindViewById<ViewGroup>(Resource.Id.button_sync_your_library)!.SetOnClickListener(new GenericListener(async () =>
            {
                await ContentRefresher.Instance.SyncFromUser();
            }));

            var button_import_youtube_playlists = this.FindViewById<ViewGroup>(Resource.Id.button_import_youtube_playlists)!;
            // Visibility comes from ShouldShowSyncButton(true) at creation, but the listener is
            // attached either way; the toast appears before the awaited import starts.
            button_import_youtube_playlists.Visibility = YouTubePlaylistSyncManager.ShouldShowSyncButton(true) ? ViewStates.Visible : ViewStates.Gone;
            button_import_youtube_playlists.SetOnClickListener(new GenericListener(async () =>
            {
                UIManager.ShowRetailToast(AppResource.String.toast_working, true);
                await ContentRefresher.SyncYouTubePlaylistsFromUser();
            }));

            oneDriveTextView = this.FindViewById<TextView>(Resource.Id.one_drive_text_view)!;
            this.FindViewById<ViewGroup>(Resource.Id.button_sign_in_onedrive)!.SetOnClickListener(new GenericListener(async () =>
            {
                await MicrosoftAuthManager.Instance.SignInOut();
            }));

            googleDriveTextView = this.FindViewById<TextView>(Resource.Id.google_drive_text_view)!;
            this.FindViewById<ViewGroup>(Resource.Id.button_sign_in_google)!.SetOnClickListener(new GenericListener(async () =>
            {
                await GoogleAuthManager.Instance.SignInOut();
            }));

            dropboxTextView = this.FindViewById<TextView>(Resource.Id.dropbox_text_view)!;
            this.FindViewById<ViewGroup>(Resource.Id.button_sign_in_dropbox)!.SetOnClickListener(new GenericListener(async () =>
            {
                await DropboxAuthManager.Instance.SignInOut();
            }));

            // The switch is not bound to the setting live: OnEnterRunning loads the value and
            // OnExitRunning stores it.
            downloadOnlyWifiSwitch = this.FindViewById<SwitchCompat>(Resource.Id.only_download_using_wifi_switch)!;

            versionTextView = this.FindViewById<TextView>(Resource.Id.version_name)!;
            versionTextView.SetOnClickListener(new GenericListener(async () =>
            {
                // With self-host mode enabled, a tap first tries Logger.ShowLog, and only taps
                // that do not show the log are counted. Example with self-host off: taps 1 to 11
                // only increment the count, tap 12 toggles the mode and refreshes the label, and
                // tap 24 toggles it again.
                var logShown = AppSettingsData.SelfhostEnabled;
                if (logShown)
                    logShown = await Logger.ShowLog();
                if (logShown)
                    SetVersionText();
                else
                {
                    versionTextViewClickCount++;
                    if ((versionTextViewClickCount % 12) == 0)
                    {
                        await AppSettingsData.Store.Instance.ToggleSelfhostMode_Save();
                        SetVersionText();
                    }
                }
            }));
        }

        protected override void OnEnterRunning()
        {
            base.OnEnterRunning();

            ContentRefresher.Instance.SyncingChanged += ContentRefresher_SyncingChanged;
            // Calling the handler right after subscribing makes the label match the current
            // Syncing state instead of waiting for the next change event.
            ContentRefresher_SyncingChanged(this, EventArgs.Empty);

            // Passing true registers the handler for sign-in/out changes from any provider; the
            // matching false call in OnExitRunning removes it, so repeated cycles don't stack
            // handlers.
            AuthManager.RegisterAnySignInOutChanged(AuthManager_AnySignInOutChanged, true);
            AuthManager_AnySignInOutChanged(this, EventArgs.Empty);

            downloadOnlyWifiSwitch.Checked = AppSettingsData.Store.Instance.OnlyDownloadSongsOverWiFi;

            SetVersionText();
        }

        protected override async void OnExitRunning()
        {
            base.OnExitRunning();

            ContentRefresher.Instance.SyncingChanged -= ContentRefresher_SyncingChanged;
            AuthManager.RegisterAnySignInOutChanged(AuthManager_AnySignInOutChanged, false);

            // The switch state reaches the settings store only here and is then saved
            // asynchronously; because the method is async void, the caller does not wait for the
            // save.
            AppSettingsData.Store.Instance.OnlyDownloadSongsOverWiFi = downloadOnlyWifiSwitch.Checked;
            await AppSettingsData.Store.SaveAsync();
        }

        private void ContentRefresher_SyncingChanged(object? sender, EventArgs e)
        {
            syncTextView.Text = ContentRefresher.Instance.Syncing ? AppResource.String.toast_syncing : AppResource.String.button_sync_your_library;
        }

        private void AuthManager_AnySignInOutChanged(object? sender, EventArgs e)
        {
            // For each provider, no account shows the sign-in label. A signed-in account shows its
            // display name, or the generic sign-out label when GetDisplayNameOrNull returns null.
            oneDriveTextView.Text = MicrosoftAuthManager.Instance.Account is null ? AppResource.String.button_sign_in_onedrive : MicrosoftAuthManager.Instance.GetDisplayNameOrNull() ?? AppResource.String.button_sign_out;
            googleDriveTextView.Text = GoogleAuthManager.Instance.Account is null ? AppResource.String.button_sign_in_google_drive : GoogleAuthManager.Instance.GetDisplayNameOrNull() ?? AppResource.String.button_sign_out;
            dropboxTextView.Text = DropboxAuthManager.Instance.Account is null ? AppResource.String.button_sign_in_dropbox : DropboxAuthManager.Instance.GetDisplayNameOrNull() ?? AppResource.String.button_sign_out;
        }

        private void SetVersionText()
        {
            var packageInfo = PackageManager!.GetPackageInfo(PackageName!, 0)!;
            // The package version code is read as a count of Unix seconds and shown as a local
            // date and time in the short general format. When self-host is enabled, the current
            // self-host mode is appended to the label.
            DateTimeOffset buildTime = DateTimeOffset.FromUnixTimeSeconds(packageInfo.VersionCode);
            versionTextView.Text = packageInfo.VersionName + " (" + buildTime.LocalDateTime.ToStringNoThrow("g") + ")";
            if (AppSettingsData.SelfhostEnabled)
                versionTextView.Text += " " + AppSettingsData.Store.Instance.SelfhostMode;
        }
    }
}
