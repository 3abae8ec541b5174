// Stand-in for the compat helpers of AndroidX.Core.App / AndroidX.Core.Content: permissions, colors, drawables, share.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
		/// <summary>
		/// Always false in this stub, while AndroidX asks the activity, which can answer true after
		/// an earlier denial.
		/// </summary>
		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
	}

	public static class ShareCompat
	{
		/// <summary>Builds an ACTION_SEND intent and starts the system's share chooser with it.</summary>
		public class IntentBuilder : Java.Lang.Object
		{
			readonly Context context;
			readonly Intent intent = new(Intent.ActionSend);

			IntentBuilder(Context context) => this.context = context;

			public static IntentBuilder From(Context context) => new(context);

			public IntentBuilder SetType(string? mimeType)
			{
				this.intent.SetType(mimeType);
				return this;
			}

			public IntentBuilder SetSubject(string? subject)
			{
				this.intent.PutExtra(Intent.ExtraSubject, subject);
				return this;
			}

			public IntentBuilder SetText(string? text)
			{
				this.intent.PutExtra(Intent.ExtraText, text);
				return this;
			}

			public void StartChooser() => this.context.StartActivity(Intent.CreateChooser(this.intent, null));
		}
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
		public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
		public static Android.Graphics.Drawables.Drawable? GetDrawable(Context context, int id) => Android.Graphics.Drawables.Drawable.FromResource(context, id);
	}
}
