// Stand-in for Google.Android.Material.Snackbar: a message bar with an optional action, shown as an overlay for its duration.
using Android.OS;
using Android.StandIn;
using Android.Widget;
using View = Android.Views.View;

namespace Google.Android.Material.Snackbar
{
	public class Snackbar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2;
		public const int LengthShort = -1;
		public const int LengthLong = 0;

		static Snackbar? shown;
		readonly List<BaseCallback> callbacks = new();
		readonly TextView text;
		readonly Button action;
		int generation;

		Snackbar(View anchor, string text, int duration)
		{
			var context = anchor.Context!;
			var resources = context.Resources;
			this.Duration = duration;
			var layout = new SnackbarLayout(context);
			this.text = new TextView(context) { Id = resources.GetIdentifier("snackbar_text", "id", context.PackageName), Text = text };
			this.action = new Button(context) { Id = resources.GetIdentifier("snackbar_action", "id", context.PackageName), Visibility = global::Android.Views.ViewStates.Gone };
			layout.AddView(this.text);
			layout.AddView(this.action);
			this.View = layout;
		}

		public View View { get; }
		public int Duration { get; }

		public static Snackbar Make(View view, string text, int duration) => new(view, text, duration);

		/// <summary>
		/// Null or empty text still shows the action button here, whereas the real Snackbar hides
		/// the action when the text is empty or the listener is null.
		/// </summary>
		public Snackbar SetAction(string? text, Action<View> listener)
		{
			this.action.Text = text;
			this.action.Visibility = global::Android.Views.ViewStates.Visible;
			this.action.Click += (s, e) =>
			{
				listener(this.action);
				this.Dismiss(BaseCallback.DismissEventAction);
			};
			return this;
		}

		public Snackbar AddCallback(BaseCallback callback)
		{
			this.callbacks.Add(callback);
			return this;
		}

		/// <summary>Shows the bar, replacing the one shown; it goes after its duration (short 1.5 s, long 2.75 s, or the given ms).</summary>
		public void Show()
		{
			Looper.MainLooper.Post(() =>
			{
				shown?.Dismiss(BaseCallback.DismissEventConsecutive);
				shown = this;
				Device.AddOverlay(this);
				Device.AddMessage(this.text.Text);
				var current = ++this.generation;
				if (this.Duration != LengthIndefinite)
				{
					Looper.MainLooper.Post(() =>
					{
						if (current == this.generation)
						{
							this.Dismiss(BaseCallback.DismissEventTimeout);
						}
					}, this.Duration == LengthShort ? 1500 : this.Duration == LengthLong ? 2750 : this.Duration);
				}
			});
		}

		public void Dismiss() => Looper.MainLooper.Post(() => this.Dismiss(BaseCallback.DismissEventManual));

		void Dismiss(int dismissEvent)
		{
			if (shown != this)
			{
				return;
			}
			shown = null;
			this.generation++;
			Device.RemoveOverlay(this);
			foreach (var callback in this.callbacks.ToList())
			{
				callback.OnDismissed(this, dismissEvent);
			}
		}

		public override string ToString() => this.text.Text ?? string.Empty;

		public abstract class BaseCallback : Java.Lang.Object
		{
			public const int DismissEventSwipe = 0;
			public const int DismissEventAction = 1;
			public const int DismissEventTimeout = 2;
			public const int DismissEventManual = 3;
			public const int DismissEventConsecutive = 4;

			public virtual void OnDismissed(Snackbar? transientBottomBar, int e) { }
		}

		public class Callback : BaseCallback
		{
			public Callback() { }
		}

		public class SnackbarLayout : LinearLayout
		{
			public SnackbarLayout(global::Android.Content.Context context) : base(context) { }
		}
	}
}
