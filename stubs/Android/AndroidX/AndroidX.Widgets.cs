// Stand-in for the AndroidX layout and view libraries: CoordinatorLayout with behaviours, ViewPager, ConstraintLayout, ViewDragHelper and AndroidX.Core view helpers.
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using AndroidX.Core.Graphics;

namespace AndroidX.CoordinatorLayout.Widget
{
	/// <summary>Lays children out as a frame, lets each child's behaviour place it, follow the children it depends on and take touches.</summary>
	public class CoordinatorLayout : ViewGroup
	{
		View? touchChild;

		public CoordinatorLayout(Context context) : this(context, null) { }
		public CoordinatorLayout(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public CoordinatorLayout(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet? attrs) => new LayoutParams(this.Context, attrs);

		static Behavior? BehaviorOf(View child) => (child.LayoutParameters as LayoutParams)?.Behavior;

		public override void OnViewAdded(View? child)
		{
			this.DispatchDependentViewsChanged(child!);
			foreach (var dependency in this.Children.Where(c => c != child))
			{
				if (BehaviorOf(child!) is { } behavior && behavior.LayoutDependsOn(this, child!, dependency))
				{
					behavior.OnDependentViewChanged(this, child!, dependency);
				}
			}
		}

		public override void OnViewRemoved(View? child)
		{
			foreach (var other in this.Children)
			{
				if (BehaviorOf(other) is { } behavior && behavior.LayoutDependsOn(this, other, child!))
				{
					behavior.OnDependentViewRemoved(this, other, child!);
				}
			}
		}

		/// <summary>Tells the children that depend on a view that it moved or changed.</summary>
		public void DispatchDependentViewsChanged(View view)
		{
			foreach (var other in this.Children.Where(c => c != view))
			{
				if (BehaviorOf(other) is { } behavior && behavior.LayoutDependsOn(this, other, view))
				{
					behavior.OnDependentViewChanged(this, other, view);
				}
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			foreach (var child in this.Children)
			{
				BehaviorOf(child)?.OnLayoutChild(this, child, 0);
			}

			foreach (var child in this.Children)
			{
				this.DispatchDependentViewsChanged(child);
			}
		}

		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			if (ev.ActionMasked == MotionEventActions.Down)
			{
				this.touchChild = null;
			}

			this.touchChild ??= this.Children.LastOrDefault(c => BehaviorOf(c)?.OnInterceptTouchEvent(this, c, ev) == true);
			return this.touchChild != null;
		}

		public override bool OnTouchEvent(MotionEvent e) =>
			this.touchChild is { } child && BehaviorOf(child)?.OnTouchEvent(this, child, e) == true;

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			/// <summary>Creates the behaviour that app:layout_behavior names.</summary>
			public LayoutParams(Context c, IAttributeSet? attrs) : base(c, attrs)
			{
				var name = ResourceFiles.Text(c, attrs?.GetAttributeValue(null, "layout_behavior"));
				if (name != null)
				{
					var type = LayoutInflater.FindType(name.StartsWith('.') ? c.PackageName + name : name) ?? throw new InflateException($"Could not inflate Behavior subclass {name}");
					this.Behavior = (Behavior)LayoutInflater.Create(type, c, attrs);
				}
			}

			public Behavior? Behavior { get; set; }
		}

		public abstract class Behavior : Java.Lang.Object
		{
			protected Behavior() { }
			protected Behavior(Context? context, IAttributeSet? attrs) { }

			public virtual bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency) => false;
			public virtual bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency) => false;
			public virtual void OnDependentViewRemoved(CoordinatorLayout parent, Java.Lang.Object child, View dependency) { }
			public virtual bool OnLayoutChild(CoordinatorLayout parent, Java.Lang.Object child, int layoutDirection) => false;
			public virtual bool OnInterceptTouchEvent(CoordinatorLayout parent, Java.Lang.Object child, MotionEvent ev) => false;
			public virtual bool OnTouchEvent(CoordinatorLayout parent, Java.Lang.Object child, MotionEvent ev) => false;
			public virtual bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View directTargetChild, View target, int axes, int type) => false;
		}
	}
}

