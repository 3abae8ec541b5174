using Android.Content;
using Java.Lang;
using Com.Applovin.Sdk;
using Object = Java.Lang.Object;

namespace Music.D;
public class AppLovinInitListener : Object, AppLovinSdk.ISdkInitializationListener
{
	private static bool initialized;

	public static void InitializeAppLovinIfNeeded(Context context)
	{
		// A static flag makes initialization run once per process; it is set before the SDK call,
		// so a failed initialization is never retried.
		if (initialized)
		{
			return;
		}

		initialized = true;

		AppLovinSdkInitializationConfiguration initConfig = AppLovinSdkInitializationConfiguration.Builder(AppSettingsData.Store.Instance.AppConfig.AppLovinSdkKey, context!)
			.SetMediationProvider("max")
			.SetExceptionHandlerEnabled(false) // By default, AppLovin will catch runtime exceptions and log them to their own servers. Pass in a boolean value to disable.
			.Build();

		AppLovinSdk.GetInstance(App.Instance.AppContext).Initialize(initConfig, new AppLovinInitListener());
	}

	/// <summary>
	/// The configuration is not inspected; the callback only logs that initialization finished.
	/// </summary>
	public void OnSdkInitialized(IAppLovinSdkConfiguration a)
	{
		Logger.LogDebug_Silence(nameof(AppLovinInitListener), nameof(OnSdkInitialized));
	}
}
