/*
 * Shows Audience Network rewarded videos through the full-screen base. The private listener turns
 * the close callback into OnAdClosed and the completed callback into a reward. A reward sets
 * isRewarded and delays the next full-screen ad by the rewarded-ad interval, and ShowInternal
 * reads that flag after the show to decide whether to report AdShownOrSubscribed.
 */
using Com.Facebook.Ads;
using System;
using System.Threading.Tasks;

namespace Music.D;
public class FacebookRewardedAdProvider : FullScreenAdProviderBase
{
	private readonly RewardedVideoAd rewardedVideoAd;
	private readonly FacebookRewardedVideoAdListener listener;

	/// <summary>
	/// Cleared just before each show and set by the completion handler, so only a completion during
	/// that show counts.
	/// </summary>
	private bool isRewarded;

	public FacebookRewardedAdProvider(string adUnitId, string instanceSender) : base(instanceSender)
	{
		rewardedVideoAd = new RewardedVideoAd(App.Instance.AppContext!, adUnitId);
		listener = new FacebookRewardedVideoAdListener(this);
		listener.AdClosed += (s, e) => OnAdClosed();
		listener.AdLoadResult += (s, e) => OnAdLoadCompleted(e);
		listener.AdRewarded += async (s, e) =>
		{
			isRewarded = true;

			await AdHelper.UpdateNextFullScreenAdShowTime_Save(AppSettingsData.Store.Instance.AppConfig.MinutesBetweenRewardedAd);
		};
	}

	public override bool IsAvailable => rewardedVideoAd.IsAdLoaded && !rewardedVideoAd.IsAdInvalidated;

	protected override async Task<AdResult> ShowInternal()
	{
		// A non-null result from the base's ask step is returned as it is, and the video is not
		// shown.
		AdResult? resultNullable = await ShowRewardedAdAskOrNull();
		if (resultNullable != null)
		{
			return resultNullable.Value;
		}

		isRewarded = false;

		bool shown = await ShowAdActivityHelper(() =>
		{
			rewardedVideoAd.ShowAd();

			return true;
		}, new[] { "com.facebook.ads.RewardedVideoActivity" });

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
		RewardedVideoAd.IRewardedVideoLoadAdConfig loadAdConfig = rewardedVideoAd.BuildLoadAdConfig()
			.WithAdListener(listener)
			.Build();
		rewardedVideoAd.LoadAd(loadAdConfig);
	}

	private class FacebookRewardedVideoAdListener
						: FacebookAdListener, IRewardedVideoAdListener
	{
		public event EventHandler? AdClosed;
		public event EventHandler? AdRewarded;

		public FacebookRewardedVideoAdListener(AdProvider parent) : base(parent)
		{

		}

		public void OnRewardedVideoClosed()
		{
			Parent.LogEvent("Event", nameof(OnRewardedVideoClosed), false);

			AdClosed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Completion of the video is treated as the reward.
		/// </summary>
		public void OnRewardedVideoCompleted()
		{
			Parent.LogEvent("Event", nameof(OnRewardedVideoCompleted), false);

			AdRewarded?.Invoke(this, EventArgs.Empty);
		}
	}
}
