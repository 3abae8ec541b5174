/*
 * Turns a click on a playlist into an ItemClicked event for subscribers. Only single playlists are
 * supported: both multi-item methods throw InvalidOperationException, so a collection with other
 * than one element must not reach this action.
 */
namespace Music
{
	public class AddToPlaylist_PlaylistItemAction : PlaylistItemActionBase
	{
		/// <summary>
		/// The context menu is disabled for playlists and only Click reports visible, while invoke
		/// handles both Click and PlayClick.
		/// </summary>
		public override bool GetItemActionVisible(PlaylistItem item, int actionType) =>
			(PlaylistItemActionType)actionType switch
			{
				PlaylistItemActionType.ContextMenuEnabled => false,
				PlaylistItemActionType.Click => true,
				_ => false,
			};

		public override bool GetItemsActionVisible(ICollection<PlaylistItem> items, int actionType) =>
			throw new InvalidOperationException();

		public override Task InvokeItemAction(PlaylistItem item, int actionType)
		{
			switch ((PlaylistItemActionType)actionType)
			{
				case PlaylistItemActionType.Click:
				case PlaylistItemActionType.PlayClick:
					ItemClicked?.Invoke(this, item);
					break;
			}

			return Task.CompletedTask;
		}

		public override Task InvokeItemsAction(ICollection<PlaylistItem> items, int actionType) =>
			throw new InvalidOperationException();

		public event EventHandler<PlaylistItem>? ItemClicked;
	}
}
