/*
 * Provides the "add to" action for collection songs. For one song or many, the visibility checks
 * turn on the context menu and the AddTo entry and hide every other action. Invoking AddTo raises
 * OnAddToPlaylistInvoked with the selected songs as an array, and subscribers do the playlist
 * work.
 */
namespace Music
{
	public sealed class AddSongs_SongItemAction : SongItemActionBase<CollectionSongItem>
	{
		public override bool GetItemActionVisible(CollectionSongItem item, int actionType) =>
			(SongItemActionType)actionType switch
			{
				SongItemActionType.ContextMenuEnabled => true,
				SongItemActionType.AddTo => true,
				_ => false,
			};

		public override bool GetItemsActionVisible(ICollection<CollectionSongItem> items, int actionType) =>
			(SongItemActionType)actionType switch
			{
				SongItemActionType.ContextMenuEnabled => true,
				SongItemActionType.AddTo => true,
				_ => false,
			};

		public override Task InvokeItemAction(CollectionSongItem item, int actionType)
		{
			switch ((SongItemActionType)actionType)
			{
				case SongItemActionType.AddTo:
					// A single song is wrapped in a one-element array, so subscribers handle
					// single and multiple selections the same way.
					OnAddToPlaylistInvoked?.Invoke(this, new CollectionSongItem[] { item });
					break;
			}

			// Any action type other than AddTo is ignored, and since no work is awaited a
			// completed task is returned.
			return Task.CompletedTask;
		}

		public override Task InvokeItemsAction(ICollection<CollectionSongItem> songs, int actionType)
		{
			switch ((SongItemActionType)actionType)
			{
				case SongItemActionType.AddTo:
					OnAddToPlaylistInvoked?.Invoke(this, songs.ToArray());
					break;
			}

			return Task.CompletedTask;
		}

		public event EventHandler<SongItem[]>? OnAddToPlaylistInvoked;
	}
}
