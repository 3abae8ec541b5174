/*
 * Shows a dialog that sends a set of songs to a playlist, or to play next or to the queue.
 * ShowDialog serializes the songs and stores three strings in the Arguments bundle: the song array
 * type, the serialized songs and the song-item action's type name. OnCreate reads them back into
 * fields, so the header builder and every click handler depend on OnCreate having run. The header
 * creates the action type by reflection and calls its GetItemsActionVisible and InvokeItemsAction
 * methods by name, deserializing the songs again on each call. Picking an existing playlist
 * dismisses the dialog, opens that playlist, waits, then saves the songs to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Array = System.Array;

namespace Music.Droid
{
    /// <summary>プレイリストにSongsを追加するフラグメント</summary>
    public sealed class AddToPlaylistFragment : PlaylistsFragmentBase
    {
        /// <summary>
        /// These three fields stay null until OnCreate fills them from Arguments.
        /// </summary>
        private Type serializedType;
        private string serializedSongsToAdd;
        private Type songItemActionType;

        /// <summary>
        /// Only custom playlists are offered as targets.
        /// </summary>
        public override IList<PlaylistItem> Items { get; } = CollectionData.Store.Instance.CustomPlaylistsView;
        public override ItemActionBase<PlaylistItem> ItemAction { get; }
        public override Func<ViewGroup, View> GetHeaderViewFunc { get; }

        /// <summary>
        /// T is stored as typeof(T[]), so Deserialize rebuilds an array with the same element type.
        /// The action is passed only as a type name and re-created with Activator in the header, so
        /// that type needs a parameterless constructor.
        /// </summary>
        public static void ShowDialog<T, U>(T[] songsToAdd, SongItemActionBase<U> songItemAction) where T : SongItem
        {
            var serializedSongsToAdd = CommonUtilities.Serialize(songsToAdd);
            var dialog = new AddToPlaylistFragment() { Arguments = new Bundle() };
            dialog.Arguments.PutString("serializedType", typeof(T[]).ToString());
            dialog.Arguments.PutString("serializedSongsToAdd", serializedSongsToAdd);
            dialog.Arguments.PutString("songItemActionType", songItemAction.GetType().ToString());
            dialog.SafeShow();
        }

        protected override bool IsAddToPlaylistFragment { get; } = true;

        public AddToPlaylistFragment()
        {
            this.ItemAction = new AddToPlaylist_PlaylistItemAction();
            this.GetHeaderViewFunc = viewGroup =>
            {

                var view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.fragment_add_to_playlist, viewGroup, false);
                view.FindViewById<TextView>(Resource.Id.fragment_add_to_playlist_title).Text = AppResource.String.TitleAddTo;

                var createSongItemActionFunc = songItemActionType;
                var songItemAction = Activator.CreateInstance(createSongItemActionFunc);
                // The same action instance serves both header rows; each row decides its own
                // visibility.
                SetupSongItemActionHeader(view.FindViewById<ViewGroup>(Resource.Id.fragment_add_to_playlist_play_next), songItemAction, SongItemActionType.PlayNext);
                SetupSongItemActionHeader(view.FindViewById<ViewGroup>(Resource.Id.fragment_add_to_playlist_add_to_queue), songItemAction, SongItemActionType.AddToQueue);

                view.FindViewById<ViewGroup>(Resource.Id.fragment_add_to_playlist_new_playlist).SetOnClickListener(new GenericListener(() =>
                {
                    // The serialized songs are read when the row is clicked, after OnCreate has
                    // set them, and are passed on still serialized together with their array type.
                    var serializedSongsToAdd_Seen = serializedSongsToAdd;
                    Logger.LogEventNoMessage("AddTo", ("Action", "NewPlaylist"));
                    this.SafeDismiss();
                    PlaylistEditorFragment.NewPlaylist(serializedSongsToAdd_Seen, serializedType);
                }));
                return view;
            };
            ((AddToPlaylist_PlaylistItemAction)this.ItemAction).ItemClicked += async (s, playlistItem) =>
            {
                // Dismissal and navigation come first. The songs are only deserialized after the
                // one-second wait and are then saved to the chosen playlist.
                Logger.LogEventNoMessage("AddTo", ("Action", "PlaylistItem"));
                AppCompatDialogBase.SafeDismiss(this);
                PlaylistDetailActivity.Start_ClearTop(playlistItem);
                await Task.Delay(1000); // 起動中にDB同時アクセスは回避
                var songsToAdd = GetSongsToAdd();
                await ItemActionHelper.AddToPlaylist_Save(playlistItem, songsToAdd.Cast<SongItem>().ToArray());
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            serializedType = Type.GetType(Arguments.GetString("serializedType"));
            serializedSongsToAdd = Arguments.GetString("serializedSongsToAdd");
            songItemActionType = Type.GetType(Arguments.GetString("songItemActionType"));
        }

        public override void OnResume()
        {
            base.OnResume();
            AndroidHelper.SetDialogWindowSize(this.Dialog);
        }

        /// <summary>
        /// Returns a fresh array on every call, so each visibility check and action gets its own
        /// copy of the deserialized songs.
        /// </summary>
        private Array GetSongsToAdd() => (Array)CommonUtilities.Deserialize(serializedSongsToAdd, serializedType);

        private void SetupSongItemActionHeader(View view, object songItemAction, SongItemActionType actionType)
        {
            // The action decides visibility for the current songs; a hidden row gets no click
            // listener.
            view.Visibility = GetActionVisible(songItemAction, actionType) ? ViewStates.Visible : ViewStates.Gone;
            if (view.Visibility == ViewStates.Visible)
            {
                view.SetOnClickListener(new GenericListener(() =>
                {
                    Logger.LogEventNoMessage("AddTo", ("Action", actionType.ToString()));
                    this.SafeDismiss();
                    InvokeAction(songItemAction, actionType);
                }));
            }
        }

        /// <summary>
        /// Looks the method up by name on the recorded action type. It passes the deserialized song
        /// array and the action kind, and the result, cast to bool, decides whether the row is
        /// shown.
        /// </summary>
        private bool GetActionVisible(object songItemAction, SongItemActionType actionType) => (bool)songItemActionType.GetMethod("GetItemsActionVisible").Invoke(songItemAction, new object[] { GetSongsToAdd(), actionType });

        /// <summary>
        /// The dialog is already dismissed when this runs, so the action runs after the UI is gone.
        /// </summary>
        private void InvokeAction(object songItemAction, SongItemActionType actionType) => songItemActionType.GetMethod("InvokeItemsAction").Invoke(songItemAction, new object[] { GetSongsToAdd(), actionType });
    }
}
