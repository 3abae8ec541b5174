// Stand-in for AndroidX.AppCompat.View.ActionMode: the contextual action bar, shown as an overlay with its menu.
using Android.StandIn;
using Android.Views;

namespace AndroidX.AppCompat.View
{
	public class ActionMode : Java.Lang.Object, IDismissible
	{
		readonly AndroidX.AppCompat.App.AppCompatActivity activity;
		readonly ICallback callback;
		bool finished;

		internal ActionMode(AndroidX.AppCompat.App.AppCompatActivity activity, ICallback callback)
		{
			this.activity = activity;
			this.callback = callback;
			var menu = new MenuBuilder(activity);
			menu.Fallback = item => callback.OnActionItemClicked(this, item);
			this.Menu = menu;
		}

		public IMenu Menu { get; }
		public string? Title { get; set; }

		public void Finish()
		{
			if (this.finished)
			{
				return;
			}
			this.finished = true;
			this.callback.OnDestroyActionMode(this);
			Device.RemoveOverlay(this);
			this.activity.OnSupportActionModeFinished(this);
		}

		Android.App.Activity? IDismissible.Owner => this.activity;
		void IDismissible.DismissByBack() => this.Finish();

		public interface ICallback : Java.Lang.IJavaObject
		{
			bool OnActionItemClicked(ActionMode mode, IMenuItem item);
			bool OnCreateActionMode(ActionMode mode, IMenu menu);
			void OnDestroyActionMode(ActionMode mode);
			bool OnPrepareActionMode(ActionMode mode, IMenu menu);
		}
	}
}
