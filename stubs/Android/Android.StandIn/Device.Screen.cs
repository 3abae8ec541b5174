// Stand-in for the phone's screen: the options menu of the current activity and the messages (toasts, snackbars) shown.
using Android.App;
using Android.Views;

namespace Android.StandIn
{
	public static partial class Device
	{
		static readonly List<string> messages = new();
		static readonly List<Exception> errors = new();

		/// <summary>Exceptions that escaped a message of the main thread (on a phone they would end the app), oldest first.</summary>
		public static IReadOnlyList<Exception> Errors
		{
			get
			{
				lock (errors)
				{
					return errors.ToList();
				}
			}
		}

		internal static void AddError(Exception e)
		{
			Console.Error.WriteLine($"Uncaught exception on the main thread: {e}");
			lock (errors)
			{
				errors.Add(e);
			}
		}

		/// <summary>Texts of the toasts and snackbars shown so far, oldest first.</summary>
		public static IReadOnlyList<string> Messages
		{
			get
			{
				lock (messages)
				{
					return messages.ToList();
				}
			}
		}

		internal static void AddMessage(string? text)
		{
			lock (messages)
			{
				messages.Add(text ?? string.Empty);
			}
		}

		/// <summary>The notifications the app has posted and not cancelled, by id.</summary>
		public static IReadOnlyList<(int Id, Notification Notification)> Notifications => new NotificationManager().GetActiveNotifications();

		/// <summary>The current activity's options menu: toolbar actions and overflow items.</summary>
		public static MenuBuilder? OptionsMenu => Invoke(() => stack.LastOrDefault(a => !a.IsFinishing)?.OptionsMenu);

		/// <summary>Taps a menu item (options menu, popup, action mode, context menu).</summary>
		public static void SelectMenuItem(IMenuItem item) => Do(() => ((MenuItemImpl)item).Menu.PerformIdentifierAction(item));

		/// <summary>Taps the toolbar's Up arrow: the activity gets the android.R.id.home item.</summary>
		public static void Up() => Do(() =>
		{
			var activity = stack.LastOrDefault(a => !a.IsFinishing);
			activity?.OnOptionsItemSelected(new MenuItemImpl(new MenuBuilder(activity), Android.Resource.Id.Home));
		});

		static partial void OnResumed(Activity activity)
		{
			if (!activity.MenuRequested)
			{
				activity.MenuRequested = true;
				Main.Post(activity.CreateOptionsMenu);
			}
		}
	}
}
