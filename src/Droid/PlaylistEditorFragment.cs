/*
 * Shows a dialog with one text field that either creates a custom playlist or renames an existing
 * one. The static factories put their inputs into the Arguments bundle and show the dialog.
 * OnCreate reads the bundle back into the rename target and the songs to add, and the button
 * handler built in OnCreateView acts on them. If the store rejects a name, the dialog stays open
 * with an error. On success it is dismissed, and a newly created playlist is then passed on with
 * any songs to add.
 */
namespace Music.Droid
{
    using Android.OS;
    using Android.Support.Design.Widget;
    using Android.Views;
    using Android.Widget;
    using CollectionData;
    using System;

    /// <summary>
    /// A simple <see cref="DialogFragment"/> subclass.
    /// Use the <see cref="PlaylistEditorFragment.NewPlaylist"/> or <see cref="PlaylistEditorFragment.RenamePlaylist"/>
    /// factory methods to create an instance of this fragment.
    /// </summary>
    public class PlaylistEditorFragment : AppCompatDialogBase
    {
        /// <summary>
        /// Bundle key for the type name of the serialized songs; it is used together with the
        /// "songsToAdd" key.
        /// </summary>
        private const string SerializedTypeParam = "serializedtype";

        /// <summary>
        /// Set in OnCreate only when both rename keys are present; when it is null, the dialog
        /// creates a new playlist.
        /// </summary>
        private PlaylistItem playlistItemToRename;
        /// <summary>
        /// Deserialized songs to add to a newly created playlist; stays null when no songs were
        /// passed.
        /// </summary>
        private Array songsToAdd;

        /// <summary>
        /// Use this factory method to create a new instance of
        /// this fragment using the provided serializedSongsToAdd and serializedType.
        /// </summary>
        public static void NewPlaylist(string serializedSongsToAdd, Type serializedType)
        {
            var fragment = new PlaylistEditorFragment
            {
                Arguments = new Bundle(),
            };

            // The songs are passed as a string with their type name so OnCreate can deserialize
            // them back into an array.
            fragment.Arguments.PutString("songsToAdd", serializedSongsToAdd);
            fragment.Arguments.PutString(SerializedTypeParam, serializedType.ToString());

            fragment.SafeShow();
        }

        public static void NewPlaylist()
        {
            var fragment = new PlaylistEditorFragment
            {
                Arguments = new Bundle(),
            };

            fragment.SafeShow();
        }

        public static void RenamePlaylist(PlaylistItem playlistItemToRename)
        {
            var fragment = new PlaylistEditorFragment
            {
                Arguments = new Bundle(),
            };

            // Only the name and type are stored; OnCreate looks the playlist up again by this
            // pair.
            fragment.Arguments.PutString("Name", playlistItemToRename.Name);
            fragment.Arguments.PutInt("Type", (int)playlistItemToRename.Type);

            fragment.SafeShow();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Both keys are needed for rename mode. If GetPlaylistItem returns null,
            // playlistItemToRename stays null and the dialog behaves as the create dialog.
            if (Arguments.ContainsKey("Name") && Arguments.ContainsKey("Type"))
            {
                var playlistName = Arguments.GetString("Name");
                var playlistType = (PlaylistType)Arguments.GetInt("Type");
                this.playlistItemToRename = CollectionData.Store.Instance.GetPlaylistItem(playlistName, playlistType);
            }

            if (this.Arguments.ContainsKey(PlaylistEditorFragment.SerializedTypeParam) && this.Arguments.ContainsKey("songsToAdd"))
            {
                var itemToAddType = Type.GetType(Arguments.GetString(PlaylistEditorFragment.SerializedTypeParam));
                var serializedSongsToAdd = Arguments.GetString("songsToAdd");

                // The string is deserialized as the recorded type and cast to Array, so that type
                // must deserialize to an array.
                this.songsToAdd = (Array)CommonUtilities.Deserialize(serializedSongsToAdd, itemToAddType);
            }
        }

        /// <summary>
        /// Inflate the layout for this fragment
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.playlisteditor, container, false);

            var editTextLayout = view.FindViewById<TextInputLayout>(Resource.Id.editTextLayout);
            editTextLayout.Hint = AppResource.String.TitlePlaylistName;
            // In rename mode the current name is prefilled and selected, so typing replaces it.
            if (this.playlistItemToRename != null)
            {
                editTextLayout.EditText.Text = this.playlistItemToRename.Name;
                editTextLayout.EditText.SelectAll();
            }

            var buttonNewPlaylist = view.FindViewById<Button>(Resource.Id.buttonNewPlaylist);
            buttonNewPlaylist.Text = this.playlistItemToRename != null ? AppResource.String.ButtonRenamePlaylist : AppResource.String.ButtonNewPlaylist;
            buttonNewPlaylist.Click += (s, e) =>
            {
                var playlistName = editTextLayout.EditText.Text;
                // An empty name does nothing: no error is shown and the dialog stays open.
                if (!string.IsNullOrEmpty(playlistName))
                {
                    var collectionStore = CollectionData.Store.Instance;
                    var playlistToSave = this.playlistItemToRename;

                    if (playlistToSave == null)
                    {
                        // The new playlist is added without saving. A null result means the store
                        // rejected the name, so the error is shown and the text is selected for
                        // retyping.
                        playlistToSave = collectionStore.AddPlaylist_NotSave(playlistName, PlaylistType.Custom);
                        if (playlistToSave == null)
                        {
                            editTextLayout.Error = AppResource.String.MessageInvalidPlaylistName;
                            editTextLayout.EditText.SelectAll();
                            return;
                        }
                    }
                    else
                    {
                        // Renaming saves at once; false means the store rejected the name.
                        var renamed = collectionStore.RenamePlaylist_Save(this.playlistItemToRename, playlistName);
                        if (!renamed)
                        {
                            editTextLayout.Error = AppResource.String.MessageInvalidPlaylistName;
                            editTextLayout.EditText.SelectAll();
                            return;
                        }
                    }

                    editTextLayout.ErrorEnabled = false;

                    // The dialog is dismissed before a new playlist is passed to
                    // OnUnSavedPlaylistCreated with songsToAdd, which may be null; a rename needs
                    // no follow-up.
                    this.SafeDismiss();
                    if (this.playlistItemToRename == null)
                    {
                        ItemActionHelper.OnUnSavedPlaylistCreated(playlistToSave, this.songsToAdd);
                    }
                }
            };

            return view;
        }
    }
}
