// Stand-in for the view side of Android.App.Activity: content view, options menu, configuration.
using Android.Views;

namespace Android.App
{
	public partial class Activity
	{
		Window? window;

		public Window Window => this.window ??= new Window(this);
		/// <summary>
		/// Each read gives a new inflater here, unlike Android, where the activity creates one and
		/// keeps it.
		/// </summary>
		public virtual MenuInflater MenuInflater => new(this);
		public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

		/// <summary>The options menu (toolbar actions and overflow), created after the first resume and on InvalidateOptionsMenu.</summary>
		public MenuBuilder? OptionsMenu { get; private set; }
		internal bool MenuRequested;

		public virtual void SetContentView(int layoutResID) => this.Window.SetContentView(layoutResID);
		public virtual void SetContentView(View view) => this.Window.SetContentView(view);
		public View? FindViewById(int id) => this.Window.FindViewById(id);
		public T? FindViewById<T>(int id) where T : View => (T?)this.Window.FindViewById(id);

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		public virtual void InvalidateOptionsMenu() => Android.OS.Looper.MainLooper.Post(this.CreateOptionsMenu);

		internal void CreateOptionsMenu()
		{
			if (this.IsDestroyed)
			{
				return;
			}
			var menu = new MenuBuilder(this) { Fallback = this.OnOptionsItemSelected };
			this.OptionsMenu = this.OnCreateOptionsMenu(menu) && this.OnPrepareOptionsMenu(menu) ? menu : null;
		}
	}
}
