// Stand-in for the Material components' views: bottom sheet behaviour, app bar, floating action button, tabs and text input layout.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.BottomSheet
{
	/// <summary>
	/// Places its sheet by state (expanded at the top, collapsed showing the peek height, hidden below) and follows vertical drags.
	/// Without behavior_peekHeight the peek height is automatic: at least 64dp, else what a 16:9 area below the screen's width leaves.
	/// </summary>
	public class BottomSheetBehavior : CoordinatorLayout.Behavior
	{
		public const int StateDragging = 1;
		public const int StateSettling = 2;
		public const int StateExpanded = 3;
		public const int StateCollapsed = 4;
		public const int StateHidden = 5;
		public const int PeekHeightAuto = -1;
		/// <summary>
		/// A fixed pixel count, whereas the real behaviour takes its touch slop from the device's
		/// view configuration.
		/// </summary>
		const int TouchSlop = 24;

		readonly List<BottomSheetCallback> callbacks = new();
		int state = StateCollapsed;
		int peekHeight;
		View? sheet;
		float downY;

		public BottomSheetBehavior() { }

		public BottomSheetBehavior(Context context, IAttributeSet? attrs) : base(context, attrs)
		{
			this.peekHeight = ResourceFiles.Dimension(context, attrs?.GetAttributeValue(null, "behavior_peekHeight"), PeekHeightAuto);
			this.Hideable = attrs?.GetAttributeValue(null, "behavior_hideable") == "true";
		}

		public bool Hideable { get; set; }

		public int PeekHeight
		{
			get => this.peekHeight;
			set
			{
				this.peekHeight = value;
				this.sheet?.RequestLayout();
			}
		}

		public int State
		{
			get => this.state;
			// Jumps straight to the new state and reports OnSlide only at 1, 0 or -1. The real
			// behaviour settles with an animation through intermediate offsets and rejects
			// StateDragging and StateSettling set from outside; this setter accepts them.
			set
			{
				if (value == this.state || value == StateHidden && !this.Hideable)
				{
					return;
				}

				this.state = value;
				if (this.sheet != null)
				{
					this.sheet.RequestLayout();
					foreach (var callback in this.callbacks.ToArray())
					{
						callback.OnStateChanged(this.sheet, value);
						callback.OnSlide(this.sheet, value switch { StateExpanded => 1f, StateHidden => -1f, _ => 0f });
					}
				}
			}
		}

		public void AddBottomSheetCallback(BottomSheetCallback callback) => this.callbacks.Add(callback);

		public static BottomSheetBehavior From(View view) =>
			(view.LayoutParameters as CoordinatorLayout.LayoutParams)?.Behavior as BottomSheetBehavior
			?? throw new Java.Lang.IllegalArgumentException("The view is not associated with BottomSheetBehavior");

		public override bool OnLayoutChild(CoordinatorLayout parent, Java.Lang.Object child, int layoutDirection)
		{
			var sheet = this.sheet = (View)child;
			var peek = this.peekHeight == PeekHeightAuto ? Math.Max(parent.Dp(64), parent.Height - parent.Width * 9 / 16) : this.peekHeight;
			var top = this.state switch { StateExpanded => 0, StateHidden => parent.Height, _ => Math.Max(0, parent.Height - peek) };
			sheet.OffsetTopAndBottom(top - sheet.Top);
			return true;
		}

		public override bool OnInterceptTouchEvent(CoordinatorLayout parent, Java.Lang.Object child, MotionEvent ev)
		{
			if (ev.ActionMasked == MotionEventActions.Down)
			{
				this.downY = ev.GetY();
			}

			var sheet = (View)child;
			return ev.ActionMasked == MotionEventActions.Move && sheet.Top <= this.downY && this.downY < sheet.Bottom && Math.Abs(ev.GetY() - this.downY) > TouchSlop;
		}

		/// <summary>Released after a drag up it expands, after a drag down it collapses (or hides from collapsed).</summary>
		public override bool OnTouchEvent(CoordinatorLayout parent, Java.Lang.Object child, MotionEvent ev)
		{
			// Only the drag direction counts here, whereas the real behaviour also weighs the
			// release velocity and the sheet's position.
			if (ev.ActionMasked == MotionEventActions.Up)
			{
				var dy = ev.GetY() - this.downY;
				if (dy < -TouchSlop)
				{
					this.State = StateExpanded;
				}
				else if (dy > TouchSlop)
				{
					this.State = this.state == StateCollapsed && this.Hideable ? StateHidden : StateCollapsed;
				}
			}

			return true;
		}

		public abstract class BottomSheetCallback : Java.Lang.Object
		{
			public abstract void OnSlide(View bottomSheet, float slideOffset);
			public abstract void OnStateChanged(View bottomSheet, int newState);
		}
	}
}

namespace Google.Android.Material.AppBar
{
	public class AppBarLayout : LinearLayout
	{
		public AppBarLayout(Context context) : this(context, null) { }
		public AppBarLayout(Context context, IAttributeSet? attrs) : base(context, attrs) => this.Orientation = Orientation.Vertical;

