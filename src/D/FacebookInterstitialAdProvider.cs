/*
 * Shows Audience Network interstitials through the full-screen base. A private listener subclass
 * adds dismissal, which becomes OnAdClosed, to the shared load handling. The ad counts as
 * available only when it is loaded and not invalidated, and a successful show pushes back the next
 * full-screen ad time.
 */
using Com.Facebook.Ads;
using System;
using System.Threading.Tasks;

namespace Music.D;
public class FacebookInterstitialAdProvider : FullScreenAdProviderBase
{
	private readonly InterstitialAd interstitialAd;
	private readonly FacebookInterstitialAdListener listener;

	public FacebookInterstitialAdProvider(string adUnitId, string instanceSender) : base(instanceSender)
	{
		// Built with the application context, so construction does not depend on a current
		// activity.
		interstitialAd = new InterstitialAd(App.Instance.AppContext!, adUnitId);
		listener = new FacebookInterstitialAdListener(this);
		listener.AdClosed += (s, e) => OnAdClosed();
		listener.AdLoadResult += (s, e) => OnAdLoadCompleted(e);
	}

	public override bool IsAvailable => interstitialAd.IsAdLoaded && !interstitialAd.IsAdInvalidated;

	protected override async Task<AdResult> ShowInternal()
	{
		bool shown = await ShowAdActivityHelper(() =>
		{
			interstitialAd.ShowAd();

			return true;
		}, new[] { "com.facebook.ads.interstitial.InterstitialAdActivity" });

		if (shown)
		{
			await AdHelper.UpdateNextFullScreenAdShowTime_Save(AppSettingsData.Store.Instance.AppConfig.MinutesBetweenFullScreenAd);
			return AdResult.SomethingShown | AdResult.AdShownOrSubscribed;
		}

		return AdResult.NothingShown;
	}

	protected override void ReloadInternal()
	{
		// The listener is passed in each load config, so every reload reports back to the same
		// listener.
		InterstitialAd.IInterstitialLoadAdConfig loadAdConfig = interstitialAd.BuildLoadAdConfig()
			.WithAdListener(listener)
			.Build();
		interstitialAd.LoadAd(loadAdConfig);
	}

	/// <summary>
	/// Extends the shared listener with interstitial callbacks. Only dismissal raises an event,
	/// while display is just logged.
	/// </summary>
	private class FacebookInterstitialAdListener
						: FacebookAdListener, IInterstitialAdListener
	{
		public event EventHandler? AdClosed;

		public FacebookInterstitialAdListener(AdProvider parent) : base(parent)
		{

		}

		public void OnInterstitialDismissed(IAd? p0)
		{
			Parent.LogEvent("Event", nameof(OnInterstitialDismissed), false);
			AdClosed?.Invoke(this, EventArgs.Empty);
		}

		public void OnInterstitialDisplayed(IAd? p0)
		{
			Parent.LogEvent("Event", nameof(OnInterstitialDisplayed));
		}
	}
}
