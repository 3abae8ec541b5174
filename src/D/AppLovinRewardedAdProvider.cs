/*
 * Shows AppLovin MAX rewarded ads through the full-screen base and tracks whether the reward
 * callback fired during the show. ShowInternal first runs the base's ask step, then clears the
 * reward flag and shows the ad. It reports AdShownOrSubscribed only if the flag was set by the
 * time the show returns.
 */
using Com.Applovin.Mediation.Ads;
using System;
using System.Threading.Tasks;
using Com.Applovin.Mediation;

namespace Music.D;
public class AppLovinRewardedAdProvider : FullScreenAdProviderBase
{
	private readonly MaxRewardedAd rewardedAd;

	/// <summary>
	/// Set by the AdRewarded handler and read after the show returns. It is reset before each show
	/// so that an earlier reward is not counted again.
	/// </summary>
	private bool isRewarded;

	public AppLovinRewardedAdProvider(string adUnitId, string instanceSender) : base(instanceSender)
	{
		AppLovinRewardedAdListener adListener = new(this);
		adListener.AdClosed += (s, e) => OnAdClosed();
		adListener.AdLoadResult += (s, e) => OnAdLoadCompleted(e);
		// A reward also delays the next full-screen ad by the rewarded-ad interval. The flag is
		// set before that save is awaited.
		adListener.AdRewarded += async (s, e) =>
		{
			isRewarded = true;
			await AdHelper.UpdateNextFullScreenAdShowTime_Save(AppSettingsData.Store.Instance.AppConfig.MinutesBetweenRewardedAd);
		};

		rewardedAd = MaxRewardedAd.GetInstance(adUnitId, App.Instance.CurrentActivity!);
		rewardedAd.SetListener(adListener);
	}

	public override bool IsAvailable => rewardedAd.IsReady;

	protected override async Task<AdResult> ShowInternal()
	{
		AdResult? resultNullable = await ShowRewardedAdAskOrNull();
		if (resultNullable != null)
		{
			return resultNullable.Value;
		}

		isRewarded = false;

		bool shown = await ShowAdActivityHelper(() =>
		{
			rewardedAd.ShowAd();

			return true;
		}, new[] { "com.applovin.adview.AppLovinFullscreenActivity" });

		if (shown)
		{
			if (isRewarded)
			{
				Logger.ShowDebugMessageBox("Reward");

				return AdResult.SomethingShown | AdResult.AdShownOrSubscribed;
			}

			Logger.ShowDebugMessageBox("NoReward");

			return AdResult.SomethingShown;
		}

		return AdResult.SomethingShown;
	}

	protected override void ReloadInternal()
	{
		rewardedAd.LoadAd();
	}

	public class AppLovinRewardedAdListener : AppLovinAdListener, IMaxRewardedAdListener
	{
		public AppLovinRewardedAdListener(AppLovinRewardedAdProvider parent) : base(parent)
		{
		}

		public event EventHandler? AdRewarded;

		public void OnUserRewarded(IMaxAd? p0, IMaxReward? p1)
		{
			Parent.LogEvent("Event", nameof(OnUserRewarded), false);

			AdRewarded?.Invoke(this, EventArgs.Empty);
		}
	}
}
