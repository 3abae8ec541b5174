/*
 * Inflates a context menu for one item and connects each menu entry to an action on an
 * ItemActionBase. The dictionary maps menu item resource ids to action types. Only entries whose
 * action is visible for the item are shown, and clicking one invokes the action and then raises
 * ActionCompleted.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;


namespace Music.Droid
{
    public class AndroidItemActionInflater<T>
    {
        private readonly int menuLayoutId;
        private readonly Dictionary<int, int> actionModeReosourceIdToActionTypes;


        public AndroidItemActionInflater(int menuLayoutId, Dictionary<int, int> actionModeReosourceIdToActionTypes, ItemActionBase<T> itemAction)
        {
            this.menuLayoutId = menuLayoutId;
            this.actionModeReosourceIdToActionTypes = actionModeReosourceIdToActionTypes;
            ItemAction = itemAction;
        }


        public ItemActionBase<T> ItemAction { get; }

        public event EventHandler ActionCompleted;


        /// <summary>
        /// Returns false without inflating anything when the context-menu action type is not
        /// visible for the item. Otherwise it inflates the layout and sets up every mapped entry.
        /// </summary>
        public bool CreateMenu(MenuInflater menuInflater, IMenu menu, object item)
        {
            if (ItemAction.GetActionVisible(item, ItemAction.ContextMenuEnabledActionType))
            {
                menuInflater.Inflate(this.menuLayoutId, menu);
                foreach (KeyValuePair<int, int> kv in actionModeReosourceIdToActionTypes)
                {
                    int actionType = kv.Value;
                    bool enabled = ItemAction.GetActionVisible(item, actionType);
                    SetupMenuItem(menu, kv.Key, item, enabled);
                }

                return true;
            }

            return false;
        }

        private IMenuItem SetupMenuItem(IMenu menu, int menuItemId, object item, bool enabled)
        {
            // Each id in the dictionary is expected to exist in the inflated layout.
            IMenuItem menuItem = menu.FindItem(menuItemId);
            menuItem.SetVisible(enabled);

            // Hidden entries get no click listener.
            if (enabled)
            {
                GenericListener mas = new GenericListener(() =>
                {
                    // The action type is looked up again from the clicked entry's id when the
                    // click happens.
                    int actionType = this.actionModeReosourceIdToActionTypes[menuItem.ItemId];
                    ItemAction.InvokeAction(item, actionType);
                    ActionCompleted?.Invoke(this, EventArgs.Empty);
                });

                menuItem.SetOnMenuItemClickListener(mas);
            }

            return menuItem;
        }
    }
}
