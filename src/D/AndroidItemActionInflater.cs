/*
 * Builds a context menu for one item and links each menu entry to an ItemActionBase action. A
 * dictionary maps menu item resource ids to action types. Each entry is shown or hidden by whether
 * its action is visible for the item. A click starts the action without waiting for it and raises
 * ActionCompleted.
 */
using System;
using System.Collections.Generic;

using LayoutInflater = Android.Views.LayoutInflater;
using Menu = Android.Views.IMenu;
using MenuInflater = Android.Views.MenuInflater;
using MenuItem = Android.Views.IMenuItem;

namespace Music.D
{
	public class AndroidItemActionInflater<T>
	{
		#region Constructors

		public AndroidItemActionInflater(int menuLayoutId, Dictionary<int, int> actionModeReosourceIdToActionTypes, ItemActionBase<T> itemAction)
		{
			this.menuLayoutId = menuLayoutId;
			this.actionModeReosourceIdToActionTypes = actionModeReosourceIdToActionTypes;
			ItemAction = itemAction;
		}

		#endregion


		#region Properties

		public ItemActionBase<T> ItemAction { get; }

		#endregion


		#region Event Handlers

		public event EventHandler? ActionCompleted;

		#endregion


		#region Methods

		/// <summary>
		/// Returns false and inflates nothing when the context-menu action type is not visible for
		/// the item. Every id in the map must exist in the inflated layout, because the FindItem
		/// result is used directly.
		/// </summary>
		public bool CreateMenu(MenuInflater menuInflater, Menu menu, object item)
		{
			if (ItemAction.GetActionVisible(item, ItemAction.ContextMenuEnabledActionType))
			{
				menuInflater.Inflate(menuLayoutId, menu);

				foreach (KeyValuePair<int, int> keyValue in actionModeReosourceIdToActionTypes)
				{
					int actionType = keyValue.Value;
					bool shouldCreate = ItemAction.GetActionVisible(item, actionType);

					SetupMenuItem(menu, keyValue.Key, item, shouldCreate);
				}

				return true;
			}

			return false;
		}

		private MenuItem SetupMenuItem(Menu menu, int menuItemId, object item, bool enabled)
		{
			MenuItem menuItem = menu.FindItem(menuItemId);
			menuItem.SetVisible(enabled);

			if (enabled)
			{
				GenericListener listener = new GenericListener(() =>
				{
					// The action type is looked up again at click time using the clicked menu
					// item's id.
					int actionType = actionModeReosourceIdToActionTypes[menuItem.ItemId];
					// ActionCompleted is raised as soon as the action starts, not when it
					// finishes.
					CommonUtilities.FireAndForget(ItemAction.InvokeAction(item, actionType));
					ActionCompleted?.Invoke(this, EventArgs.Empty);
				});

				menuItem.SetOnMenuItemClickListener(listener);
			}

			return menuItem;
		}

		#endregion


		#region Variables

		private readonly int menuLayoutId;
		private readonly Dictionary<int, int> actionModeReosourceIdToActionTypes;

		#endregion
	}
}
