// Stand-in for AndroidX.AppCompat.App: AppCompatActivity with its action bar and action modes, AlertDialog, AppCompatDialogFragment.
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Widget;
using ActionMode = AndroidX.AppCompat.View.ActionMode;


namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		ActionBar? actionBar;

		public AppCompatActivity() { }
		protected AppCompatActivity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public ActionBar? SupportActionBar => this.actionBar ??= new ActionBar(this, null);

		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar? toolbar)
		{
			this.actionBar = new ActionBar(this, toolbar);
			this.OnTitleChanged();
		}

		internal override void OnTitleChanged()
		{
			if (this.actionBar?.Toolbar is { } toolbar)
			{
				toolbar.Title = this.Title;
			}
		}

		/// <summary>Starts an action mode over the toolbar; null if the callback declines it.</summary>
		public ActionMode? StartSupportActionMode(ActionMode.ICallback callback)
		{
			var mode = new ActionMode(this, callback);
			if (!callback.OnCreateActionMode(mode, mode.Menu))
			{
				return null;
			}
			callback.OnPrepareActionMode(mode, mode.Menu);
			Device.AddOverlay(mode);
			this.OnSupportActionModeStarted(mode);
			return mode;
		}

		public virtual void OnSupportActionModeStarted(ActionMode mode) { }
		public virtual void OnSupportActionModeFinished(ActionMode mode) { }
	}

	/// <summary>The action bar: the activity's title and Up button, shown in the toolbar when one is set.</summary>
	public class ActionBar : Java.Lang.Object
	{
		readonly Android.App.Activity activity;

		internal ActionBar(Android.App.Activity activity, AndroidX.AppCompat.Widget.Toolbar? toolbar)
		{
			this.activity = activity;
			this.Toolbar = toolbar;
		}

		internal AndroidX.AppCompat.Widget.Toolbar? Toolbar { get; }
		public bool DisplayHomeAsUp { get; private set; }
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => this.DisplayHomeAsUp = showHomeAsUp;
		/// <summary>
		/// Ignores its argument; AppCompat's ActionBar records it as a display option.
		/// </summary>
		public void SetDisplayShowHomeEnabled(bool showHome) { }
	}

	public class AppCompatDialog : Android.App.Dialog
	{
		public AppCompatDialog(Context context) : base(context) { }
		/// <summary>
		/// The theme is ignored here, while AppCompat applies it to the dialog.
		/// </summary>
		public AppCompatDialog(Context context, int theme) : base(context) { }
	}

	/// <summary>A dialog of title, message or custom view, and up to three buttons (android.R.id.button1..3).</summary>
	public class AlertDialog : AppCompatDialog
	{
		readonly Builder builder;

		AlertDialog(Builder builder) : base(builder.Context)
		{
			this.builder = builder;
			this.Cancelable = builder.Cancelable;
			this.SetTitle(builder.TitleText);
		}

		protected override void OnCreate(Bundle? savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var layout = new LinearLayout(this.Context) { Orientation = Orientation.Vertical };
			if (this.builder.TitleText != null)
			{
				layout.AddView(new TextView(this.Context) { Id = Android.Resource.Id.Title, Text = this.builder.TitleText });
			}
			if (this.builder.MessageText != null)
			{
				layout.AddView(new TextView(this.Context) { Id = Android.Resource.Id.Message, Text = this.builder.MessageText });
			}
			if (this.builder.CustomView != null)
			{
				layout.AddView(this.builder.CustomView);
			}
			foreach (var (id, text, handler) in this.builder.Buttons)
			{
				var button = new Button(this.Context) { Id = id, Text = text };
				button.Click += (s, e) =>
				{
					handler?.Invoke(this, new DialogClickEventArgs(id == Android.Resource.Id.Button1 ? -1 : id == Android.Resource.Id.Button2 ? -2 : -3));
					this.Dismiss();
				};
				layout.AddView(button);
			}
			this.SetContentView(layout);
		}

		public class Builder : Java.Lang.Object
		{
			internal readonly List<(int Id, string Text, EventHandler<DialogClickEventArgs>? Handler)> Buttons = new();

			public Builder(Context context) => this.Context = context;

			public Context Context { get; }
			internal string? TitleText { get; private set; }
			internal string? MessageText { get; private set; }
			internal global::Android.Views.View? CustomView { get; private set; }
			internal bool Cancelable { get; private set; } = true;

			public Builder SetCancelable(bool cancelable)
			{
				this.Cancelable = cancelable;
				return this;
			}

			public Builder SetTitle(string? title)
			{
				this.TitleText = title;
				return this;
			}

			public Builder SetMessage(string? message)
			{
				this.MessageText = message;
				return this;
			}

			public Builder SetView(global::Android.Views.View? view)
			{
				this.CustomView = view;
				return this;
			}

			Builder SetButton(int id, string? text, EventHandler<DialogClickEventArgs>? handler)
			{
				this.Buttons.RemoveAll(b => b.Id == id);
				this.Buttons.Add((id, text ?? string.Empty, handler));
				this.Buttons.Sort((a, b) => a.Id.CompareTo(b.Id));
				return this;
			}

			public Builder SetPositiveButton(string? text, EventHandler<DialogClickEventArgs>? handler) => this.SetButton(Android.Resource.Id.Button1, text, handler);
			public Builder SetNegativeButton(string? text, EventHandler<DialogClickEventArgs>? handler) => this.SetButton(Android.Resource.Id.Button2, text, handler);
			public Builder SetNeutralButton(string? text, EventHandler<DialogClickEventArgs>? handler) => this.SetButton(Android.Resource.Id.Button3, text, handler);

			public AlertDialog Create() => new(this);
		}
	}

	public class AppCompatDialogFragment : AndroidX.Fragment.App.DialogFragment
	{
		public AppCompatDialogFragment() { }

		public override Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState) => new AppCompatDialog(this.RequireContext());
	}
}
