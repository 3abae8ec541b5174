// Stand-in for Android.Provider: the MediaStore audio table and the Settings actions and overlay permission.
using Android.Content;

namespace Android.Provider
{
	public static class MediaStore
	{
		public static class Audio
		{
			public static class Media
			{
				/// <summary>The audio files of the device's music folder, answered by <see cref="ContentResolver"/>.</summary>
				public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");

				public static class InterfaceConsts
				{
					public const string Id = "_id";
					public const string Data = "_data";
					public const string DisplayName = "_display_name";
					public const string Title = "title";
					public const string Artist = "artist";
					public const string Album = "album";
					public const string Duration = "duration";
				}
			}
		}
	}

	public static class Settings
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
		public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";

		/// <summary>Device setting: whether the user let the app draw over other apps (off on a fresh install).</summary>
		public static bool DrawOverlaysAllowed { get; set; }

		public static bool CanDrawOverlays(Context context) => DrawOverlaysAllowed;

		/// <summary>Device settings by name; a fresh device has none but its id.</summary>
		public static readonly Dictionary<string, string> Values = new() { [Secure.AndroidId] = "0123456789abcdef" };

		public static class System
		{
			public static string? GetString(ContentResolver resolver, string name) => Values.GetValueOrDefault(name);
		}

		public static class Secure
		{
			public const string AndroidId = "android_id";

			public static string? GetString(ContentResolver resolver, string name) => Values.GetValueOrDefault(name);
		}
	}
}
