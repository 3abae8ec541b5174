/*
 * Shows a dialog that lists the user's custom playlists so a set of songs can be added to one of
 * them, to a new playlist, or passed to play-next or add-to-queue actions. ShowDialog serializes
 * the songs and stores them in the fragment arguments as strings, together with their array type
 * and the action's type. OnCreate turns these back into fields. Every later use deserializes the
 * songs again, and the header calls the action type's methods by reflection because only its
 * runtime type is known. Each button first dismisses the dialog and acts only if that succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using static Music.CollectionData;

namespace Music.D
{
  public sealed class AddToPlaylistFragment : ItemListFragmentBase<PlaylistItem>
  {
    /// <summary>
    /// Array type the songs were serialized as, resolved from the name stored in the arguments and
    /// used as the target type when deserializing.
    /// </summary>
    private Type serializedType;
    private string serializedSongsToAdd;
    /// <summary>
    /// Runtime type of the song item action given to ShowDialog; the header builds a new instance
    /// of it through its parameterless constructor.
    /// </summary>
    private Type songItemActionType;

    public override IList<PlaylistItem> Items { get; } = Store.Instance.CustomPlaylistsView;
    public override ItemActionBase<PlaylistItem> ItemAction { get; }
    public override Func<ViewGroup, View> GetHeaderViewFunc
    {
      get
      {
        return (viewGroup) =>
        {
          var view = LayoutInflater.From(viewGroup.Context).Inflate(AppResource.Layout.fragment_addtoplaylist_header, viewGroup, false);

          // One instance serves both the play-next row and the add-to-queue row.
          var songItemAction = Activator.CreateInstance(songItemActionType);

          SetupSongItemActionHeader(view.FindViewById<ViewGroup>(AppResource.Id.main_header_addtoplaylist_playnext), songItemAction, SongItemActionType.PlayNext);
          SetupSongItemActionHeader(view.FindViewById<ViewGroup>(AppResource.Id.main_header_addtoplaylist_addqueue), songItemAction, SongItemActionType.AddToQueue);
          view.FindViewById<ViewGroup>(AppResource.Id.main_header_addtoplaylist_newplaylist).SetOnClickListener(new GenericListener(() => {
            if (AppCompatDialogBase.SafeDismiss(this))
            {
              // The editor receives the songs still serialized, together with their type, not the
              // deserialized array.
              PlaylistEditorFragment.NewPlaylist(serializedSongsToAdd, serializedType);
            }
          }));
          return view;
        };
      }
    }

    public AddToPlaylistFragment()
    {
      var itemAction = new AddToPlaylist_PlaylistItemAction();
      // Clicking a playlist opens its detail page and then saves the songs into it; nothing
      // happens if the dialog could not be dismissed.
      itemAction.ItemClicked += async (sender, playlistItem) => {
        if (AppCompatDialogBase.SafeDismiss(this))
        {
          await ActivityPlaylistDetail.Start_ClearTop(playlistItem);
          var songsToAdd = GetSongsToAdd();
          if (songsToAdd != null)
          {
            await ItemActionHelper.AddToPlaylist_Save(playlistItem, songsToAdd.Cast<SongItem>().ToArray());
          }
        }
      };
      ItemAction = itemAction;
    }

    public static bool ShowDialog<T, TU>(T[] songsToAdd, SongItemActionBase<TU> songItemAction) where T : SongItem
    {
      var serializedSongsToAdd = CommonUtilities.Serialize_NoThrow(songsToAdd);
      // An empty or null result means the songs could not be serialized, so no dialog is shown and
      // false is returned.
      if (string.IsNullOrEmpty(serializedSongsToAdd))
      {
        return false;
      }
      var fragment = new AddToPlaylistFragment() {
        Arguments = new Bundle()
      };
      // For T = SongItem this stores the name of SongItem[], so OnCreate can deserialize back to
      // an array of the caller's element type.
      fragment.Arguments.PutString("serializedType", typeof(T[]).ToString());
      fragment.Arguments.PutString("serializedSongsToAdd", serializedSongsToAdd);
      fragment.Arguments.PutString("songItemActionType", songItemAction.GetType().ToString());
      return AppCompatDialogBase.SafeShow(fragment);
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
      AppCompatDialogBase.SetDialogWindowSize(this);
    }

    protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
    {
      return new PlaylistItemViewAdapter(this, recyclerView);
    }

    private Array GetSongsToAdd()
    {
      // Deserializes again on each call; every caller treats a null result as nothing to act on.
      return (Array)CommonUtilities.Deserialize_NoThrow(serializedSongsToAdd, serializedType);
    }

    private void SetupSongItemActionHeader(View view, object songItemAction, SongItemActionType actionType)
    {
      // The row is hidden when the songs cannot be deserialized or when the action reports that it
      // does not apply to them; only visible rows get a click handler.
      view.Visibility = GetActionVisible(songItemAction, actionType) ? ViewStates.Visible : ViewStates.Gone;
      if (view.Visibility == ViewStates.Visible)
      {
        view.SetOnClickListener(new GenericListener(() => {
          if (AppCompatDialogBase.SafeDismiss(this))
          {
            InvokeAction(songItemAction, actionType);
          }
        }));
      }
    }

    private bool GetActionVisible(object songItemAction, SongItemActionType actionType)
    {
      var songsToAdd = GetSongsToAdd();
      // Looks up GetItemsActionVisible by name on the action's runtime type, calls it with the
      // songs array and action type, and unboxes the bool it returns.
      return songsToAdd != null && (bool)songItemActionType.GetMethod(nameof(SongItemActionBase<SongItem>.GetItemsActionVisible)).Invoke(songItemAction, new object[] { songsToAdd, actionType });
    }

    private void InvokeAction(object songItemAction, SongItemActionType actionType)
    {
      var songsToAdd = GetSongsToAdd();
      if (songsToAdd != null)
      {
        songItemActionType.GetMethod(nameof(SongItemActionBase<SongItem>.InvokeItemsAction)).Invoke(songItemAction, new object[] { songsToAdd, actionType });
      }
    }
  }
}
