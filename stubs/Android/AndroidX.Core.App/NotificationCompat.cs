// Stand-in for AndroidX NotificationCompat (core and media): builders of the notifications the app posts.
using Android.Content;

namespace AndroidX.Core.App
{
	public static class NotificationCompat
	{
		public abstract class Style : Java.Lang.Object
		{
		}

		public sealed class Action : Java.Lang.Object
		{
			Action(string? title, Android.App.PendingIntent? intent)
			{
				this.Title = title;
				this.ActionIntent = intent;
			}

			internal string? Title { get; }
			internal Android.App.PendingIntent? ActionIntent { get; }

			public sealed class Builder : Java.Lang.Object
			{
				readonly string? title;
				readonly Android.App.PendingIntent? intent;

				public Builder(int icon, string? title, Android.App.PendingIntent? intent)
				{
					this.title = title;
					this.intent = intent;
				}

				public Action Build() => new(this.title, this.intent);
			}
		}

		public sealed class Builder : Java.Lang.Object
		{
			string? title, text;
			Android.App.PendingIntent? contentIntent;
			Android.Graphics.Bitmap? largeIcon;

			/// <summary>
			/// The context and channel id are ignored in this stub, while the AndroidX builder
			/// keeps the channel id for the notification it builds.
			/// </summary>
			public Builder(Context context, string channelId) { }

			public IList<Action> MActions { get; } = new List<Action>();

			/// <summary>
			/// These five setters drop their arguments here, while AndroidX applies each to the
			/// notification; only title, text, content intent, large icon and actions reach Build.
			/// </summary>
			public Builder SetStyle(Style? style) => this;
			public Builder SetShowWhen(bool show) => this;
			public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
			public Builder SetVisibility(int visibility) => this;
			public Builder SetSmallIcon(int icon) => this;

			public Builder SetContentIntent(Android.App.PendingIntent? intent)
			{
				this.contentIntent = intent;
				return this;
			}

			public Builder SetContentTitle(string? title)
			{
				this.title = title;
				return this;
			}

			public Builder SetContentText(string? text)
			{
				this.text = text;
				return this;
			}

			public Builder SetLargeIcon(Android.Graphics.Bitmap? icon)
			{
				this.largeIcon = icon;
				return this;
			}

			public Builder AddAction(Action action)
			{
				this.MActions.Add(action);
				return this;
			}

			public Android.App.Notification Build()
			{
				var extras = new Android.OS.Bundle();
				extras.PutString(Android.App.Notification.ExtraTitle, this.title);
				extras.PutString(Android.App.Notification.ExtraText, this.text);
				return new(extras, this.MActions.Select(a => new Android.App.Notification.Action(a.Title, a.ActionIntent)).ToArray(), this.contentIntent, this.largeIcon);
			}
		}
	}
}

namespace AndroidX.Media.App
{
	public static class NotificationCompat
	{
		public sealed class MediaStyle : AndroidX.Core.App.NotificationCompat.Style
		{
			public MediaStyle SetMediaSession(Android.Support.V4.Media.Session.MediaSessionCompat.Token? token) => this;
			public MediaStyle SetShowActionsInCompactView(params int[] actions) => this;
		}
	}
}
