/*
 * Defines the action layer that lets callers check and trigger an item action on an untyped
 * object. The non-generic base accepts any object. The generic base tests whether that object is a
 * T or an ICollection<T> and dispatches to the matching typed single-item or multi-item member.
 * Derived classes supply those typed members, the Android inflater and the action type codes used
 * for click and context menu checks.
 */
using Music.D;

namespace Music
{
	public abstract class ItemActionBase
	{
		public abstract bool GetActionVisible(object item, int actionType);

		public abstract Task InvokeAction(object item, int actionType);
	}

	public abstract class ItemActionBase<T> : ItemActionBase
	{
		public abstract AndroidItemActionInflater<T> ItemActionInflater { get; }

		public abstract int ContextMenuEnabledActionType { get; }

		public abstract int ClickActionType { get; }

		public abstract bool GetItemActionVisible(T item, int actionType);

		public abstract bool GetItemsActionVisible(ICollection<T> items, int actionType);

		/// <summary>
		/// These wrappers feed the subclass's own action type codes into the typed methods, so
		/// callers need not know the codes.
		/// </summary>
		public Task InvokeClickAction(T item) =>
			InvokeItemAction(item, ClickActionType);

		public bool IsContextMenuEnabled(T item) =>
			GetItemActionVisible(item, ContextMenuEnabledActionType);

		public override bool GetActionVisible(object item, int actionType)
		{
			// A single T is tested first. A collection with exactly one element is treated as that
			// element, so subclasses see single-item calls for one-item selections, while empty
			// and larger collections go to the multi-item method.
			if (item is T itemAsT)
				return GetItemActionVisible(itemAsT, actionType);
			else if (item is ICollection<T> itemAsICollectionT)
			{
				if (itemAsICollectionT.Count == 1)
					return GetItemActionVisible(itemAsICollectionT.First(), actionType);
				else
					return GetItemsActionVisible(itemAsICollectionT, actionType);
			}
			else
				return false;
		}

		public abstract Task InvokeItemAction(T item, int actionType);

		public abstract Task InvokeItemsAction(ICollection<T> items, int actionType);

		/// <summary>
		/// The dispatch order matches GetActionVisible, but an object that is neither T nor
		/// ICollection&lt;T&gt; throws here instead of returning false.
		/// </summary>
		public override Task InvokeAction(object item, int actionType)
		{
			if (item is T itemAsT)
				return InvokeItemAction(itemAsT, actionType);
			else if (item is ICollection<T> itemAsICollectionT)
			{
				if (itemAsICollectionT.Count == 1)
					return InvokeItemAction(itemAsICollectionT.First(), actionType);
				else
					return InvokeItemsAction(itemAsICollectionT, actionType);
			}
			else
				throw new InvalidOperationException();
		}
	}
}
