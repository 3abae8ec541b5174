// Stand-in for AndroidX.AppCompat.Widget.PopupMenu: a menu anchored to a view, shown as an overlay.
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace AndroidX.AppCompat.Widget
{
	public class PopupMenu : Java.Lang.Object, IDismissible
	{
		readonly Context context;
		readonly MenuBuilder menu;

		public PopupMenu(Context context, Android.Views.View anchor)
		{
			this.context = context;
			this.Anchor = anchor;
			this.menu = new MenuBuilder(context);
			this.menu.Selected = this.Dismiss;
		}

		public Android.Views.View Anchor { get; }
		public IMenu Menu => this.menu;
		public MenuInflater MenuInflater => new(this.context);

		public void Show() => Device.AddOverlay(this);

		public void Dismiss() => Device.RemoveOverlay(this);

		Android.App.Activity? IDismissible.Owner => this.context as Android.App.Activity;
		void IDismissible.DismissByBack() => this.Dismiss();
	}
}
