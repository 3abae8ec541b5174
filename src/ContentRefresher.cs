/*
 * Coordinates app startup and resume: it restores the persisted stores, then on each activation
 * checks the remote config and may show a redirect, forced-update, welcome, sign-in or review
 * prompt before refreshing device storage, downloads, subscriptions and collection sync.
 * LoadAllData caches one task so the storage restore runs once per instance. The activating flag
 * drops activations that arrive while one is still running. The Syncing flag, together with the
 * burst limiter, keeps collection syncs from overlapping, and SyncingChanged tells listeners when
 * it flips.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music {

    public class ContentRefresher {
        public static readonly ContentRefresher Instance = new ContentRefresher();

        /// <summary>
        /// Consulted before each collection sync; when it reports bursting, the sync request is
        /// dropped rather than queued.
        /// </summary>
        readonly BurstManager burstManager = new BurstManager(600);

        /// <summary>
        /// True only while OnAppActivated is running; a second activation in that window resumes
        /// auth and then returns at once.
        /// </summary>
        bool activating;
        bool syncing;

        Task loadAllDataTask;
        /// <summary>
        /// Starts at the default minimum value, so the elapsed time on the first activation is huge
        /// and the non-critical refresh runs then.
        /// </summary>
        DateTimeOffset lastNonCriticalRefresh;

        public event EventHandler SyncingChanged;

        public bool Syncing {
            get {
                return this.syncing;
            }
            // Raises SyncingChanged only on a real change, so setting the same value twice fires
            // no event.
            private set {
                if (value != Syncing) {
                    this.syncing = value;
                    this.SyncingChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        // We don't wish to restore from storage very frequently to improve performance, therefore we cache the loading process.
        public Task LoadAllData() {
            // A faulted or cancelled task also stays cached, so later callers get the same outcome
            // and the load is not retried.
            if (this.loadAllDataTask == null) {
                this.loadAllDataTask = LoadAllDataInternal();
            }
            return this.loadAllDataTask;
        }

        /// <summary>
        /// Callers cannot await this method; it returns to them at its first incomplete await and
        /// the rest runs as a continuation.
        /// </summary>
        public async void OnAppActivated() {
            // Runs before the re-entrancy check, so auth resumes on every activation, including
            // ones that are dropped.
            AuthManager.ResumeWithoutURL();

            if (this.activating) {
                // Since we are using background network access, the main page can be opend before profile download finishes.
                return;
            }

            this.activating = true;
            try {
                // Counted before the config check, so activations that end in a redirect or store
                // launch still count.
                AppSettingsData.Store.Instance.ActivationCount++;

                // True means an external URL was launched, so every refresh below is skipped for
                // this activation.
                if (await TryUpdateConfigAndShowMessagesIfNeeded()) {
                    return;
                }

                AppCenterManager.RegisterPushNotificationIfNeeded();

                var tasks = new List<Task>(4);
                // Device refresh starts here and runs alongside the tasks added below; it is
                // awaited early only on the auto-sync path.
                var refreshDevice = StorageProvider.RefreshDevice(AppSettingsData.Store.Instance.DeviceReadPermissionState == PermissionState.NeverAsk);
                tasks.Add(refreshDevice);

                // We shouldn't sync with cloud frequently, as the user online activities would count!
                if (DateTimeOffset.UtcNow - this.lastNonCriticalRefresh > Constants.DurationBetweenNonCriticalRefresh) {
                    this.lastNonCriticalRefresh = DateTimeOffset.UtcNow;
                    // Removing the handler before adding it leaves exactly one subscription,
                    // however many times this branch runs.
                    DownloadManager.Instance.DownloadStateChanged -= OnDownloadStateChanged_EnsurePodcastsDownloadedSongsIsStored;
                    DownloadManager.Instance.DownloadStateChanged += OnDownloadStateChanged_EnsurePodcastsDownloadedSongsIsStored;
                    tasks.Add(DownloadManager.Instance.Reconcile(ReconcileDownloadOptions.ReconcilePodcastDownloadedItems_OnStartUp | ReconcileDownloadOptions.DeleteDanglingFiles_OnStartUp | ReconcileDownloadOptions.CleanUpDanglingDownoadingAndPreloaded_OnStartUp));
                    tasks.Add(CloudPlaylistData.Store.Instance.RefreshSubscribedItems(false));
                    tasks.Add(PodcastData.Store.Instance.RefreshSubscribedItems(false));

                    if (AppSettingsData.Store.Instance.AutoSyncEnabled) {
                        // Let device refresh finish first, since SongItem.GetSupportedPlayPath() and CollectionData method will use cached PathPlaylistMap and PathSongMap.
                        await refreshDevice;
                        // Device storage was just refreshed, so only the cloud storage refresh is
                        // requested here.
                        tasks.Add(this.SyncCollectionAndOthers(false, false, false, true));
                    }
                }

                // Keeps activating true until every started task finishes; a failure in any of
                // them is rethrown here after the finally block clears the flag.
                await Task.WhenAll(tasks);
            }
            finally {
                this.activating = false;
            }
        }


        // When we call this, update should have already been called.
        public static Task SyncYouTubePlaylistsFromUser() {
            return YouTubePlaylistSyncManager.SyncFromUser();
        }

        // When we call this, update should have already been called.
        public Task SyncFromUser() {
            // fromUser is passed on to EnsureAuth, and with both storage flags set the storage
            // refresh goes through RefreshAllProgramatically.
            return this.SyncCollectionAndOthers(fromUser: true, collectionLocalChanged: false, deviceStroageProgramtically: true, cloudStorageProgramtically: true);
        }

        /// <summary>
        /// Does nothing when auto sync is off, so local collection changes are not pushed then.
        /// </summary>
        public async Task SyncCollection() {
            if (AppSettingsData.Store.Instance.AutoSyncEnabled) {
                await this.SyncCollectionAndOthers(fromUser: false, collectionLocalChanged: true, deviceStroageProgramtically: false, cloudStorageProgramtically: false);
            }
        }

        // When we call this, update should have already been called.
        public async Task SyncCollectionAndCloudAfterMainSignIn_InvalidateViews() {
            await this.SyncCollectionAndOthers(fromUser: false, collectionLocalChanged: true, deviceStroageProgramtically: false, cloudStorageProgramtically: true);
            // Runs even when the sync was skipped because another sync was in progress or a burst
            // was reported.
            CollectionData.Store.Instance.InvalidateViews(songsView: true, artistAlbumsView: true);
        }

        static async void OnDownloadStateChanged_EnsurePodcastsDownloadedSongsIsStored(object sender, string songUniqueId) {
            // The song item is stored only when all three checks pass: the item is downloaded, its
            // id yields a feed URL, and that feed is in the podcast store.
            if (DownloadData.Store.Instance.DownloadedItems.ContainsKey(songUniqueId) &&
                SongItem.TryGetFeedUrl(songUniqueId, out var feedUrl) &&
                PodcastData.Store.Instance.FeedItems.TryGetValue(feedUrl, out var collectionPodcastItem)) {
                await collectionPodcastItem.EnsureDownloadedSongItemIsStored_Save(songUniqueId);
            }
        }

        static async Task LoadAllDataInternal() {
            // Runs the collection chain and the six other store loads in parallel; the returned
            // task completes when all of them have.
            await Task.WhenAll(
                LoadCollectionData(),
                AppSettingsData.Store.GetInstanceAsync(),
                NowPlayingData.Store.GetInstanceAsync(),
                DownloadData.Store.GetInstanceAsync(),
                PodcastData.Store.GetInstanceAsync(),
                PodcastPlayingData.Store.GetInstanceAsync(),
                SongMetadataData.Store.GetInstanceAsync());
        }

        static async Task LoadCollectionData() {
            // It's better not to do it in parallel, to avoid race conditions.
            await CloudPlaylistData.Store.GetInstanceAsync();
            // Starts only after the cloud playlist store has finished loading.
            await CollectionData.Store.GetInstanceAsync();
        }

        /// <summary>
        /// Returns true only when it launched an external URL (redirect, store or review page).
        /// popupShown records whether any prompt appeared, so the review request never follows
        /// another prompt in the same activation.
        /// </summary>
        static async Task<bool> TryUpdateConfigAndShowMessagesIfNeeded() {
            var popupShown = false;

            var data = await AppSettingsData.Store.GetInstanceAsync();
            await data.UpdateAppConfigIfNeeded();

            var redirectUrl = data.AppConfig.AppRedirectUrl;
            if (!string.IsNullOrEmpty(redirectUrl)) {
                var shoudRedirect = true;
                var scopesString = data.AppConfig.AppRedirectScopes; // Define this semantic when needed.
                // With a "signedin" scope, the redirect also requires a signed-in user, auto sync
                // on and more than one day since installation.
                if (!string.IsNullOrEmpty(scopesString) && scopesString.ContainsIgnoreCase("signedin")) {
                    shoudRedirect = shoudRedirect && AuthManager.IsAnySignedIn() && data.AutoSyncEnabled && data.GetInstallationDuration() > TimeSpan.FromDays(1);
                }

                if (shoudRedirect) {
                    var message = data.AppConfig.AppRedirectMessage;
                    if (!string.IsNullOrEmpty(message)) {
                        // A redirect that cannot be dismissed is followed after the box closes; in
                        // the dismissable form, any result other than true, such as Later, cancels
                        // it.
                        if (!data.AppConfig.AppRedirectDismissAllowed) {
                            await UIManager.ShowRetailMessageBox(message, string.Empty, withCancel: false);
                        }
                        else {
                            var result = await UIManager.ShowRetailMessageBox(message, string.Empty, AppResource.String.button_ok, string.Empty, AppResource.String.button_later, withCancel: false);
                            if (result != true) {
                                shoudRedirect = false;
                            }
                        }
                    }

                    // With no message configured, the redirect happens without any prompt.
                    if (shoudRedirect) {
                        PlatformUtilities.LaunchUrl(redirectUrl);
                        return true;
                    }
                }
            }

            var storeUrl = data.AppConfig.StoreUrl;

            var minVersionAllowed = data.AppConfig.MinVersionAllowed;
            if (!string.IsNullOrEmpty(storeUrl) && !string.IsNullOrEmpty(minVersionAllowed)) {
                var appVersionParts = PlatformUtilities.GetAppVersion().Split('.');
                var minVersionAllowedParts = minVersionAllowed.Split('.');

                // Only two-part versions are compared. For example, app "3.4" against minimum
                // "3.5": the majors are equal and 4 < 5, so it is outdated. "4.0" against "3.9"
                // passes. Any other part count skips the check.
                if (appVersionParts.Length == 2 && minVersionAllowedParts.Length == 2) {
                    if (int.Parse(appVersionParts[0]) < int.Parse(minVersionAllowedParts[0]) ||
                       (int.Parse(appVersionParts[0]) == int.Parse(minVersionAllowedParts[0]) &&
                       int.Parse(appVersionParts[1]) < int.Parse(minVersionAllowedParts[1]))) {

                        // Set before the user answers, so choosing Later still suppresses the
                        // review prompt.
                        popupShown = true;
                        var message = data.AppConfig.ForceAppUpdateMessage;
                        // A configured forced-update message offers only OK, and the store opens
                        // after it regardless.
                        if (!string.IsNullOrEmpty(message)) {
                            await UIManager.ShowRetailMessageBox(message, string.Empty, AppResource.String.button_ok, string.Empty, string.Empty);
                            PlatformUtilities.LaunchUrl(storeUrl);
                            return true;
                        }

                        var result = await UIManager.ShowRetailMessageBox(AppResource.String.message_new_version, string.Empty, AppResource.String.button_ok, string.Empty, AppResource.String.button_later);
                        if (result.Equals(true)) {
                            PlatformUtilities.LaunchUrl(storeUrl);
                            return true;
                        }
                    }
                }
            }

            var welcomeMessage = data.AppConfig.WelcomeMessage;
            // Each distinct welcome text is recorded and saved before it is displayed, so it
            // appears only once even if the dialog is interrupted.
            if (!string.IsNullOrEmpty(welcomeMessage) && !data.MessagesShown.Contains(welcomeMessage)) {
                data.MessagesShown.Add(welcomeMessage);
                await AppSettingsData.Store.SaveAsync();

                popupShown = true;
                await UIManager.ShowRetailMessageBox(welcomeMessage, string.Empty, withCancel: false);
            }

            // The "SignInPage" marker limits this automatic sign-in prompt to one showing while
            // the saved settings persist.
            if (!data.MessagesShown.Contains("SignInPage")) {
                data.MessagesShown.Add("SignInPage");
                await AppSettingsData.Store.SaveAsync();

                popupShown = true;
                await AuthManager.EnsureAuth(true);
            }

            var days = data.AppConfig.DaysBetweenReview;
            var span = TimeSpan.FromDays(days);
            // For example, with DaysBetweenReview 7, a store URL, no rating, 10 days since install
            // and the last prompt 8 days ago, with nothing else shown this activation, the review
            // is solicited.
            if (days > 0 && ! popupShown && !string.IsNullOrEmpty(storeUrl) && data.GetInstallationDuration() > span 
                && data.Rating == 0 && CommonUtilities.TimePassThan(data.LastReviewShownTimeUtcTicks, span)) {
                // Saved before asking, so a declined request still waits another full span.
                data.LastReviewShownTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
                await AppSettingsData.Store.SaveAsync();

                // The store page opens only when SolicitReview returns true.
                if (await PlatformUtilities.SolicitReview()) {
                    await UIManager.ShowRetailMessageBox(AppResource.String.review_message, AppResource.String.rating_message, AppResource.String.button_ok);
                    PlatformUtilities.LaunchUrl(storeUrl);
                    return true;
                }
            }

            return false;
        }

        async Task SyncCollectionAndOthers(bool fromUser, bool collectionLocalChanged, bool deviceStroageProgramtically, bool cloudStorageProgramtically) {
            if (this.Syncing) {
                return;
            }

            if (await burstManager.IsBursting()) {
                return;
            }
            // Checked again because state can change during the awaited burst check.
            if (this.Syncing) {
                return;
            }
            this.Syncing = true;

            try {
                // When not signed in, the cloud sync is skipped but the storage refresh below
                // still runs.
                var signedIn = await AuthManager.EnsureAuth(fromUser);
                if (signedIn) {
                    await SyncManager.Sync_NoThrow(collectionLocalChanged, includeAnonymousSync: false);
                }

                if (deviceStroageProgramtically && cloudStorageProgramtically) {
                    await StorageProvider.RefreshAllProgramatically();
                }
                else if (deviceStroageProgramtically) {
                    await StorageProvider.RefreshDevice(fromUser: false);
                }
                else if (cloudStorageProgramtically) {
                    await StorageProvider.RefreshCloudProgramatically();
                }

            }
            finally {
                // Cleared in finally so a failed sync cannot leave Syncing true and block every
                // later sync.
                this.Syncing = false;
            }
        }
    }
}
