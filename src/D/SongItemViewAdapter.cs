/*
 * A RecyclerView adapter for song rows. It is created with a helper that is registered on attach
 * and unregistered on detach. When the helper raises FindToNotifyItemChanged with a predicate, the
 * adapter re-notifies every matching row. The nested view holder binds one song at a time. It
 * fills in the texts, chooses the subtitle by priority, loads cover art, resets and then sets the
 * state icon, and shows or hides the action buttons. The action icons are grayed while an action
 * mode is active.
 */
using System;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System.Linq;
using AndroidX.Fragment.App;
using System.Globalization;
using AndroidX.AppCompat.App;
using Android.App;
using AndroidX.AppCompat.Widget;

namespace Music.D
{
    /// <summary>
    /// Every item is cast to SongItem through object, so T must be SongItem or a subtype of it.
    /// </summary>
    public class SongItemViewAdapter<T> : RecyclerViewAdapter<T>
    {
        private readonly AndroidX.Fragment.App.Fragment fragment;

        public SongItemViewAdapter
        (
            ItemListFragmentBase<T> fragment,
            RecyclerView recyclerView) :
            base
            (
            itemLayoutId: Resource.Layout.grid_row_cell,
            fragment: fragment,
            recyclerView: recyclerView)
        {
            this.fragment = fragment;
            // The helper is built from the constructor, so a subclass override of
            // CreateAdapterHelper runs before the subclass constructor body.
            AdapterHelper = CreateAdapterHelper();
            AdapterHelper.FindToNotifyItemChanged += (s, e) => FindToNotifyItemChanged(e);
        }

        protected SongItemViewAdapterHelper<T> AdapterHelper { get; }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Registered here and unregistered in OnDetachedFromRecyclerView, which keeps the
            // registration tied to the attachment.
            AdapterHelper.Register();
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            AdapterHelper.Unregister();
        }

        protected virtual SongItemViewAdapterHelper<T> CreateAdapterHelper() =>
            new SongItemViewAdapterHelper<T>(this);

        protected override RecyclerView.ViewHolder CreateViewHolder(View view) =>
            new SongItemViewHolder(view, this);

        /// <summary>
        /// Persists the new order after a drag move: the collection only, without the songs data
        /// and without a sync. As async void, any exception surfaces on the synchronization
        /// context and cannot be awaited by the caller.
        /// </summary>
        protected override async void SaveOnItemMoved() =>
            await CollectionData.Save(songsData: false, sync: false);

        /// <summary>
        /// Walks Items with a running index and notifies each row the predicate matches. The same
        /// item is passed as old and new, which only forces a rebind. When nothing matches, no
        /// notification is sent.
        /// </summary>
        private void FindToNotifyItemChanged(Func<SongItem, bool> predicate)
        {
            var index = 0;
            foreach (T item in Items)
            {
                if (predicate((SongItem)(object)item))
                {
                    NotifyItemChangedInternal(position: index, oldItem: item, newItem: item);
                }
                index++;
            }
        }

        private sealed class SongItemViewHolder : ItemViewHolder
        {
            /// <summary>
            /// These action codes are passed both to SetupListener and to
            /// ItemAction.GetItemActionVisible, so the two must agree.
            /// </summary>
            private const int itemActionInfo = 2;
            private const int itemActionAdd = 4;
            private const int itemActionDownload = 5;
            private const int itemActionAddToDialog = 8;

            public SongItemViewHolder(View view, RecyclerViewAdapter<T> adapter) :
                base(view, adapter)
            {
                // Listeners are attached once per holder, not on every bind.
                SetupListener(AddToMusicLibrary, itemActionAdd);
                SetupListener(Download, itemActionDownload);
                SetupListener(AddTo, itemActionAddToDialog);
                SetupListener(Info, itemActionInfo);
            }

            /// <summary>
            /// Each view property goes through the cached GetUIElement, so reading it again does
            /// not search the layout.
            /// </summary>
            public ImageView ImageCoverArt => (ImageView)GetUIElement(Resource.Id.imageCoverArt);
            public ImageView ImageSongState => (ImageView)GetUIElement(Resource.Id.imageSongState);
            public TextView PubDate => (TextView)GetUIElement(Resource.Id.pubDate);
            public TextView Name => (TextView)GetUIElement(Resource.Id.name);
            public TextView LongDescription => (TextView)GetUIElement(Resource.Id.longDescription);
            public TextView ArtistAlbum => (TextView)GetUIElement(Resource.Id.artistAlbum);
            public TextView Subtitle => (TextView)GetUIElement(Resource.Id.subtitle);

