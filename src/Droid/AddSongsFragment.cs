/*
 * Shows the song list used to pick songs for a playlist. NewInstance first resets the shared
 * collection store's refine filter to All. The constructor forwards the item action's
 * add-to-playlist event to Completed.
 */
using System;
using Android.OS;
using Android.Views;
using AndroidSupportV7Widget = Android.Support.V7.Widget;

namespace Music.Droid
{
    /// <summary>曲からプレイリストに追加するフラグメント</summary>
    public sealed class AddSongsFragment : SongsFragment
    {
        public event EventHandler<SongItem[]> Completed;

        public override ItemActionBase<CollectionSongItem> ItemAction { get; } = new AddSongs_SongItemAction();

        public static AddSongsFragment NewInstance()
        {
            // The filter is changed on the shared store before the fragment exists, so the new
            // list is built from every song.
            CollectionData.Store.Instance.ChangeRefine(RefineType.All);
            return new AddSongsFragment();
        }

        public AddSongsFragment()
        {
            ((AddSongs_SongItemAction)ItemAction).OnAddToPlaylistInvoked += (s, songs) => Completed?.Invoke(this, songs);
        }

        protected override AndroidSupportV7Widget.RecyclerView.Adapter GetAdapter(AndroidSupportV7Widget.RecyclerView recyclerView) => new AddSongsSongItemViewAdapter(this, recyclerView);
    }
}
