// Stand-in for AndroidX.RecyclerView: every adapter item gets a bound view holder whose view is a child row; each notify re-binds on the main looper.
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
	public class RecyclerView : ViewGroup
	{
		public const int NoPosition = -1;
		readonly List<ViewHolder> holders = new();
		readonly List<ItemDecoration> decorations = new();
		Adapter? adapter;
		bool updatePosted;
		internal ItemTouchHelper? TouchHelper;

		public RecyclerView(Context context) : this(context, null) { }
		public RecyclerView(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public RecyclerView(Context context, IAttributeSet? attrs, int defStyle) : base(context, attrs, defStyle) { }

		public Adapter? GetAdapter() => this.adapter;
		/// <summary>Rows are laid out one under the other whatever the layout manager.</summary>
		public void SetLayoutManager(LayoutManager? layout) { }
		/// <summary>
		/// Decorations are only stored and GetItemOffsets is never called here, while RecyclerView
		/// applies each decoration's offsets to every child's layout.
		/// </summary>
		public void AddItemDecoration(ItemDecoration decor) => this.decorations.Add(decor);

		public void SetAdapter(Adapter? adapter)
		{
			if (this.adapter != null)
			{
				this.Recycle();
				this.adapter.RecyclerViews.Remove(this);
				this.adapter.OnDetachedFromRecyclerView(this);
			}

			this.adapter = adapter;
			if (adapter != null)
			{
				adapter.RecyclerViews.Add(this);
				adapter.OnAttachedToRecyclerView(this);
				this.PostUpdate();
			}
		}

		/// <summary>Every row is laid out, so there is nothing to scroll into view.</summary>
		public void ScrollToPosition(int position) { }

		public ViewHolder? GetChildViewHolder(View child) => this.holders.FirstOrDefault(h => h.ItemView == child);
		public int GetChildAdapterPosition(View child) => this.GetChildViewHolder(child)?.AdapterPosition ?? NoPosition;

		internal IReadOnlyList<ViewHolder> Holders => this.holders;

		/// <summary>Positions move at once, as the adapter reports; the rows are bound again on the main looper.</summary>
		internal void OnItemsChanged(Func<int, int>? move)
		{
			if (move != null)
			{
				foreach (var holder in this.holders)
				{
					holder.Position = holder.Position == NoPosition ? NoPosition : move(holder.Position);
				}
			}

			this.PostUpdate();
		}

		void PostUpdate()
		{
			if (!this.updatePosted)
			{
				this.updatePosted = true;
				new Handler(Looper.MainLooper).Post(this.Update);
			}
		}

		/// <summary>
		/// Binds a holder for each position and shows its view as the row: the holder that moved to that position
		/// with its item, else a free one of the view type, else a new one.
		/// </summary>
		void Update()
		{
			this.updatePosted = false;
			var adapter = this.adapter;
			if (adapter == null)
			{
				return;
			}

			var old = this.Recycle();
			var count = adapter.ItemCount;
			var kept = old.Where(h => h.Position >= 0 && h.Position < count && h.ItemViewType == adapter.GetItemViewType(h.Position))
				.GroupBy(h => h.Position).ToDictionary(g => g.Key, g => g.First());
			var free = old.Except(kept.Values).ToLookup(h => h.ItemViewType).ToDictionary(g => g.Key, g => new Queue<ViewHolder>(g));
			for (var position = 0; position < count; position++)
			{
				var type = adapter.GetItemViewType(position);
				if (!kept.TryGetValue(position, out var holder) && (!free.TryGetValue(type, out var queue) || !queue.TryDequeue(out holder)))
				{
					holder = adapter.OnCreateViewHolder(this, type);
					holder.ItemViewType = type;
				}

				holder.Position = position;
				adapter.OnBindViewHolder(holder, position);
				this.holders.Add(holder);
				this.AddView(holder.ItemView);
				adapter.OnViewAttachedToWindow(holder);
			}
		}

		List<ViewHolder> Recycle()
		{
			var old = this.holders.ToList();
			foreach (var holder in old)
			{
				this.adapter?.OnViewDetachedFromWindow(holder);
			}

			this.holders.Clear();
			this.RemoveAllViews();
			return old;
		}

		internal override bool? StackVertically => true;

		public override bool OnInterceptTouchEvent(MotionEvent ev) => this.TouchHelper?.Selected != null;

		public override bool OnTouchEvent(MotionEvent e) => this.TouchHelper?.OnTouch(this, e) ?? false;

		public abstract class Adapter : Java.Lang.Object
		{
			internal readonly List<RecyclerView> RecyclerViews = new();

			public abstract int ItemCount { get; }
			public virtual int GetItemViewType(int position) => 0;
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
			public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }
			public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }
			public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }

			public void NotifyDataSetChanged() => this.Notify(null);
			/// <summary>
			/// In this stub a change to one item rebinds every row, while RecyclerView rebinds only
			/// the changed item.
			/// </summary>
			public void NotifyItemChanged(int position) => this.Notify(null);
			public void NotifyItemInserted(int position) => this.Notify(p => p >= position ? p + 1 : p);
			public void NotifyItemRemoved(int position) => this.Notify(p => p == position ? NoPosition : p > position ? p - 1 : p);
			public void NotifyItemMoved(int fromPosition, int toPosition) => this.Notify(p =>
				p == fromPosition ? toPosition
				: fromPosition < toPosition && p > fromPosition && p <= toPosition ? p - 1
				: fromPosition > toPosition && p >= toPosition && p < fromPosition ? p + 1
				: p);

			void Notify(Func<int, int>? move)
			{
				foreach (var view in this.RecyclerViews.ToArray())
				{
					view.OnItemsChanged(move);
				}
			}
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) => this.ItemView = itemView;

			public View ItemView { get; }
			public int ItemViewType { get; internal set; }
			internal int Position { get; set; } = NoPosition;
			public int AdapterPosition => this.Position;
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
		}

		public abstract class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
		}

		public class State : Java.Lang.Object
		{
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context? context) { }
	}

	public class GridLayoutManager : LinearLayoutManager
	{
		public GridLayoutManager(Context? context, int spanCount) : base(context) { }

		/// <summary>Rows are laid out in one column, so span sizes are not asked for.</summary>
		public void SetSpanSizeLookup(SpanSizeLookup? spanSizeLookup) { }

		public abstract class SpanSizeLookup : Java.Lang.Object
		{
			public abstract int GetSpanSize(int position);
		}
	}

	/// <summary>Drags a row picked by StartDrag over the rows it is moved across; swipes a row with StartSwipe.</summary>
	public class ItemTouchHelper : RecyclerView.ItemDecoration
	{
		public const int Up = 1;
		public const int Down = 2;
		public const int Left = 4;
		public const int Right = 8;
		public const int Start = 16;
		public const int End = 32;

		readonly Callback callback;
		RecyclerView? recyclerView;

		public ItemTouchHelper(Callback callback) => this.callback = callback;

		internal RecyclerView.ViewHolder? Selected { get; private set; }

		public void AttachToRecyclerView(RecyclerView? recyclerView)
		{
			if (this.recyclerView != null)
			{
				this.recyclerView.TouchHelper = null;
			}

			this.recyclerView = recyclerView;
			if (recyclerView != null)
			{
				recyclerView.TouchHelper = this;
			}
		}

		public void StartDrag(RecyclerView.ViewHolder viewHolder)
		{
			if ((this.callback.GetMovementFlags(this.recyclerView!, viewHolder) & 0xff00) != 0)
			{
				this.Selected = viewHolder;
				this.recyclerView!.RequestDisallowInterceptTouchEvent(false);
			}
		}

		/// <summary>Moves the dragged row over the row under the finger; lets go on up.</summary>
		internal bool OnTouch(RecyclerView recyclerView, MotionEvent e)
		{
			var selected = this.Selected;
			if (selected == null)
			{
				return false;
			}

			if (e.ActionMasked is MotionEventActions.Up or MotionEventActions.Cancel)
			{
				this.Selected = null;
				this.callback.ClearView(recyclerView, selected);
			}
			else if (recyclerView.Holders.FirstOrDefault(h => h != selected && h.ItemView.Top <= e.GetY() && e.GetY() < h.ItemView.Bottom) is { } target)
			{
				this.callback.OnMove(recyclerView, selected, target);
			}

			return true;
		}

		public abstract class Callback : Java.Lang.Object
		{
			/// <summary>
			/// Neither flag is read in this stub: a long press never starts a drag and no row is
			/// swiped, so OnSwiped is never called. ItemTouchHelper starts drags on long press and
			/// swipes rows by touch when these are true.
			/// </summary>
			public virtual bool IsLongPressDragEnabled => true;
			public virtual bool IsItemViewSwipeEnabled => true;
			public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
			public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
			public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
			public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { }
			/// <summary>
			/// The stub packs drag flags into bits 8 to 15 and swipe flags into 0 to 7. AndroidX
			/// places both in bits 0 to 7, swipe in 8 to 15 and drag in 16 to 23. For example, drag
			/// Up|Down (3) with no swipe gives 0x300 here but 0x30003 in AndroidX.
			/// </summary>
			public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (dragFlags << 8) | swipeFlags;
		}

		public abstract class SimpleCallback : Callback
		{
			readonly int dragDirs;
			readonly int swipeDirs;

			protected SimpleCallback(int dragDirs, int swipeDirs) => (this.dragDirs, this.swipeDirs) = (dragDirs, swipeDirs);

			public virtual int GetDragDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => this.dragDirs;
			public virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => this.swipeDirs;
			public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) =>
				MakeMovementFlags(this.GetDragDirs(recyclerView, viewHolder), this.GetSwipeDirs(recyclerView, viewHolder));
		}
	}
}
