/*
 * Binds one playlist to a view once, outside any adapter. The constructor sends a tap on the whole
 * view to the playlist's click action and a tap on the play button to its Play action, hides the
 * more button, and fills the views through Bind. Views are looked up by id through the base
 * class's GetUIElement.
 */
using Android.Content;
using Android.Views;
using AndroidX.Fragment.App;

namespace Music.D
{
    public class SinglePlaylistViewHolder : ViewBindingPropertyBagBase
    {
        private readonly Fragment owner;
        /// <summary>
        /// The click handlers keep the constructor's item, so a later Bind with another item
        /// updates the views but not what the taps act on.
        /// </summary>
        public SinglePlaylistViewHolder(View view, Fragment owner, PlaylistItem item) : base(view)
        {
            this.owner = owner;
            // Each holder creates its own action object, which both handlers use.
            var itemAction = new PlaylistItemAction();
            view.Click += (s, e) => itemAction.InvokeClickAction(item);
            this.PlayButton.Click += (s, e) => itemAction.InvokeItemAction(item, Enums.DeviceActionName.Play);
            this.More.Visibility = ViewStates.Gone;
            Bind(item);
        }
        public Android.Widget.ImageView Image
        {
            get
            {
                return (Android.Widget.ImageView)GetUIElement(2131231060);
            }
        }

        public Android.Widget.ImageView ImagePlaylistType
        {
            get
            {
                return (Android.Widget.ImageView)GetUIElement(2131231084);
            }
        }

        public Android.Widget.TextView SongCount
        {
            get
            {
                return (Android.Widget.TextView)GetUIElement(2131231470);
            }
        }

        public Android.Widget.TextView Name
        {
            get
            {
                return (Android.Widget.TextView)GetUIElement(2131231469);
            }
        }

        public Android.Widget.TextView Description
        {
            get
            {
                return (Android.Widget.TextView)GetUIElement(2131231454);
            }
        }

        public Android.Widget.TextView SongsExample
        {
            get
            {
                return (Android.Widget.TextView)GetUIElement(2131231475);
            }
        }

        public ViewGroup PlayButton
        {
            get
            {
                return (ViewGroup)GetUIElement(2131230903);
            }
        }

        public ViewGroup More
        {
            get
            {
                return (ViewGroup)GetUIElement(2131230896);
            }
        }

        public virtual void Bind(PlaylistItem item)
        {
            this.SongCount.Text = item.DisplaySongCountString;
            this.Name.Text = item.Name;
            Description.Text = item.PlaylistTypeDescription;
            this.SongsExample.Text = item.SongExample;

            // The owner fragment is passed to the image loader along with the target view and
            // cover URI.
            ImageHelper.LoadAvartarPlaylist(Image, item.CoverArtUri, owner);

            // Hidden first so the badge appears only when the checks below pass.
            ImagePlaylistType.Visibility = ViewStates.Gone;
            // Only cloud playlists with a non-empty id are checked. The badge shows if any of the
            // three subscription stores reports the id as subscribed, and the checks stop at the
            // first store that does.
            if (item.Type == PlaylistType.Cloud
                && !string.IsNullOrEmpty(item.PlaylistId))
            {
                if (CloudPlaylistData.Store.Instance.IsSubscribe(item.PlaylistId)
                    || YouTubePlaylistData.Store.Instance.IsSubscribe(item.PlaylistId)
                    || SoundCloudPlaylistData.Store.Instance.IsSubscribe(item.PlaylistId))
                {
                    ImagePlaylistType.Visibility = ViewStates.Visible;
                    ImagePlaylistType.SetImageResource(2131165411);
                }
            }
        }
    }
}