namespace AndroidX.ViewPager.Widget
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		internal event Action? Changed;

		public abstract int Count { get; }
		public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
		public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);
		public abstract void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object);
		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual void StartUpdate(ViewGroup container) { }
		public virtual void FinishUpdate(ViewGroup container) { }
		public virtual Java.Lang.ICharSequence? GetPageTitleFormatted(int position) => null;
		public string? GetPageTitle(int position) => this.GetPageTitleFormatted(position)?.ToString();
		public void NotifyDataSetChanged() => this.Changed?.Invoke();
	}

	/// <summary>Shows the selected page only: on a page change the old page's item is destroyed and the new one instantiated.</summary>
	public class ViewPager : ViewGroup
	{
		PagerAdapter? adapter;
		int currentItem;
		(int Position, Java.Lang.Object Item)? shown;

		public ViewPager(Context context) : this(context, null) { }
		public ViewPager(Context context, IAttributeSet? attrs) : base(context, attrs) { }

		public event EventHandler<PageSelectedEventArgs>? PageSelected;

		public PagerAdapter? Adapter
		{
			get => this.adapter;
			set
			{
				if (this.adapter != null)
				{
					this.adapter.Changed -= this.PostPopulate;
					if (this.shown is var (position, item))
					{
						this.adapter.StartUpdate(this);
						this.adapter.DestroyItem(this, position, item);
						this.adapter.FinishUpdate(this);
						this.shown = null;
					}
				}

				this.adapter = value;
				this.currentItem = 0;
				if (value != null)
				{
					value.Changed += this.PostPopulate;
					this.PostPopulate();
				}
			}
		}

		public int CurrentItem
		{
			get => this.currentItem;
			set => this.SetCurrentItem(value, true);
		}

		/// <summary>
		/// smoothScroll is ignored, and the page swaps at once with no animation.
		/// </summary>
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			item = Math.Clamp(item, 0, Math.Max(0, (this.adapter?.Count ?? 1) - 1));
			if (item != this.currentItem)
			{
				this.currentItem = item;
				this.Populate();
				this.PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
			}
		}

		void PostPopulate() => new Handler(Looper.MainLooper).Post(this.Populate);

		/// <summary>
		/// Only the current page is ever instantiated, unlike AndroidX, which keeps the
		/// neighbouring pages within the offscreen page limit alive as well.
		/// </summary>
		void Populate()
		{
			var adapter = this.adapter;
			if (adapter == null)
			{
				return;
			}

			adapter.StartUpdate(this);
			if (this.shown is var (position, item) && position != this.currentItem)
			{
				adapter.DestroyItem(this, position, item);
				this.shown = null;
			}

			if (this.shown == null && this.currentItem < adapter.Count)
			{
				this.shown = (this.currentItem, adapter.InstantiateItem(this, this.currentItem));
			}

			if (this.shown is var (_, primary))
			{
				adapter.SetPrimaryItem(this, this.currentItem, primary);
			}

			adapter.FinishUpdate(this);
		}

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position) => this.Position = position;
			public int Position { get; }
		}
	}
}

namespace AndroidX.ConstraintLayout.Widget
{
	public class ConstraintLayout : ViewGroup
	{
		public ConstraintLayout(Context context) : this(context, null) { }
		public ConstraintLayout(Context context, IAttributeSet? attrs) : base(context, attrs) { }

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet? attrs) => new LayoutParams(this.Context, attrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public LayoutParams(Context c, IAttributeSet? attrs) : base(c, attrs) { }
		}
	}
}

namespace AndroidX.CustomView.Widget
{
	/// <summary>Drags a child vertically with the finger; slides and settles move it at once.</summary>
	public class ViewDragHelper : Java.Lang.Object
	{
		/// <summary>
		/// A fixed slop in pixels; AndroidX takes it from ViewConfiguration scaled by the
		/// sensitivity, which Create ignores here.
		/// </summary>
		const int TouchSlop = 24;
		readonly ViewGroup parent;
		readonly Callback callback;
		View? captured;
		View? downChild;
		float downY;
		float lastY;
		long lastTime;
		float velocityY;

		ViewDragHelper(ViewGroup parent, Callback callback) => (this.parent, this.callback) = (parent, callback);

		public static ViewDragHelper Create(ViewGroup forParent, float sensitivity, Callback cb) => new(forParent, cb);

		public bool ShouldInterceptTouchEvent(MotionEvent ev)
		{
			switch (ev.ActionMasked)
			{
				case MotionEventActions.Down:
					this.Down(ev);
					break;
				case MotionEventActions.Move when this.captured == null && this.downChild != null && Math.Abs(ev.GetY() - this.downY) > TouchSlop
					&& this.callback.GetViewVerticalDragRange(this.downChild) > 0:
					this.TryCapture(this.downChild);
					break;
				case MotionEventActions.Up or MotionEventActions.Cancel:
					this.captured = this.downChild = null;
					break;
			}

			return this.captured != null;
		}

		public void ProcessTouchEvent(MotionEvent ev)
		{
			switch (ev.ActionMasked)
			{
				case MotionEventActions.Down:
					this.Down(ev);
					if (this.downChild != null)
					{
						this.TryCapture(this.downChild);
					}
					break;
				case MotionEventActions.Move when this.captured != null:
					var dy = (int)(ev.GetY() - this.lastY);
					// Only vertical drags are tracked: the left edge never changes and the
					// horizontal velocity given to OnViewReleased is 0, unlike AndroidX, which
					// also clamps and tracks horizontal movement.
					this.velocityY = (ev.GetY() - this.lastY) * 1000f / Math.Max(1, ev.EventTime - this.lastTime);
					(this.lastY, this.lastTime) = (ev.GetY(), ev.EventTime);
					var top = this.callback.ClampViewPositionVertical(this.captured, this.captured.Top + dy, dy);
					this.MoveTo(this.captured, this.captured.Left, top);
					break;
				case MotionEventActions.Up or MotionEventActions.Cancel when this.captured != null:
					var released = this.captured;
					this.callback.OnViewReleased(released, 0, this.velocityY);
					this.captured = this.downChild = null;
					break;
			}
		}

