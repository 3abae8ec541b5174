/*
 * Lists either artists or albums from the shared collection store. The kind comes from a
 * PlaylistType stored as an int under "Type" in the Arguments bundle: NewInstance writes it and
 * OnCreate reads it back. Items is only meaningful after OnCreate, and any type other than Artist
 * or Album throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using CollectionData;
using AndroidSupportV7Widget = Android.Support.V7.Widget;

namespace Music.Droid
{
    /// <summary>アーティスト/アルバムのリストを表示するフラグメント</summary>
    public sealed class ArtistsAlbumsFragment : ItemListFragmentBase<PlaylistItem>
    {
        /// <summary>
        /// Evaluated on every access, so it always returns the store's current view rather than a
        /// captured list.
        /// </summary>
        public override IList<PlaylistItem> Items => playlistType == PlaylistType.Artist ? Store.Instance.ArtistsView : playlistType == PlaylistType.Album ? Store.Instance.AlbumsView : throw new InvalidOperationException();

        private PlaylistType playlistType;

        public static ArtistsAlbumsFragment NewInstance(PlaylistType playlistType)
        {
            ArtistsAlbumsFragment instance = new ArtistsAlbumsFragment() { Arguments = new Bundle() };
            instance.Arguments.PutInt("Type", (int)playlistType);
            return instance;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            playlistType = (PlaylistType)Arguments.GetInt("Type");
        }

        protected override AndroidSupportV7Widget.RecyclerView.Adapter GetAdapter(AndroidSupportV7Widget.RecyclerView recycleView) => new PlaylistItemViewAdapter(this, recycleView);

        /// <summary>
        /// Items use the general playlist item action, with no picking behaviour.
        /// </summary>
        public override ItemActionBase<PlaylistItem> ItemAction { get; } = new PlaylistItemAction();
    }
}