            public ViewGroup AddToMusicLibrary => (ViewGroup)GetUIElement(Resource.Id.itemActionLibraryAdd);
            public ImageView ImageAddToMusicLibrary => (ImageView)GetUIElement(Resource.Id.imageItemActionLibraryAdd);

            public ViewGroup Download => (ViewGroup)GetUIElement(Resource.Id.itemActionDownload);
            public ImageView ImageDownload => (ImageView)GetUIElement(Resource.Id.imageItemActionDownload);

            public ViewGroup AddTo => (ViewGroup)GetUIElement(Resource.Id.itemActionAddTo);
            public ImageView ImageAddTo => (ImageView)GetUIElement(Resource.Id.imageItemActionAddTo);

            public ViewGroup Info => (ViewGroup)GetUIElement(Resource.Id.itemActionInfo);
            public ImageView ImageInfo => (ImageView)GetUIElement(Resource.Id.imageItemActionInfo);

            public override void Bind(T item)
            {
                base.Bind(item);

                var adapter = (SongItemViewAdapter<T>)Adapter;
                var currentSong = (SongItem)(object)item;
                // Runs before any field is read, so metadata prepared for this song shows up in
                // the same bind.
                SongMetadataData.Store.Instance.OnBeforeBind(currentSong);

                Name.Text = currentSong.Name;

                // For a podcast this is the title-cased pub-date description, otherwise ImplType.
                // An empty or null value hides the view.
                var pubDateValue = currentSong.IsPodcast
                   ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(currentSong.PubDateDescription)
                   : currentSong.ImplType;
                PubDate.Visibility = !string.IsNullOrEmpty(pubDateValue) ? ViewStates.Visible : ViewStates.Gone;
                PubDate.Text = pubDateValue;

                if (currentSong.IsPodcast &&
                    !string.IsNullOrEmpty(currentSong.NormalizedLongDescription))
                {
                    LongDescription.Visibility = ViewStates.Visible;
                    LongDescription.Text = currentSong.NormalizedLongDescription;
                }
                else
                {
                    LongDescription.Visibility = ViewStates.Gone;
                }

                ArtistAlbum.Text = currentSong.ArtistAlbumOrUnknown;

                // Null means NotFoundItems has not been queried yet. The second branch sets it
                // only when the first branch fails, and the Streaming case reuses it. For a song
                // that is downloading, it stays null and is queried there instead.
                bool? songNotFound = null;
                var downloadData = DownloadData.Store.Instance;
                // Subtitle priority: download progress when total is above zero, then "no longer
                // available", then the podcast playing text, then the song's own subtitle.
                if (downloadData.DownloadingItems.TryGetValue(currentSong.UniqueId, out var downloadValue) &&
                    downloadValue.total > 0)
                {
                    // Bytes are converted to megabytes, so a total of 5242880 becomes 5.0 before
                    // being formatted with "n2". Progress is formatted with "p0".
                    Subtitle.Text = string.Format(CultureInfo.InvariantCulture, AppResource.String.text_downloading,
                        PlatformUtilities.UnicodeWrap(downloadValue.progress, "p0"),
                        PlatformUtilities.UnicodeWrap(downloadValue.total / 1024.0 / 1024.0, "n2"));
                }
                else if ((songNotFound = downloadData.NotFoundItems.Contains(currentSong.UniqueId)).Value)
                {
                    Subtitle.Text = AppResource.String.hint_message_no_longer_available;
                }
                else if (currentSong.IsPodcast &&
                    PodcastPlayingData.Store.Instance.TryGetPlayingText(currentSong.UniqueId, out var playingText))
                {
                    Subtitle.Text = playingText;
                }
                else
                {
                    Subtitle.Text = currentSong.Subtitle;
                }

                if (!currentSong.IsPodcast)
                {
                    ImageCoverArt.Visibility = ViewStates.Visible;
                    ImageHelper.LoadAvartarSong(ImageCoverArt, currentSong.CoverArtUri, adapter.fragment);
                }
                else
                {
                    ImageCoverArt.Visibility = ViewStates.Gone;
                }

                // Holders are recycled, so everything the previous song may have set is reset
                // here. That covers the visibility, the color filter, the image, any running
                // animation, the background and the name color. Each case below then sets only
                // what it needs.
                ImageSongState.Visibility = ViewStates.Visible;
                ImageSongState.ClearColorFilter();
                ImageSongState.SetImageResource(0);
                (ImageSongState.Background as AnimationDrawable)?.Stop();
                ImageSongState.SetBackgroundResource(0);
                Name.SetTextColor(Resource.Color.colorPrimary, adapter.fragment.Activity);

                var songState = ItemActionHelper.GetSongState(currentSong, adapter.AdapterHelper.SongItemsEquals);
                switch (songState)
                {
                    case SongState.NoIcon:
                        ImageSongState.Visibility = ViewStates.Gone;
                        break;

                    case SongState.CurrentTrackPlaying:
                        ImageSongState.SetBackgroundResource(Resource.Drawable.animation_playing_track);
                        ImageSongState.BackgroundTintList = ColorStateList.ValueOf(AndroidHelper.GetColor(Resource.Color.colorAccent, adapter.fragment.Activity));
                        (ImageSongState.Background as AnimationDrawable)?.Start();
                        Name.SetTextColor(Resource.Color.colorAccent, adapter.fragment.Activity);
                        break;

                    case SongState.CurrentTrackPaused:
                        ImageSongState.SetImageResource(Resource.Drawable.ic_song_current_play);
                        ImageSongState.SetColorFilter(Resource.Color.colorAccent, adapter.fragment.Activity);
                        Name.SetTextColor(Resource.Color.colorAccent, adapter.fragment.Activity);
                        break;

                    case SongState.Streaming:
                        ImageSongState.SetImageResource(Resource.Drawable.ic_action_streamed_song);

                        // The icon and name turn gray when the app is last known to be offline or
                        // the song is in NotFoundItems.
                        if (ConnectivityHelper.Instance.IsLastKnownOffline_UI() ||
                            (songNotFound ?? downloadData.NotFoundItems.Contains(currentSong.UniqueId)))
                        {
                            ImageSongState.SetColorFilter(Resource.Color.colorGray, adapter.fragment.Activity);
                            Name.SetTextColor(Resource.Color.colorGray, adapter.fragment.Activity);
                        }
                        break;

                    case SongState.Downloading:
                        ImageSongState.SetColorFilter(Resource.Color.colorPurple, adapter.fragment.Activity);
                        ImageSongState.SetImageResource(Resource.Drawable.ic_action_file_download);
                        break;

                    case SongState.Downloaded:
                        ImageSongState.SetImageResource(Resource.Drawable.ic_downloaded_song);
                        break;

                    // Any SongState not listed above throws.
                    default:
                        throw new InvalidOperationException();
                }

                // All three buttons start hidden. AddTo is evaluated only when library-add stays
                // hidden, so at most one of the two shows. Download and Info are evaluated
                // independently.
                AddToMusicLibrary.Visibility = ViewStates.Gone;
                Download.Visibility = ViewStates.Gone;
                AddTo.Visibility = ViewStates.Gone;
                if (!EvaluateVisibility(AddToMusicLibrary, itemActionAdd))
                {
                    EvaluateVisibility(AddTo, itemActionAddToDialog);
                }
                EvaluateVisibility(Download, itemActionDownload);
                EvaluateVisibility(
                    Info, itemActionInfo);

                // While an action mode is active, every action icon is grayed. Otherwise the
                // filters are cleared, which is needed because the holder may have been grayed
                // earlier.
                if (adapter.ActionMode != null)
                {
                    ImageAddToMusicLibrary.SetColorFilter(Resource.Color.colorGray, adapter.fragment.Activity);
                    ImageDownload.SetColorFilter(Resource.Color.colorGray, adapter.fragment.Activity);
                    ImageAddTo.SetColorFilter(Resource.Color.colorGray, adapter.fragment.Activity);
                    ImageInfo.SetColorFilter(Resource.Color.colorGray, adapter.fragment.Activity);
                }
                else
                {
                    ImageAddToMusicLibrary.ClearColorFilter();
                    ImageDownload.ClearColorFilter();
                    ImageAddTo.ClearColorFilter();
                    ImageInfo.ClearColorFilter();
                }
            }

            /// <summary>
            /// Sets the view's visibility from ItemAction for the current item and returns it, so
            /// the caller can chain decisions.
            /// </summary>
            private bool EvaluateVisibility(View clickView, int actionName)
            {
                var adapter = (SongItemViewAdapter<T>)Adapter;
                var visible = adapter.ItemAction.GetItemActionVisible(CurrentItem, actionName);
                clickView.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
                return visible;
            }
        }
    }
}