		/// <summary>
		/// Moves the child at once and returns false, so ContinueSettling has nothing left to do;
		/// AndroidX starts a scroller and returns true while the child still has to move.
		/// </summary>
		public bool SmoothSlideViewTo(View child, int finalLeft, int finalTop)
		{
			this.MoveTo(child, finalLeft, finalTop);
			return false;
		}

		public bool SettleCapturedViewAt(int finalLeft, int finalTop)
		{
			if (this.captured == null)
			{
				throw new Java.Lang.IllegalStateException("Cannot settleCapturedViewAt outside of a call to Callback#onViewReleased");
			}

			this.MoveTo(this.captured, finalLeft, finalTop);
			return false;
		}

		public bool ContinueSettling(bool deferCallbacks) => false;

		void Down(MotionEvent ev)
		{
			(this.downY, this.lastY, this.lastTime, this.velocityY) = (ev.GetY(), ev.GetY(), ev.EventTime, 0);
			this.downChild = this.parent.Children.LastOrDefault(c => c.Visibility == ViewStates.Visible && c.Top <= ev.GetY() && ev.GetY() < c.Bottom);
		}

		void TryCapture(View child)
		{
			if (this.callback.TryCaptureView(child, 0))
			{
				this.captured = child;
				this.callback.OnViewCaptured(child, 0);
			}
		}

		void MoveTo(View child, int left, int top)
		{
			var (dx, dy) = (left - child.Left, top - child.Top);
			child.Layout(left, top, child.Right + dx, child.Bottom + dy);
			if (dx != 0 || dy != 0)
			{
				this.callback.OnViewPositionChanged(child, left, top, dx, dy);
			}
		}

		public abstract class Callback : Java.Lang.Object
		{
			public abstract bool TryCaptureView(View child, int pointerId);
			public virtual int ClampViewPositionVertical(View child, int top, int dy) => 0;
			public virtual int GetViewVerticalDragRange(View child) => 0;
			public virtual void OnViewCaptured(View capturedChild, int activePointerId) { }
			public virtual void OnViewReleased(View releasedChild, float xvel, float yvel) { }
			public virtual void OnViewPositionChanged(View changedView, int left, int top, int dx, int dy) { }
		}
	}
}

namespace AndroidX.Core.Graphics
{
	public sealed class Insets : Java.Lang.Object
	{
		Insets(int left, int top, int right, int bottom) => (this.Left, this.Top, this.Right, this.Bottom) = (left, top, right, bottom);

		public static Insets Of(int left, int top, int right, int bottom) => new(left, top, right, bottom);
		public int Left { get; }
		public int Top { get; }
		public int Right { get; }
		public int Bottom { get; }
	}
}

namespace AndroidX.Core.View
{
	public interface IOnApplyWindowInsetsListener : Java.Lang.IJavaObject
	{
		WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
	}

	/// <summary>The system bars take the status bar's height at the top of the screen.</summary>
	public class WindowInsetsCompat : Java.Lang.Object
	{
		readonly Insets systemBars;

		internal WindowInsetsCompat(Insets systemBars) => this.systemBars = systemBars;

		public Insets GetInsets(int typeMask) => (typeMask & Type.SystemBars()) != 0 ? this.systemBars : Insets.Of(0, 0, 0, 0);

		public static class Type
		{
			public static int SystemBars() => 7;
		}
	}

	public static class ViewCompat
	{
		/// <summary>The next frame: the view computes its scroll.</summary>
		public static void PostInvalidateOnAnimation(Android.Views.View view) => view.Post(view.ComputeScroll);

		/// <summary>The window applies its insets once the view is attached, on the main looper.</summary>
		public static void SetOnApplyWindowInsetsListener(Android.Views.View view, IOnApplyWindowInsetsListener? listener)
		{
			if (listener != null)
			{
				// The insets are fixed to a 24 dp top bar and sent once; a null listener does
				// nothing here, whereas AndroidX removes the listener.
				view.Post(() => listener.OnApplyWindowInsets(view, new WindowInsetsCompat(Insets.Of(0, view.Dp(24), 0, 0))));
			}
		}
	}

	public class GestureDetectorCompat : Java.Lang.Object
	{
		readonly GestureDetector detector;

		public GestureDetectorCompat(Context? context, GestureDetector.IOnGestureListener listener) => this.detector = new GestureDetector(context, listener);

		public bool OnTouchEvent(MotionEvent e) => this.detector.OnTouchEvent(e);
	}
}
