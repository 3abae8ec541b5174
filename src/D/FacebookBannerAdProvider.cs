/*
 * Wraps an Audience Network banner view that uses the 50-high banner size, and forwards load
 * results from the listener to OnAdLoadCompleted.
 */
using Com.Facebook.Ads;
using Android.Content;
using Android.Views;

namespace Music.D;
public sealed class FacebookBannerAdProvider : ViewGroupAdProviderBase
{
	private readonly FacebookAdListener listener;

	public override ViewGroup AdView { get; }

	public FacebookBannerAdProvider(string id, Context context, string instanceSender) : base(instanceSender)
	{
		AdView adView = new AdView(context, id, AdSize.BannerHeight50);
		listener = new FacebookAdListener(this);
		listener.AdLoadResult += (s, e) => OnAdLoadCompleted(e);

		AdView = adView;
	}

	protected override void ReloadInternal()
	{
		AdView adView = (AdView)AdView;
		// The listener is attached through the load config on every reload rather than on the view
		// itself.
		AdView.IAdViewLoadConfig loadAdConfig = adView.BuildLoadAdConfig()
			.WithAdListener(listener)
			.Build();
		adView.LoadAd(loadAdConfig);
	}
}
