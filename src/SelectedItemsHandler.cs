using System;
using System.Collections.Generic;
using System.Linq;

namespace Music
{
	/// <summary>
	/// Selected items kept in a sorted set ordered by their own IComparable&lt;T&gt;, so each item
	/// is held once; T must implement IComparable&lt;T&gt; or comparing throws
	/// InvalidCastException.
	/// </summary>
	public class SelectedItemsHandler<T> : SortedSet<T>
	{
		readonly IList<T> items;
		readonly ItemActionBase<T> itemAction;
		readonly IItemChangedHandler itemChangedHandler;

		public SelectedItemsHandler( IList<T> items, ItemActionBase<T> itemAction, IItemChangedHandler itemChangedHandler )
			: base( SelectedItemComparer.Instance )
		{
			this.items = items;
			this.itemAction = itemAction;
			this.itemChangedHandler = itemChangedHandler;
		}

		public void OnActionModeItemSelected( T item, IActionMode actionMode, Action createActionMode )
		{
			if ( RemoveSelectedItem( item ) ) // if been selected, toggle it
			{
				// Unpicking the last item ends the action mode instead of building an empty menu.
				if ( Count == 0 )
					actionMode.Finish();
				else // if there are more than 1 selections, make menus which hold all of them
				{
					actionMode.ClearMenu();
					actionMode.CreateMenu( this, itemAction ); // when unselect some items, select items changed
				}
			}
			else if ( actionMode != null ) // select and some already selected
			{
				AddSelectedItem( item );

				actionMode.ClearMenu();
				// If the menu cannot cover all picks together, selection collapses to just the new
				// item and a single-item menu is built.
				if ( !actionMode.CreateMenu( this, itemAction ) )
				{
					ClearSelectedItems();
					AddSelectedItem( item ); // make menus for selecting only a single item, if some items are incompatible each other
					actionMode.CreateMenu( item, itemAction );
				}
			}
			else
			{
				AddSelectedItem( item );

				createActionMode();
			}
		}

		public void AddSelectedItem( T item )
		{
			Add( item );

			NotifyItemChanged( item );
		}

		public bool RemoveSelectedItem( T item )
		{
			var removed = Remove( item );
			if ( removed )
				NotifyItemChanged( item );

			return removed;
		}

		public void ClearSelectedItems()
		{
			// Copied before clearing so every previously picked row still gets refreshed.
			var selectedItems = this.ToArray();

			Clear();

			foreach ( var item in selectedItems )
				NotifyItemChanged( item );
		}

		void NotifyItemChanged( T item )
		{
			var index = items.ReferenceEqualsIndexOf( item );
			// Items not found in the list by reference raise no change notification.
			if ( index != null )
				itemChangedHandler.NotifyItemChangedInternal( index.Value, item, item );
		}

		class SelectedItemComparer : IComparer<T> 
		{
			public int Compare( T x, T y )
			{
				return ( (IComparable<T>)x ).CompareTo( y );
			}

			public static readonly SelectedItemComparer Instance = new SelectedItemComparer();
		}
	}
}
