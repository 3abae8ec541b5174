/*
 * Shows AppLovin MAX interstitials through the shared full-screen base. The listener forwards load
 * results and closes to the base, and IsAvailable mirrors the SDK's ready flag. A successful show
 * pushes the next full-screen ad time forward.
 */
using Com.Applovin.Mediation.Ads;
using Com.Applovin.Mediation;
using System.Threading.Tasks;

namespace Music.D;
public class AppLovinInterstitialAdProvider : FullScreenAdProviderBase
{
	private readonly MaxInterstitialAd interstitialAd;

	public AppLovinInterstitialAdProvider(string adUnitId, string instanceSender) : base(instanceSender)
	{
		AppLovinAdListener adListener = new(this);
		adListener.AdClosed += (s, e) => OnAdClosed();
		adListener.AdLoadResult += (s, e) => OnAdLoadCompleted(e);

		// The ad is bound to the current activity when it is constructed, so CurrentActivity must
		// be non-null at that point.
		interstitialAd = new(adUnitId, App.Instance.CurrentActivity!);
		interstitialAd.SetListener(adListener);
	}

	public override bool IsAvailable => interstitialAd.IsReady;

	protected override async Task<AdResult> ShowInternal()
	{
		bool shown = await ShowAdActivityHelper(() =>
		{
			interstitialAd.ShowAd();

			return true;
		}, new[] { "com.applovin.adview.AppLovinFullscreenActivity" });

		if (shown)
		{
			await AdHelper.UpdateNextFullScreenAdShowTime_Save(AppSettingsData.Store.Instance.AppConfig.MinutesBetweenFullScreenAd);
			return AdResult.SomethingShown | AdResult.AdShownOrSubscribed;
		}

		return AdResult.NothingShown;
	}

	protected override void ReloadInternal()
	{
		interstitialAd.LoadAd();
	}
}
