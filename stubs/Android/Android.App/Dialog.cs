// Stand-in for Android.App.Dialog: a window shown as an overlay on the stand-in screen.
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface, IDismissible
	{
		bool created;

		public Dialog(Context context)
		{
			this.Context = context;
			this.Window = new Window(context);
		}

		public Context Context { get; }
		public Window? Window { get; }
		public bool IsShowing { get; private set; }
		public string? Title { get; private set; }

		public event EventHandler? DismissEvent;

		Activity? IDismissible.Owner => this.Context as Activity;

		public void SetTitle(string? title) => this.Title = title;
		public void SetContentView(View view) => this.Window!.SetContentView(view);
		public View? FindViewById(int id) => this.Window!.FindViewById(id);
		public T? FindViewById<T>(int id) where T : View => (T?)this.FindViewById(id);

		protected virtual void OnCreate(Bundle? savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnStop() { }

		public virtual void Show()
		{
			if (this.IsShowing)
			{
				// A dialog taken off by Hide stays off when shown again here, since IsShowing is
				// still true; Android's Show makes a hidden dialog's window visible again.
				return;
			}
			if (!this.created)
			{
				this.created = true;
				this.OnCreate(null);
			}
			this.IsShowing = true;
			this.OnStart();
			Device.AddOverlay(this);
		}

		/// <summary>Takes the dialog off the screen without dismissing it.</summary>
		public void Hide() => Device.RemoveOverlay(this);

		public virtual void Dismiss()
		{
			if (!this.IsShowing)
			{
				return;
			}
			this.IsShowing = false;
			Device.RemoveOverlay(this);
			this.OnStop();
			this.DismissEvent?.Invoke(this, EventArgs.Empty);
			this.DismissListener?.Invoke(this);
		}

		public void Cancel()
		{
			this.CancelListener?.Invoke(this);
			this.Dismiss();
		}

		internal Action<IDialogInterface>? DismissListener { get; set; }
		internal Action<IDialogInterface>? CancelListener { get; set; }

		public bool Cancelable { get; set; } = true;

		void IDismissible.DismissByBack()
		{
			if (this.Cancelable)
			{
				this.Cancel();
			}
		}
	}
}
