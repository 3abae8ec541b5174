/*
 * Shows a song picker for one playlist: Start passes the playlist's name and type through the
 * intent, OnCreate rebuilds the playlist item from them and hosts an AddSongsFragment, and the
 * fragment's Completed event delivers the chosen songs to be saved.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using System.Threading.Tasks;
using static Android.Views.ViewGroup;

namespace Music.D
{
   [Activity(ScreenOrientation = ScreenOrientation.Portrait
           , WindowSoftInputMode = SoftInput.AdjustResize)]
   public class ActivityAddSongs : BackActivityBase
   {
      protected override int LayoutId => 2131427356;

      protected override bool IsPeekVisible => false;

      public static Task Start(PlaylistItem playlistItem)
      {
         Activity activity = App.Instance.CurrentActivity;
         Intent intent = new Intent(activity, typeof(ActivityAddSongs));
         intent.PutExtra("Name", playlistItem.Name);
         // The playlist type enum travels as an int extra.
         intent.PutExtra("Type", (int)playlistItem.Type);
         return AndroidHelper.StartActivityHelper(activity, intent, false);
      }

      /// <summary>
      /// The picked songs are added to the playlist, then the screen closes.
      /// </summary>
      protected override void OnCreate(Bundle? savedInstanceState)
      {
         base.OnCreate(savedInstanceState);
         Title = AppResource.String.title_add_songs;
         var playlistItem = ActivityPlaylistDetail.GetPlaylistItem(Intent!);
         var fragment = SupportFragmentManager.GetOrCreate(Resource.Id.fragment_container, AddSongsFragment.NewInstance);
         // The async lambda runs as an async void handler, so Finish is reached only after the
         // save finishes; if the save throws, the screen stays open.
         fragment.Completed += async (s, songs) =>
         {
            await playlistItem.AddToPlaylist_Save(songs);
            Finish();
         };
      }
   }
}
