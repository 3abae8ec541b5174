// Stand-in for Android.Views.View and ViewGroup: views keep the state the app sets, lay out in a plain pass, dispatch touches and raise their listeners.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public interface IViewParent : Java.Lang.IJavaObject
	{
		IViewParent? Parent { get; }
		void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;
		const int LongPressTimeout = 500;

		ViewStates visibility;
		IOnClickListener? clickListener;
		IOnLongClickListener? longClickListener;
		IOnTouchListener? touchListener;
		IOnCreateContextMenuListener? contextMenuListener;
		EventHandler? click;
		Action? pendingLongPress;
		bool layoutRequested;

		public View(Context context) : this(context, null) { }
		public View(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public View(Context context, IAttributeSet? attrs, int defStyleAttr)
		{
			this.Context = context;
			if (attrs != null)
			{
				this.Id = ResourceFiles.Identifier(context, attrs.GetAttributeValue(null, "id"), "id") is var id and not 0 ? id : NoId;
				// Only id, visibility, enabled and focusable are read here; Android also reads
				// attributes such as padding, background, clickable and longClickable from the
				// layout.
				this.visibility = attrs.GetAttributeValue(null, "visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
				this.Enabled = attrs.GetAttributeValue(null, "enabled") != "false";
				this.Focusable = attrs.GetAttributeValue(null, "focusable") == "true";
			}
		}
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; }
		public Resources Resources => this.Context.Resources;
		public int Id { get; set; } = NoId;
		public Java.Lang.Object? Tag { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Pressed { get; set; }
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool IsFocused { get; private set; }
		public virtual bool HasFocus => this.IsFocused;
		public IViewParent? Parent { get; internal set; }
		public View RootView => this.Parent is View parent ? parent.RootView : this;
		public Drawable? Background { get; set; }
		public ColorStateList? BackgroundTintList { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }

		public virtual ViewStates Visibility
		{
			get => this.visibility;
			set
			{
				if (value != this.visibility)
				{
					this.visibility = value;
					this.RequestLayout();
				}
			}
		}

		ViewGroup.LayoutParams? layoutParameters;
		public ViewGroup.LayoutParams? LayoutParameters
		{
			get => this.layoutParameters;
			set
			{
				this.layoutParameters = value;
				this.RequestLayout();
			}
		}

		public static View? Inflate(Context context, int resource, ViewGroup? root) => LayoutInflater.From(context).Inflate(resource, root);

		/// <summary>
		/// Android's SetPadding requests a new layout when a value changes; this stub only stores
		/// the four values.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom)
		{
			(this.PaddingLeft, this.PaddingTop, this.PaddingRight, this.PaddingBottom) = (left, top, right, bottom);
		}

		public void SetBackgroundColor(Color color) => this.Background = new ColorDrawable(color);
		public void SetBackgroundResource(int resid) => this.Background = Drawable.FromResource(this.Context, resid);

		#region layout
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => this.Right - this.Left;
		public int Height => this.Bottom - this.Top;
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public float GetX() => this.Left + this.TranslationX;
		public float GetY() => this.Top + this.TranslationY;

		public event EventHandler<LayoutChangeEventArgs>? LayoutChange;

		public void Layout(int l, int t, int r, int b)
		{
			var (oldL, oldT, oldR, oldB) = (this.Left, this.Top, this.Right, this.Bottom);
			var changed = (l, t, r, b) != (oldL, oldT, oldR, oldB);
			(this.Left, this.Top, this.Right, this.Bottom) = (l, t, r, b);
			this.OnLayout(changed, l, t, r, b);
			if (changed)
			{
				this.LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, oldL, oldT, oldR, oldB));
			}
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

		public void OffsetTopAndBottom(int offset)
		{
			this.Top += offset;
			this.Bottom += offset;
		}

		/// <summary>Lays the whole tree out again on the main looper, once however often it is asked.</summary>
		public virtual void RequestLayout()
		{
			// Unlike Android, which measures and then lays out the tree from its view root, this
			// posts one re-layout of the root within its current bounds, with no measure pass
			// beyond Measure's reading of the layout params.
			var root = this.RootView;
			if (!root.layoutRequested)
			{
				root.layoutRequested = true;
				new Handler(Looper.MainLooper).Post(() =>
				{
					root.layoutRequested = false;
					root.Layout(root.Left, root.Top, root.Right, root.Bottom);
				});
			}
		}

		/// <summary>Size along one axis inside <paramref name="available"/> pixels, from the layout params.</summary>
		internal int Measure(bool vertical, int available)
		{
			var spec = this.layoutParameters == null ? ViewGroup.LayoutParams.WrapContent : vertical ? this.layoutParameters.Height : this.layoutParameters.Width;
			return this.visibility == ViewStates.Gone ? 0
				: spec == ViewGroup.LayoutParams.MatchParent ? available
				: spec == ViewGroup.LayoutParams.WrapContent ? Math.Min(available, this.WrapSize(vertical, available) + (vertical ? this.PaddingTop + this.PaddingBottom : this.PaddingLeft + this.PaddingRight))
				: spec;
		}

		/// <summary>The content size of a wrap_content view.</summary>
		internal virtual int WrapSize(bool vertical, int available) => 0;

		internal int Dp(float dp) => (int)(dp * this.Resources.DisplayMetrics.Density);

		/// <summary>
		/// Android reports the window area left by the system bars and an open soft keyboard; here
		/// the top 24 dp is always taken off and nothing else.
		/// </summary>
		public void GetWindowVisibleDisplayFrame(Rect outRect) => outRect.Set(0, this.Dp(24), this.RootView.Width, this.RootView.Height);

		protected virtual void OnFinishInflate() { }
		internal void FinishInflate() => this.OnFinishInflate();

		public virtual void ComputeScroll() { }
		#endregion

		public bool Post(Action action) => new Handler(Looper.MainLooper).Post(action);
		public bool PostDelayed(Action action, long delayMillis) => new Handler(Looper.MainLooper).PostDelayed(action, delayMillis);

		#region find
		public View? FindViewById(int id) => id == NoId ? null : this.FindViewTraversal(id);
		public T? FindViewById<T>(int id) where T : View => (T?)this.FindViewById(id);
		internal virtual View? FindViewTraversal(int id) => this.Id == id ? this : null;
		#endregion

		#region focus
		public event EventHandler<FocusChangeEventArgs>? FocusChange;

		/// <summary>Takes the one focus of its window from whichever view held it.</summary>
		public bool RequestFocus()
		{
			// Android also refuses a disabled view, one with a hidden ancestor, or one not
			// focusable in touch mode while in touch mode; here only the view's own Focusable flag
			// and visibility count.
			if (!this.Focusable || this.visibility != ViewStates.Visible)
			{
				return false;
			}

			if (!this.IsFocused)
			{
				FindFocused(this.RootView)?.ClearFocus();
				this.IsFocused = true;
				this.FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			}

			return true;
		}

		public virtual void ClearFocus()
		{
			if (this.IsFocused)
			{
				this.IsFocused = false;
				this.FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
			}
		}

		internal static View? FindFocused(View view) => view.IsFocused ? view
			: view is ViewGroup group ? group.Children.Select(FindFocused).FirstOrDefault(v => v != null) : null;
		#endregion

		#region clicks and touches
		public event EventHandler Click
		{
			add
			{
				this.click += value;
				this.Clickable = true;
			}
			remove => this.click -= value;
		}

		EventHandler<LongClickEventArgs>? longClick;
		public event EventHandler<LongClickEventArgs> LongClick
		{
			add
			{
				this.longClick += value;
				this.LongClickable = true;
			}
			remove => this.longClick -= value;
		}
		public event EventHandler<TouchEventArgs>? Touch;

		public void SetOnClickListener(IOnClickListener? l)
		{
			this.clickListener = l;
			this.Clickable |= l != null;
		}

		public void SetOnLongClickListener(IOnLongClickListener? l)
		{
			this.longClickListener = l;
			this.LongClickable |= l != null;
		}

		public void SetOnTouchListener(IOnTouchListener? l) => this.touchListener = l;

		public void SetOnCreateContextMenuListener(IOnCreateContextMenuListener? l)
		{
			this.contextMenuListener = l;
			this.LongClickable |= l != null;
		}

		public virtual bool PerformClick()
		{
			if (this.clickListener == null && this.click == null)
			{
				return false;
			}

			this.clickListener?.OnClick(this);
			this.click?.Invoke(this, EventArgs.Empty);
			return true;
		}

		/// <summary>The long-click listeners, else the context menu.</summary>
		public bool PerformLongClick()
		{
			if (this.longClickListener?.OnLongClick(this) == true)
			{
				return true;
			}

			if (this.longClick != null)
			{
				var args = new LongClickEventArgs(true);
				this.longClick(this, args);
				if (args.Handled)
				{
					return true;
				}
			}

			return this.ShowContextMenu();
		}

		public bool ShowContextMenu() => this.ShowContextMenu(0, 0);

		/// <summary>
		/// The coordinates are ignored; Android uses them to anchor the menu at that point.
		/// </summary>
		public bool ShowContextMenu(float x, float y) => ContextMenuShower?.Invoke(this) ?? false;

		/// <summary>Builds the context menu from the view and its parents' listeners and shows it; set by the menus.</summary>
		internal static Func<View, bool>? ContextMenuShower;

		/// <summary>Called with the menu being built: the view's own listener first, then its parents'.</summary>
		internal void CreateContextMenu(IContextMenu menu)
		{
			this.contextMenuListener?.OnCreateContextMenu(menu, this, null);
			(this.Parent as View)?.CreateContextMenu(menu);
		}

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (this.Enabled && this.touchListener?.OnTouch(this, e) == true)
			{
				return true;
			}

			if (this.Enabled && this.Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				this.Touch(this, args);
				if (args.Handled)
				{
					return true;
				}
			}

			return this.OnTouchEvent(e);
		}

		/// <summary>Press on down, click on up; held past the long-press timeout, a long click instead.</summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			var clickable = this.Clickable || this.LongClickable;
			if (!this.Enabled || !clickable)
			{
				return clickable;
			}

			// Move is not handled: unlike Android, where leaving the view's bounds clears the
			// pressed state and cancels the long press, a finger that slides off still clicks on
			// Up.
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					this.Pressed = true;
					if (this.LongClickable)
					{
						var longPress = this.pendingLongPress = () =>
						{
							this.pendingLongPress = null;
							this.Pressed = false;
							this.PerformLongClick();
						};
						this.PostDelayed(longPress, LongPressTimeout);
					}
					break;
				case MotionEventActions.Up:
					var clicked = this.Pressed && (this.pendingLongPress != null || !this.LongClickable);
					this.CancelPress();
					if (clicked)
					{
						// Android posts the click to the view's message queue; here the listeners
						// run synchronously inside the Up dispatch.
						this.PerformClick();
					}
					break;
				case MotionEventActions.Cancel:
					this.CancelPress();
					break;
			}

			return true;
		}

		void CancelPress()
		{
			this.Pressed = false;
			if (this.pendingLongPress != null)
			{
				new Handler(Looper.MainLooper).RemoveCallbacks(this.pendingLongPress);
				this.pendingLongPress = null;
			}
		}
		#endregion

		public interface IOnClickListener : Java.Lang.IJavaObject
		{
			void OnClick(View v);
		}

		public interface IOnLongClickListener : Java.Lang.IJavaObject
		{
			bool OnLongClick(View v);
		}

		public interface IOnTouchListener : Java.Lang.IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnCreateContextMenuListener : Java.Lang.IJavaObject
		{
			void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo? menuInfo);
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) => this.Handled = handled;
			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				this.Handled = handled;
				this.Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) => this.HasFocus = hasFocus;
			public bool HasFocus { get; }
		}

		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
			{
				(this.Left, this.Top, this.Right, this.Bottom) = (left, top, right, bottom);
				(this.OldLeft, this.OldTop, this.OldRight, this.OldBottom) = (oldLeft, oldTop, oldRight, oldBottom);
			}

			public int Left { get; }
			public int Top { get; }
			public int Right { get; }
			public int Bottom { get; }
			public int OldLeft { get; }
			public int OldTop { get; }
			public int OldRight { get; }
			public int OldBottom { get; }
		}
	}

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new();
		bool disallowIntercept;
		View? touchTarget;

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet? attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		internal IReadOnlyList<View> Children => this.children;
		public int ChildCount => this.children.Count;
		public View? GetChildAt(int index) => index >= 0 && index < this.children.Count ? this.children[index] : null;
		public override bool HasFocus => this.IsFocused || this.children.Any(c => c.HasFocus);

		public void AddView(View child) => this.AddView(child, -1);
		public void AddView(View child, int index) => this.AddView(child, index, child.LayoutParameters ?? this.GenerateDefaultLayoutParams());
		public void AddView(View child, LayoutParams? @params) => this.AddView(child, -1, @params);
		public void AddView(View child, int width, int height) => this.AddView(child, -1, new LayoutParams(width, height));

		public virtual void AddView(View child, int index, LayoutParams? @params)
		{
			if (child.Parent != null)
			{
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			}

			child.Parent = this;
			child.LayoutParameters = @params ?? this.GenerateDefaultLayoutParams();
			this.children.Insert(index < 0 ? this.children.Count : index, child);
			this.OnViewAdded(child);
			this.RequestLayout();
		}

		public virtual void RemoveView(View? view)
		{
			if (view != null && this.children.Remove(view))
			{
				view.Parent = null;
				this.OnViewRemoved(view);
				this.RequestLayout();
			}
		}

		public virtual void RemoveAllViews()
		{
			foreach (var child in this.children.ToArray())
			{
				this.RemoveView(child);
			}
		}

		public virtual void OnViewAdded(View? child) { }
		public virtual void OnViewRemoved(View? child) { }

		public virtual LayoutParams GenerateLayoutParams(IAttributeSet? attrs) => new(this.Context, attrs);
		protected virtual LayoutParams GenerateDefaultLayoutParams() => new(LayoutParams.WrapContent, LayoutParams.WrapContent);

		internal override View? FindViewTraversal(int id) =>
			base.FindViewTraversal(id) ?? this.children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);

		/// <summary>Children stacked along this axis (LinearLayout), or null to overlay them at the top left.</summary>
		internal virtual bool? StackVertically => null;

		/// <summary>
		/// The group's own padding and the children's margins, gravity and weights are not applied,
		/// unlike Android's FrameLayout and LinearLayout; each child starts at 0 on the other axis.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			var (width, height, position) = (r - l, b - t, 0);
			foreach (var child in this.children)
			{
				var w = child.Measure(false, this.StackVertically == false ? Math.Max(0, width - position) : width);
				var h = child.Measure(true, this.StackVertically == true ? Math.Max(0, height - position) : height);
				var (x, y) = this.StackVertically switch { true => (0, position), false => (position, 0), _ => (0, 0) };
				child.Layout(x, y, x + w, y + h);
				position += this.StackVertically == true ? h : w;
			}
		}

		internal override int WrapSize(bool vertical, int available)
		{
			var sizes = this.children.Select(c => c.Measure(vertical, available)).DefaultIfEmpty(0);
			return this.StackVertically == vertical ? sizes.Sum() : sizes.Max();
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
		{
			this.disallowIntercept = disallowIntercept;
			this.Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
		}

		/// <summary>A down goes to the topmost child under it that takes it, the rest of the gesture follows; the group may intercept.</summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (e.ActionMasked == MotionEventActions.Down)
			{
				this.touchTarget = null;
				this.disallowIntercept = false;
			}

			if (this.touchTarget != this && !this.disallowIntercept && this.OnInterceptTouchEvent(e))
			{
				this.touchTarget?.DispatchTouchEvent(Offset(MotionEvent.Obtain(e, MotionEventActions.Cancel), this.touchTarget));
				this.touchTarget = this;
			}

			if (e.ActionMasked == MotionEventActions.Down && this.touchTarget == null)
			{
				this.touchTarget = this.children.AsEnumerable().Reverse()
					.FirstOrDefault(c => c.Visibility == ViewStates.Visible && c.GetX() <= e.GetX() && e.GetX() < c.GetX() + c.Width && c.GetY() <= e.GetY() && e.GetY() < c.GetY() + c.Height
						&& c.DispatchTouchEvent(Offset(e, c)));
				if (this.touchTarget != null)
				{
					return true;
				}

				this.touchTarget = this;
			}

			var target = this.touchTarget;
			if (e.ActionMasked is MotionEventActions.Up or MotionEventActions.Cancel)
			{
				this.touchTarget = null;
			}

			return target == this || target == null ? base.DispatchTouchEvent(e) : target.DispatchTouchEvent(Offset(e, target));
		}

		static MotionEvent Offset(MotionEvent e, View child) => MotionEvent.Obtain(e, e.ActionMasked, e.GetX() - child.GetX(), e.GetY() - child.GetY());

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				this.Width = width;
				this.Height = height;
			}

			public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

			/// <summary>
			/// A missing layout_width or layout_height falls back to wrap_content here; Android's
			/// LayoutParams(Context, AttributeSet) throws a RuntimeException when either is
			/// missing.
			/// </summary>
			public LayoutParams(Context c, IAttributeSet? attrs) : this(
				ResourceFiles.Dimension(c, attrs?.GetAttributeValue(null, "layout_width"), WrapContent),
				ResourceFiles.Dimension(c, attrs?.GetAttributeValue(null, "layout_height"), WrapContent))
			{
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source) { }

			public MarginLayoutParams(MarginLayoutParams source) : base(source)
			{
				(this.LeftMargin, this.TopMargin, this.RightMargin, this.BottomMargin) = (source.LeftMargin, source.TopMargin, source.RightMargin, source.BottomMargin);
				(this.MarginStart, this.MarginEnd) = (source.MarginStart, source.MarginEnd);
			}

			public MarginLayoutParams(Context c, IAttributeSet? attrs) : base(c, attrs)
			{
				int Margin(string name) => ResourceFiles.Dimension(c, attrs?.GetAttributeValue(null, name) ?? attrs?.GetAttributeValue(null, "layout_margin"), 0);
				(this.LeftMargin, this.TopMargin, this.RightMargin, this.BottomMargin) = (Margin("layout_marginLeft"), Margin("layout_marginTop"), Margin("layout_marginRight"), Margin("layout_marginBottom"));
				(this.MarginStart, this.MarginEnd) = (Margin("layout_marginStart"), Margin("layout_marginEnd"));
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public int MarginStart { get; set; }
			public int MarginEnd { get; set; }
		}
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Top = 48,
		Bottom = 80,
		Center = 17,
	}
}
