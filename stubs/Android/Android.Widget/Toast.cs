// Stand-in for Android.Widget.Toast: a short message shown as an overlay for its duration.
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public class Toast : Java.Lang.Object
	{
		Toast(Context context, string? text, ToastLength duration)
		{
			this.Text = text;
			this.Duration = duration;
		}

		public string? Text { get; }
		public ToastLength Duration { get; }

		public static Toast MakeText(Context? context, string? text, ToastLength duration) => new(context!, text, duration);
		public static Toast MakeText(Context? context, int resId, ToastLength duration) => new(context!, context!.Resources.GetString(resId), duration);

		public void Show()
		{
			// Shows at once, with no queue; Android shows toasts one after another.
			Device.AddOverlay(this);
			Device.AddMessage(this.Text);
			Looper.MainLooper.Post(this.Cancel, this.Duration == ToastLength.Long ? 3500 : 2000);
		}

		public void Cancel() => Device.RemoveOverlay(this);

		public override string ToString() => this.Text ?? string.Empty;
	}
}
