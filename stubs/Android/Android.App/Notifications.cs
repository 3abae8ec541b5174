// Stand-in for Android.App notifications: NotificationManager keeps what is posted, as the device's notification shade.
using System.Runtime.CompilerServices;
using Android.Content;

namespace Android.App
{
	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
	}

	public enum NotificationVisibility
	{
		Secret = -1,
		Private = 0,
		Public = 1,
	}

	public sealed class Notification : Java.Lang.Object
	{
		public const string ExtraTitle = "android.title";
		public const string ExtraText = "android.text";

		internal Notification(Android.OS.Bundle extras, Action[] actions, PendingIntent? contentIntent, Android.Graphics.Bitmap? largeIcon)
		{
			this.Extras = extras;
			this.Actions = actions;
			this.ContentIntent = contentIntent;
			this.LargeIcon = largeIcon;
		}

		public Android.OS.Bundle Extras { get; }
		public Action[] Actions { get; }
		public PendingIntent? ContentIntent { get; }
		public Android.Graphics.Bitmap? LargeIcon { get; }

		public sealed class Action : Java.Lang.Object
		{
			internal Action(string? title, PendingIntent? intent)
			{
				this.Title = title;
				this.ActionIntent = intent;
			}

			public string? Title { get; }
			public PendingIntent? ActionIntent { get; }
		}
	}

	public sealed class NotificationChannel : Java.Lang.Object
	{
		/// <summary>
		/// Name and importance are dropped here, unlike Android, whose channel keeps them and
		/// returns them as Name and Importance.
		/// </summary>
		public NotificationChannel(string id, string? name, NotificationImportance importance) => this.Id = id;

		public string Id { get; }
		public NotificationVisibility LockscreenVisibility { get; set; }

		public void SetShowBadge(bool showBadge) { }
	}

	/// <summary>The device's notification shade: what the app posts stays until cancelled; the device reads it through <see cref="GetActiveNotifications"/>.</summary>
	public sealed class NotificationManager : Java.Lang.Object
	{
		static readonly Dictionary<string, NotificationChannel> channels = new();
		static readonly SortedDictionary<int, Notification> active = new();

		[ModuleInitializer]
		internal static void Register() => Context.SystemServices[Context.NotificationService] = c => new NotificationManager();

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (channels)
			{
				// A second channel with a known id is ignored here, while Android updates the
				// existing channel's name and description.
				channels.TryAdd(channel.Id, channel);
			}
		}

		public NotificationChannel? GetNotificationChannel(string channelId)
		{
			lock (channels)
			{
				return channels.GetValueOrDefault(channelId);
			}
		}

		public void Notify(int id, Notification notification)
		{
			lock (active)
			{
				active[id] = notification;
			}
		}

		public void Cancel(int id)
		{
			lock (active)
			{
				active.Remove(id);
			}
		}

		public (int Id, Notification Notification)[] GetActiveNotifications()
		{
			lock (active)
			{
				return active.Select(n => (n.Key, n.Value)).ToArray();
			}
		}
	}
}
