// Stand-in for the Android root namespace: Manifest.Permission and the framework's android.R.id values.
namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string ReadMediaAudio = "android.permission.READ_MEDIA_AUDIO";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
		}
	}

	public static class Resource
	{
		public static class Id
		{
			public const int Content = 16908290;
			public const int Message = 16908299;
			public const int Title = 16908310;
			public const int Button1 = 16908313;
			public const int Button2 = 16908314;
			public const int Button3 = 16908315;
			public const int Home = 16908332;
		}
	}
}
