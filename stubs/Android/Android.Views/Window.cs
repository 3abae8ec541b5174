// Stand-in for Android.Views windows: an activity's or dialog's Window with its decor view, the window manager of floating views, and the display.
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	[Flags]
	public enum SoftInput
	{
		AdjustResize = 0x10,
		AdjustPan = 0x20,
	}

	public enum DisplayState
	{
		Unknown = 0,
		Off = 1,
		On = 2,
	}

	public enum WindowManagerTypes
	{
		Phone = 2002,
		ApplicationOverlay = 2038,
	}

	[Flags]
	public enum WindowManagerFlags
	{
		NotFocusable = 0x8,
	}

	/// <summary>An activity's or dialog's window: its content goes into the decor view, which fills the screen.</summary>
	public class Window : Java.Lang.Object
	{
		public Window(Context context)
		{
			this.Context = context;
			// The decor view itself carries android.R.id.content, so content views become its
			// direct children; on Android the content frame with that id is a view nested inside
			// the decor view.
			this.DecorView = new FrameLayout(context) { Id = global::Android.Resource.Id.Content };
		}

		public Context Context { get; }
		public View DecorView { get; }
		public WindowManagerLayoutParams Attributes { get; } = new(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

		public void SetContentView(int layoutResID)
		{
			var decor = (ViewGroup)this.DecorView;
			decor.RemoveAllViews();
			LayoutInflater.From(this.Context).Inflate(layoutResID, decor, true);
			this.LayOut();
		}

		public void SetContentView(View view)
		{
			var decor = (ViewGroup)this.DecorView;
			decor.RemoveAllViews();
			decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
			this.LayOut();
		}

		public View? FindViewById(int id) => this.DecorView.FindViewById(id);
		public T? FindViewById<T>(int id) where T : View => this.DecorView.FindViewById<T>(id);

		public void SetLayout(int width, int height)
		{
			this.Attributes.Width = width;
			this.Attributes.Height = height;
		}

		public void SetGravity(GravityFlags gravity) => this.Attributes.Gravity = gravity;

		void LayOut()
		{
			var metrics = this.Context.Resources.DisplayMetrics;
			this.DecorView.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
		}
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams(int w, int h) : base(w, h) { }

		public WindowManagerLayoutParams(int w, int h, int xpos, int ypos, WindowManagerTypes type, WindowManagerFlags flags, Format format) : base(w, h)
		{
			(this.X, this.Y, this.Type, this.Flags, this.Format) = (xpos, ypos, type, flags, format);
		}

		public int X { get; set; }
		public int Y { get; set; }
		public WindowManagerTypes Type { get; set; }
		public WindowManagerFlags Flags { get; set; }
		public Format Format { get; set; }
		public GravityFlags Gravity { get; set; }
	}

	public interface IWindowManager : Java.Lang.IJavaObject
	{
		Display DefaultDisplay { get; }
		void AddView(View view, ViewGroup.LayoutParams @params);
		void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
		void RemoveView(View view);
	}

	public class Display : Java.Lang.Object
	{
		internal static readonly Display Default = new();

		public DisplayState State => Device.ScreenOn ? DisplayState.On : DisplayState.Off;

		public void GetSize(Point outSize)
		{
			var metrics = new DisplayMetrics();
			(outSize.X, outSize.Y) = (metrics.WidthPixels, metrics.HeightPixels);
		}
	}
}

namespace Android.StandIn
{
	using Android.Views;

	/// <summary>The window service: views added as their own windows over the screen (floating players).</summary>
	public sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		static readonly List<View> views = new();

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() => Context.SystemServices[Context.WindowService] = c => new WindowManager();

		/// <summary>The views shown as windows of their own, in the order added.</summary>
		public static IReadOnlyList<View> Views
		{
			get
			{
				lock (views)
				{
					return views.ToArray();
				}
			}
		}

		public Display DefaultDisplay => Display.Default;

		public void AddView(View view, ViewGroup.LayoutParams @params)
		{
			lock (views)
			{
				if (views.Contains(view))
				{
					throw new Java.Lang.IllegalStateException("View has already been added to the window manager.");
				}

				view.LayoutParameters = @params;
				views.Add(view);
			}

			var metrics = view.Resources.DisplayMetrics;
			// Lays the view out at once at (0, 0) with its measured size, ignoring the X, Y and
			// gravity of params, which Android uses to place the window.
			view.Layout(0, 0, view.Measure(false, metrics.WidthPixels), view.Measure(true, metrics.HeightPixels));
		}

		/// <summary>
		/// Unlike Android, which throws IllegalArgumentException for a view not added, this stub
		/// sets the parameters on any view and does not lay it out again.
		/// </summary>
		public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params) => view.LayoutParameters = @params;

		public void RemoveView(View view)
		{
			lock (views)
			{
				if (!views.Remove(view))
				{
					throw new Java.Lang.IllegalArgumentException("View not attached to window manager");
				}
			}
		}
	}
}
