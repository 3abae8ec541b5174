/*
 * Recycler view adapters for songs, chart entries, the now-playing queue, playlists and podcasts.
 * Each adapter creates its own view holder, whose Bind fills in text and loads cover art through
 * the fragment the adapter keeps. Each one also overrides SaveOnItemMoved to persist the store
 * that owns its items after a drag. While attached to a recycler view, the playlist and podcast
 * adapters listen for feed add/delete events and rebind rows whose feed matches, so the
 * subscription badge set in Bind stays current.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Plugin.MediaManager.Abstractions;

namespace Music.D;

public class AddSongsSongItemViewAdapter(
    ItemListFragmentBase<CollectionSongItem> fragment,
    RecyclerView recyclerView)
    : SongItemViewAdapter<CollectionSongItem>(fragment, recyclerView)
{
    /// <summary>
    /// In this list a tap selects or deselects the item in action mode instead of playing it.
    /// </summary>
    protected override void OnItemClick(CollectionSongItem item) => OnActionModeItemSelected(item);
}

public class ChartSongItemViewAdapter(
    ItemListFragmentBase<ChartSongItemBase> fragment,
    RecyclerView recyclerView) :
RecyclerViewAdapter<ChartSongItemBase>(Resource.Layout.grid_item_chart_song, fragment, recyclerView)
{
    /// <summary>
    /// Kept so the view holder can pass the fragment to the image loader.
    /// </summary>
    private readonly AndroidX.Fragment.App.Fragment fragment = fragment;

    protected override RecyclerView.ViewHolder CreateViewHolder(View view) => new BillboardSongViewHolder(view, this);

    /// <summary>
    /// async void: the save finishes after the move handler has returned, and no completion or
    /// failure reaches the caller.
    /// </summary>
    protected override async void SaveOnItemMoved() => await ChartData.Store.SaveAsync();

    private sealed class BillboardSongViewHolder : ItemViewHolder
    {
        public BillboardSongViewHolder(View view, RecyclerViewAdapter<ChartSongItemBase> adapter) : base(view, adapter)
        {
        }

        public ImageView Image => (ImageView)GetUIElement(Resource.Id.list_image);

        public TextView Name => (TextView)GetUIElement(Resource.Id.list_title);

        public TextView Artist => (TextView)GetUIElement(Resource.Id.list_artist);

        public override void Bind(ChartSongItemBase item)
        {
            base.Bind(item);

            ChartSongItemViewAdapter songAdapter = (ChartSongItemViewAdapter)Adapter;

            this.Name.Text = item.Name;
            this.Artist.Text = item.Artist;

            ImageHelper.LoadAvartarSong(this.Image, item.CoverArtUri, songAdapter.fragment);
        }
    }
}

public class NowPlayingSongItemViewAdapter : SongItemViewAdapter<IMediaFile>
{
    /// <summary>
    /// Forwards the helper's ScrollToCurrentTrack event to the method below; the cast expects the
    /// helper built by CreateAdapterHelper.
    /// </summary>
    public NowPlayingSongItemViewAdapter(
        ItemListFragmentBase<IMediaFile> fragment,
        RecyclerView recyclerView)
        : base(fragment, recyclerView)
    {
        ((NowPlayingSongItemViewAdapterHelper)this.AdapterHelper).ScrollToCurrentTrack += (s, e) => ScrollToCurrentTrack();
    }

    /// <summary>
    /// Scans Items in order and scrolls to the first entry the helper considers equal to the
    /// store's current track. For example, if the current track is the third item, position reaches
    /// 2 and the list scrolls there. Does nothing when there is no current track or no match.
    /// </summary>
    public void ScrollToCurrentTrack()
    {
        NowPlayingSongItem matchItem = NowPlayingData.Store.Instance.CurrentTrack;
        if (matchItem != null)
        {
            int position = 0;
            // Each item is treated as a NowPlayingSongItem for the comparison, and position counts
            // the items already passed.
            foreach (NowPlayingSongItem item in this.Items)
            {
                if (this.AdapterHelper.SongItemsEquals(matchItem, item))
                {
                    this.RecyclerView.ScrollToPosition(position);
                    return;
                }

                position++;
            }
        }
    }

    protected override SongItemViewAdapterHelper<IMediaFile> CreateAdapterHelper() => new NowPlayingSongItemViewAdapterHelper(this);

    protected override async void SaveOnItemMoved() => await NowPlayingData.Store.Instance.Save(true);
}

public class PlaylistItemViewAdapter : RecyclerViewAdapter<PlaylistItem>
{
    private readonly AndroidX.Fragment.App.Fragment fragment;

    /// <summary>
    /// The layout id lets a subclass reuse this adapter with a different layout, as the grid
    /// adapter does.
    /// </summary>
    public PlaylistItemViewAdapter(
        int itemLayoutId,
        ItemListFragmentBase<PlaylistItem> fragment,
        RecyclerView recyclerView)
        : base(itemLayoutId, fragment, recyclerView)
    {
        this.fragment = fragment;
    }

    public PlaylistItemViewAdapter(
        ItemListFragmentBase<PlaylistItem> fragment,
        RecyclerView recyclerView)
        : this(Resource.Layout.list_item_playlist, fragment, recyclerView)
    {
    }

    /// <summary>
    /// Listens to three subscribable stores while attached, with each generic instantiation
    /// matching that store's item type. The same method groups are removed on detach, so a detached
    /// adapter receives no further notifications.
    /// </summary>
    public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
    {
        base.OnAttachedToRecyclerView(recyclerView);

        CloudPlaylistData.Store.Instance.FeedAddedOrDeleted += this.SubscribableData_FeedAddedOrDeleted<CollectionCloudPlaylistItem>;
        YouTubePlaylistData.Store.Instance.FeedAddedOrDeleted += this.SubscribableData_FeedAddedOrDeleted<CollectionYouTubePlaylistItem>;
        SoundCloudPlaylistData.Store.Instance.FeedAddedOrDeleted += this.SubscribableData_FeedAddedOrDeleted<CollectionSoundCloudPlaylistItem>;
    }

    public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
    {
        base.OnDetachedFromRecyclerView(recyclerView);
        CloudPlaylistData.Store.Instance.FeedAddedOrDeleted -= this.SubscribableData_FeedAddedOrDeleted<CollectionCloudPlaylistItem>;
        YouTubePlaylistData.Store.Instance.FeedAddedOrDeleted -= this.SubscribableData_FeedAddedOrDeleted<CollectionYouTubePlaylistItem>;
        SoundCloudPlaylistData.Store.Instance.FeedAddedOrDeleted -= this.SubscribableData_FeedAddedOrDeleted<CollectionSoundCloudPlaylistItem>;
    }

    protected override RecyclerView.ViewHolder CreateViewHolder(View view) => new PlaylistItemViewHolder(view, this);

    protected override async void SaveOnItemMoved() => await CollectionData.Save(false, false);

    /// <summary>
    /// Rebinds every row whose PlaylistId equals the changed feed's URL, ignoring case, whether the
    /// feed was added or deleted. For example, if rows 0 and 3 match, two notifications go out, at
    /// indices 0 and 3. The counter i supplies the position because foreach gives no index.
    /// </summary>
    private void SubscribableData_FeedAddedOrDeleted<T>(object sender, (T podcast, bool added) feedUrl) where T : ISubscribableItem
    {
        int i = 0;
        foreach (PlaylistItem item in this.Items)
        {
            if (CommonUtilities.EqualsIgnoreCase(feedUrl.podcast.FeedUrl, item.PlaylistId))
            {
                this.NotifyItemChangedInternal(i, item, item);
            }

            i++;
        }
    }

    private sealed class PlaylistItemViewHolder : ItemViewHolder
    {
        public PlaylistItemViewHolder(View view, RecyclerViewAdapter<PlaylistItem> adapter) : base(view, adapter)
        {
            // Only this list layout wires a play button; the grid holder further down sets up no
            // listener.
            SetupListener(this.PlayButton, Enums.DeviceActionName.Play);
        }

        public ImageView Image => (ImageView)GetUIElement(Resource.Id.list_image);

        public ImageView ImagePlaylistType => (ImageView)GetUIElement(Resource.Id.list_image_playlist_type);

        public TextView SongCount => (TextView)GetUIElement(Resource.Id.list_song_count);

        public TextView Name => (TextView)GetUIElement(Resource.Id.list_name);

        public TextView Description => (TextView)GetUIElement(Resource.Id.list_description);

        public TextView SongsExample => (TextView)GetUIElement(Resource.Id.list_songs_example);

        public ViewGroup PlayButton => (ViewGroup)GetUIElement(Resource.Id.button_item_play);

        public override void Bind(PlaylistItem item)
        {
            base.Bind(item);

            PlaylistItemViewAdapter playlistAdapter = (PlaylistItemViewAdapter)Adapter;

            this.Name.Text = item.Name;
            this.SongCount.Text = item.DisplaySongCountString;
            this.Description.Text = item.PlaylistTypeDescription;
            this.SongsExample.Text = item.SongExample;

            ImageHelper.LoadAvartarPlaylist(this.Image, item.CoverArtUri, playlistAdapter.fragment);

            // Hidden first because holders are reused; otherwise a badge from a previously bound
            // item would remain.
            this.ImagePlaylistType.Visibility = ViewStates.Gone;
            // The badge appears only for cloud playlists with a non-empty id that at least one of
            // the three stores reports as subscribed.
            if (item.Type == PlaylistType.Cloud && !string.IsNullOrEmpty(item.PlaylistId))
            {
                if (CloudPlaylistData.Store.Instance.IsSubscribe(item.PlaylistId) ||
                    YouTubePlaylistData.Store.Instance.IsSubscribe(item.PlaylistId) ||
                    SoundCloudPlaylistData.Store.Instance.IsSubscribe(item.PlaylistId))
                {
                    this.ImagePlaylistType.Visibility = ViewStates.Visible;
                    this.ImagePlaylistType.SetImageResource(Resource.Drawable.ic_subscribe);
                }
            }
        }
    }
}

public class PlaylistGridItemViewAdapter(ItemListFragmentBase<PlaylistItem> fragment,
    RecyclerView recyclerView)
    : PlaylistItemViewAdapter(Resource.Layout.grid_item_playlist, fragment, recyclerView)
{
    /// <summary>
    /// A separate copy of the fragment, because the base class keeps its own field private and this
    /// nested holder cannot reach it.
    /// </summary>
    private readonly AndroidX.Fragment.App.Fragment fragment = fragment;

    protected override RecyclerView.ViewHolder CreateViewHolder(View view) => new PlaylistItemViewHolder(view, this);

    /// <summary>
    /// Grid cells show only cover art and the subscription badge; name, song count and description
    /// are not set here.
    /// </summary>
    private sealed class PlaylistItemViewHolder : ItemViewHolder
    {
        public PlaylistItemViewHolder(View view, RecyclerViewAdapter<PlaylistItem> adapter) : base(view, adapter)
        {
        }

        public ImageView Image => (ImageView)GetUIElement(Resource.Id.list_image);

        public ImageView ImagePlaylistType => (ImageView)GetUIElement(Resource.Id.list_image_playlist_type);

        public override void Bind(PlaylistItem item)
        {
            base.Bind(item);

            PlaylistGridItemViewAdapter playlistAdapter = (PlaylistGridItemViewAdapter)Adapter;

            ImageHelper.LoadAvartarPlaylist(this.Image, item.CoverArtUri, playlistAdapter.fragment);

            this.ImagePlaylistType.Visibility = ViewStates.Gone;
            if (item.Type == PlaylistType.Cloud && !string.IsNullOrEmpty(item.PlaylistId))
            {
                if (CloudPlaylistData.Store.Instance.IsSubscribe(item.PlaylistId) ||
                    YouTubePlaylistData.Store.Instance.IsSubscribe(item.PlaylistId) ||
                    SoundCloudPlaylistData.Store.Instance.IsSubscribe(item.PlaylistId))
                {
                    this.ImagePlaylistType.Visibility = ViewStates.Visible;
                    this.ImagePlaylistType.SetImageResource(Resource.Drawable.ic_subscribe);
                }
            }
        }
    }
}

public class PodcastItemViewAdapter<T>(ItemListFragmentBase<T> fragment,
    RecyclerView recyclerView)
    : RecyclerViewAdapter<T>(Resource.Layout.list_item_playlist, fragment, recyclerView)
    where T : PodcastItem
{
    private readonly AndroidX.Fragment.App.Fragment fragment = fragment;
    /// <summary>
    /// Cleared on detach so that an attach whose store load finishes after detach does not
    /// subscribe. Without it, the handler would be added after detach and nothing would remove it.
    /// </summary>
    private bool activityRunning;
    private PodcastData podcastData;

    public override async void OnAttachedToRecyclerView(RecyclerView recyclerView)
    {
        base.OnAttachedToRecyclerView(recyclerView);

        this.activityRunning = true;

        // The store can load asynchronously, and the view may be detached while this awaits.
        PodcastData data = await PodcastData.Store.GetInstanceAsync();
        if (this.activityRunning)
        {
            data.FeedAddedOrDeleted += this.PodcastData_FeedAddedOrDeleted;
            this.podcastData = data;
        }
    }

    public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
    {
        base.OnDetachedFromRecyclerView(recyclerView);

        this.activityRunning = false;

        // Null when the store load had not finished before detach, in which case no handler was
        // added and there is nothing to remove.
        if (this.podcastData != null)
        {
            this.podcastData.FeedAddedOrDeleted -= this.PodcastData_FeedAddedOrDeleted;
            this.podcastData = null;
        }
    }

    protected override RecyclerView.ViewHolder CreateViewHolder(View view) => new PodcastItemViewHolder(view, this);

    protected override async void SaveOnItemMoved() => await PodcastData.Store.SaveAsync();

    /// <summary>
    /// Uses the same matching as the playlist adapter, but against each podcast's FeedUrl: every
    /// row whose URL equals the changed feed's, ignoring case, is rebound at its index.
    /// </summary>
    private void PodcastData_FeedAddedOrDeleted(object sender, (CollectionPodcastItem podcast, bool added) feedUrl)
    {
        int i = 0;

        foreach (T item in this.Items)
        {
            PodcastItem podcast = item;
            if (CommonUtilities.EqualsIgnoreCase(feedUrl.podcast.FeedUrl, podcast.FeedUrl))
            {
                this.NotifyItemChangedInternal(i, podcast, podcast);
            }

            i++;
        }
    }

    private sealed class PodcastItemViewHolder : ItemViewHolder
    {
        public PodcastItemViewHolder(View view, RecyclerViewAdapter<T> adapter) : base(view, adapter)
        {
            SetupListener(this.PlayButton, Enums.DeviceActionName.Play);
        }

        public ImageView Image => (ImageView)GetUIElement(Resource.Id.list_image);

        public ImageView ImageSubscribed => (ImageView)GetUIElement(Resource.Id.list_image_playlist_type);

        public TextView PubDate => (TextView)GetUIElement(Resource.Id.list_song_count);

        public TextView Title => (TextView)GetUIElement(Resource.Id.list_name);

        public TextView Artist => (TextView)GetUIElement(Resource.Id.list_description);

        public TextView TrackCountAndGenre => (TextView)GetUIElement(Resource.Id.list_songs_example);

        public ViewGroup PlayButton => (ViewGroup)GetUIElement(Resource.Id.button_item_play);

        public override void Bind(T item)
        {
            base.Bind(item);

            PodcastItemViewAdapter<T> songAdapter = (PodcastItemViewAdapter<T>)Adapter;

            // Title-cases the date text using the current culture's rules, so "last week" becomes
            // "Last Week".
            this.PubDate.Text = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(item.PubDateDescription);
            this.Title.Text = item.Name;
            this.Artist.Text = item.ArtistOrUnknown;
            this.TrackCountAndGenre.Text = item.TrackCountAndGenreOrLonely;

            ImageHelper.LoadAvartarPlaylist(this.Image, item.CoverArtUri, songAdapter.fragment);

            // Both branches set visibility because holders are reused. The badge needs a non-empty
            // feed URL that the podcast store reports as subscribed.
            if (!string.IsNullOrEmpty(item.FeedUrl) && PodcastData.Store.Instance.IsSubscribe(item.FeedUrl))
            {
                this.ImageSubscribed.Visibility = ViewStates.Visible;
                this.ImageSubscribed.SetImageResource(Resource.Drawable.ic_subscribe);
            }
            else
            {
                this.ImageSubscribed.Visibility = ViewStates.Gone;
            }
        }
    }
}
