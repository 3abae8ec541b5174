/*
 * A dialog for typing a playlist name, used either to create a new custom playlist or to rename an
 * existing one. The three static entry points differ only in the arguments they put into the
 * Bundle. OnCreate chooses the mode from the keys present: a name and a type mean rename, while
 * serialized songs and their type mean the new playlist should receive those songs. The button
 * validates the name through the collection Store and shows an inline error on rejection. After a
 * successful create it hands the new playlist and songs on once the dialog has been dismissed.
 */
using AndroidX.AppCompat.App;
using Android.Views;
using Android.OS;
using Android.Widget;
using System;

namespace Music.D
{
    public class PlaylistEditorFragment : AppCompatDialogBase
    {
        private const string SerializedTypeParam = "serializedtype";

        /// <summary>
        /// Stores the songs as a serialized string together with the full name of their array type.
        /// OnCreate resolves that name with Type.GetType and uses it to deserialize the songs.
        /// </summary>
        public static bool NewPlaylist(string serializedSongsToAdd, Type serializedType)
        {
            var fragment = new PlaylistEditorFragment()
            {
                Arguments = new Bundle()
            };
            fragment.Arguments.PutString("songsToAdd", serializedSongsToAdd);
            fragment.Arguments.PutString(SerializedTypeParam, serializedType.ToString());
            return fragment.SafeShow();
        }

        public static bool NewPlaylist()
        {
            return new PlaylistEditorFragment()
            {
                Arguments = new Bundle()
            }.SafeShow();
        }

        /// <summary>
        /// Only the name and type are stored. OnCreate looks the playlist up again in the
        /// collection Store.
        /// </summary>
        public static bool RenamePlaylist(PlaylistItem playlistItemToRename)
        {
            var fragment = new PlaylistEditorFragment()
            {
                Arguments = new Bundle()
            };
            fragment.Arguments.PutString(nameof(PlaylistItem.Name), playlistItemToRename.Name);
            fragment.Arguments.PutInt(nameof(PlaylistItem.Type), (int)playlistItemToRename.Type);
            return fragment.SafeShow();
        }

        private PlaylistItem playlistItemToRename;
        private Array songsToAdd;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The literal keys match the nameof values written by RenamePlaylist, so this branch
            // is taken only in rename mode.
            if (Arguments.ContainsKey("Name") && Arguments.ContainsKey("Type"))
            {
                var name = Arguments.GetString(nameof(PlaylistItem.Name));
                PlaylistType type = (PlaylistType)Arguments.GetInt(nameof(PlaylistItem.Type));
                // If the lookup yields null, playlistItemToRename stays null and the dialog
                // behaves as a new-playlist dialog.
                playlistItemToRename = CollectionData.Store.Instance.GetPlaylistItem(name, type);
            }

            if (Arguments.ContainsKey(SerializedTypeParam) && Arguments.ContainsKey("songsToAdd"))
            {
                var serializedType = Type.GetType(Arguments.GetString(SerializedTypeParam));
                var serializedSongs = Arguments.GetString("songsToAdd");
                // When deserialization gives null, an empty SongItem array is used instead, so the
                // create path always receives an array in this mode.
                songsToAdd = (Array)serializedSongs.Deserialize_NoThrow(serializedType) ?? Array.Empty<SongItem>();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(2131427390, container, false);
            var editTextLayout = view.FindViewById<Google.Android.Material.TextField.TextInputLayout>(2131231001);
            editTextLayout.Hint = AppResource.String.title_playlist_name;

            if (playlistItemToRename != null)
            {
                editTextLayout.EditText.Text = playlistItemToRename.Name;
                // The current name is preselected, so typing replaces it.
                editTextLayout.EditText.SelectAll();
            }

            var button = view.FindViewById<Button>(2131230899);
            button.Text = playlistItemToRename != null ? AppResource.String.menu_rename : AppResource.String.button_new_playlist;
            button.Click += (s, e) =>
            {
                var name = editTextLayout.EditText.Text;
                // An empty name does nothing: no error is shown and the dialog stays open.
                if (!string.IsNullOrEmpty(name))
                {
                    var store = CollectionData.Store.Instance;
                    var playlistItem = playlistItemToRename;
                    if (playlistItem == null)
                    {
                        // A null result means the Store rejected the name. The error is shown and
                        // the text is selected for retyping, and the dialog stays open.
                        playlistItem = store.AddPlaylist_NotSave(name, PlaylistType.Custom);
                        if (playlistItem == null)
                        {
                            editTextLayout.Error = AppResource.String.message_invalid_playlist_name;
                            editTextLayout.EditText.SelectAll();
                            return;
                        }
                    }
                    else if (!store.RenamePlaylist_Save(playlistItemToRename, name))
                    {
                        editTextLayout.Error = AppResource.String.message_invalid_playlist_name;
                        editTextLayout.EditText.SelectAll();
                        return;
                    }

                    // Clears any error left over from an earlier rejected attempt.
                    editTextLayout.ErrorEnabled = false;

                    // Songs are handed off only for a newly created playlist, and only if the
                    // dismiss succeeded. For a plain new playlist, songsToAdd is still null when
                    // it is passed.
                    if (SafeDismiss() && playlistItemToRename == null)
                    {
                        ItemActionHelper.OnUnSavedPlaylistCreated(playlistItem, songsToAdd);
                    }
                }
            };

            return view;
        }
    }
}
