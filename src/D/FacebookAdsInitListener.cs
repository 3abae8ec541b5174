/*
 * Starts Audience Network initialization, skipping it when the SDK already reports itself
 * initialized for the context. When initialization completes it logs the SDK's result message.
 */
using Java.Lang;
using Android.Content;
using Com.Facebook.Ads;
using Application = Android.App.Application;
using Environment = System.Environment;
using Object = Java.Lang.Object;

namespace Music.D;
public class FacebookAdsInitListener : Object, AudienceNetworkAds.IInitListener
{
	public static void InitializeFacebookIfNeeded(Context context)
	{
		bool init = AudienceNetworkAds.IsInitialized(context);
		if (init)
		{
			return;
		}

		AudienceNetworkAds.BuildInitSettings(context)
			.WithInitListener(new FacebookAdsInitListener())
			.Initialize();
	}

	public void OnInitialized(AudienceNetworkAds.IInitResult p0)
	{
		Logger.LogDebug_Silence(nameof(FacebookAdsInitListener), $"{nameof(OnInitialized)} {p0.Message}");
	}
}
