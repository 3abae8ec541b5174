/*
 * Shows one playlist in a single fragment container. StartPlaylistActivity writes the playlist as
 * three extras: name, type as an int, and id. GetPlaylistItem reads the same keys back and looks
 * the item up again; ActivityCloudPlaylistDetail uses the same pair. OnCreate subscribes to the
 * item's PropertyChanged and OnDestroy unsubscribes, so the title follows the item while the page
 * lives.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Music.D
{
    /// <summary>
    /// One playlist's page. The playlist travels as name, type and id and is looked up again here.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    [MetaData("android.app.default_searchable", Value = "named.ActivitySearch")]
    public class ActivityPlaylistDetail : BackSearchableActivityBase
    {
        protected override int LayoutId => Resource.Layout.activity_fragment;

        public static Task Start_ClearTop(PlaylistItem playlistItem) => StartPlaylistActivity(typeof(ActivityPlaylistDetail), playlistItem);

        /// <summary>
        /// Starts the page type for the playlist; an open page of that type and those above it
        /// close first.
        /// </summary>
        internal static Task StartPlaylistActivity(Type activityType, PlaylistItem playlistItem)
        {
            var activity = App.Instance.CurrentActivity!;
            var intent = new Intent(activity, activityType);
            // The keys are the property names, so they stay the same on both ends as long as both
            // use nameof.
            intent.PutExtra(nameof(PlaylistItem.Name), playlistItem.Name);
            // The enum travels as its int value and is cast back on read.
            intent.PutExtra(nameof(PlaylistItem.Type), (int)playlistItem.Type);
            intent.PutExtra(nameof(PlaylistItem.PlaylistId), playlistItem.PlaylistId);
            return AndroidHelper.StartActivityHelper(activity, intent, false);
        }

        /// <summary>
        /// A missing type extra reads as 0 cast to PlaylistType. Of the lookup's result, only
        /// playlistItem is kept.
        /// </summary>
        internal static PlaylistItem GetPlaylistItem(Intent intent) =>
            PlaylistItem.GetOrEmpty(intent.GetStringExtra(nameof(PlaylistItem.Name)), (PlaylistType)intent.GetIntExtra(nameof(PlaylistItem.Type), 0), intent.GetStringExtra(nameof(PlaylistItem.PlaylistId))).playlistItem;

        /// <summary>
        /// This is set in OnCreate before any other use; null! only silences the nullable warning
        /// until then.
        /// </summary>
        private PlaylistItem playlistItem = null!;

        /// <summary>
        /// The toolbar shows the playlist's name, also after a rename.
        /// </summary>
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            playlistItem = GetPlaylistItem(Intent!);
            Title = playlistItem.Name;
            playlistItem.PropertyChanged += PlaylistItem_PropertyChanged;
            SupportFragmentManager.GetOrCreate(Resource.Id.fragment_container, () => PlaylistDetailFragment.NewInstance(playlistItem));
        }

        protected override void OnDestroy()
        {
            // Unsubscribes the same item that OnCreate subscribed. Otherwise the item's event
            // would keep holding this activity after it is destroyed.
            playlistItem.PropertyChanged -= PlaylistItem_PropertyChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// Any property change resets the title, not only the name; the sender and property name
        /// are ignored.
        /// </summary>
        private void PlaylistItem_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => Title = playlistItem.Name;

        protected override Type GetSearchLandingTab() => typeof(SearchYouTubeFragmentHolder);
    }
}