		/// <summary>
		/// Does nothing, unlike the real behaviour, which moves the app bar in response to
		/// scrolling content.
		/// </summary>
		public new class Behavior : CoordinatorLayout.Behavior
		{
			public Behavior() { }
			public Behavior(Context? context, IAttributeSet? attrs) : base(context, attrs) { }
		}
	}
}

namespace Google.Android.Material.FloatingActionButton
{
	public class FloatingActionButton : ImageView
	{
		public FloatingActionButton(Context context) : this(context, null) { }
		public FloatingActionButton(Context context, IAttributeSet? attrs) : base(context, attrs) => this.Clickable = true;

		public void Show() => this.Visibility = ViewStates.Visible;
		public void Hide() => this.Visibility = ViewStates.Gone;
	}
}

namespace Google.Android.Material.TextField
{
	public class TextInputLayout : LinearLayout
	{
		public TextInputLayout(Context context) : this(context, null) { }
		public TextInputLayout(Context context, IAttributeSet? attrs) : base(context, attrs) => this.Orientation = Orientation.Vertical;

		public EditText? EditText => this.Children.OfType<EditText>().FirstOrDefault();
		/// <summary>
		/// Only stored and never displayed, whereas the real layout shows the hint on the field.
		/// </summary>
		public string? Hint { get; set; }

		/// <summary>Shown as a line under the field; null hides it.</summary>
		public string? Error
		{
			get => this.ErrorEnabled ? this.error?.Text : null;
			set
			{
				if (this.error == null)
				{
					this.AddView(this.error = new TextView(this.Context));
				}

				this.error.Text = value;
				this.ErrorEnabled = value != null;
			}
		}

		public bool ErrorEnabled
		{
			get => this.error?.Visibility == ViewStates.Visible;
			// Before any Error has been set there is no error line, so this does nothing; the real
			// layout creates its error view when errors are enabled.
			set => this.error?.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
		}

		TextView? error;
	}

	public class TextInputEditText : EditText
	{
		public TextInputEditText(Context context) : this(context, null) { }
		public TextInputEditText(Context context, IAttributeSet? attrs) : base(context, attrs) { }
	}
}

namespace Google.Android.Material.Tabs
{
	/// <summary>A row of tabs, each a child view that selects its tab when tapped.</summary>
	public class TabLayout : LinearLayout
	{
		readonly List<Tab> tabs = new();
		Tab? selected;

		public TabLayout(Context context) : this(context, null) { }
		public TabLayout(Context context, IAttributeSet? attrs) : base(context, attrs) => this.Orientation = Orientation.Horizontal;

		public event EventHandler<TabSelectedEventArgs>? TabSelected;

		public int SelectedTabPosition => this.selected?.Position ?? -1;
		public Tab? GetTabAt(int index) => index >= 0 && index < this.tabs.Count ? this.tabs[index] : null;
		public Tab NewTab() => new(this);

		public void AddTab(Tab tab) => this.AddTab(tab, this.tabs.Count == 0);

		public void AddTab(Tab tab, bool setSelected)
		{
			this.tabs.Add(tab);
			this.AddView(tab.View);
			if (setSelected)
			{
				tab.Select();
			}
		}

		public void RemoveAllTabs()
		{
			this.tabs.Clear();
			this.selected = null;
			this.RemoveAllViews();
		}

		/// <summary>One tab per page titled by the adapter; selecting a tab turns the pager to its page and the other way round.</summary>
		public void SetupWithViewPager(ViewPager? viewPager)
		{
			this.RemoveAllTabs();
			if (viewPager?.Adapter is { } adapter)
			{
				for (var i = 0; i < adapter.Count; i++)
				{
					this.AddTab(this.NewTab().SetText(adapter.GetPageTitle(i)), i == viewPager.CurrentItem);
				}

				// The tabs are built once, so later changes to the adapter's pages do not update
				// them, unlike the real TabLayout, which refreshes them.
				viewPager.PageSelected += (s, e) => this.GetTabAt(e.Position)?.Select();
				this.TabSelected += (s, e) => viewPager.CurrentItem = e.Tab.Position;
			}
		}

		void SelectTab(Tab tab)
		{
			// Tapping the tab that is already selected raises no event here, whereas the real
			// TabLayout reports it as a reselection.
			if (tab != this.selected)
			{
				this.selected = tab;
				this.TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
			}
		}

		public class Tab : Java.Lang.Object
		{
			readonly TabLayout parent;

			internal Tab(TabLayout parent)
			{
				this.parent = parent;
				this.View = new TabView(parent.Context);
				this.View.Click += (s, e) => this.Select();
			}

			public TabView View { get; }
			public int Position => this.parent.tabs.IndexOf(this);

			public string? Text
			{
				get => this.View.Text;
				set => this.View.Text = value ?? string.Empty;
			}

			public Tab SetText(string? text)
			{
				this.Text = text;
				return this;
			}

			public void Select() => this.parent.SelectTab(this);
		}

		public class TabView : TextView
		{
			public TabView(Context context) : base(context) { }
		}

		public class TabSelectedEventArgs : EventArgs
		{
			public TabSelectedEventArgs(Tab tab) => this.Tab = tab;
			public Tab Tab { get; }
		}
	}
}
