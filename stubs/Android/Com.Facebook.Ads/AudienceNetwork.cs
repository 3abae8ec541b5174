// Stand-in for the Facebook Audience Network binding: it initialises, and every ad load answers "no fill".
using Android.Content;
using Android.OS;
using Android.Views;

namespace Com.Facebook.Ads
{
	public interface IAd : Java.Lang.IJavaObject
	{
	}

	public interface IAdListener : Java.Lang.IJavaObject
	{
		void OnError(IAd? ad, AdError? adError);
	}

	public interface IInterstitialAdListener : IAdListener
	{
	}

	public interface IRewardedVideoAdListener : IAdListener
	{
	}

	public interface INativeAdListener : IAdListener
	{
	}

	public sealed class AdError : Java.Lang.Object
	{
		internal static readonly AdError NoFill = new(1001, "No fill");

		AdError(int errorCode, string errorMessage)
		{
			this.ErrorCode = errorCode;
			this.ErrorMessage = errorMessage;
		}

		public int ErrorCode { get; }
		public string ErrorMessage { get; }
	}

	public sealed class AdSize : Java.Lang.Object
	{
		public static readonly AdSize BannerHeight50 = new();

		AdSize()
		{
		}
	}

	public static class AudienceNetworkAds
	{
		static bool initialized;

		public static bool IsInitialized(Context context) => initialized;

		public static IAudienceNetworkInitSettingsBuilder BuildInitSettings(Context context) => new InitSettingsBuilder();

		public interface IInitListener : Java.Lang.IJavaObject
		{
			void OnInitialized(IInitResult result);
		}

		public interface IInitResult : Java.Lang.IJavaObject
		{
			bool IsSuccess { get; }
			string Message { get; }
		}

		public interface IAudienceNetworkInitSettingsBuilder : Java.Lang.IJavaObject
		{
			IAudienceNetworkInitSettingsBuilder WithInitListener(IInitListener listener);
			void Initialize();
		}

		sealed class InitSettingsBuilder : Java.Lang.Object, IAudienceNetworkInitSettingsBuilder
		{
			IInitListener? listener;

			public IAudienceNetworkInitSettingsBuilder WithInitListener(IInitListener listener)
			{
				this.listener = listener;
				return this;
			}

			/// <summary>
			/// Always succeeds, posting a fixed successful result to the main looper without any
			/// network call; the real initialisation can report failure.
			/// </summary>
			public void Initialize() => new Handler(Looper.MainLooper).Post(() =>
			{
				initialized = true;
				this.listener?.OnInitialized(new InitResult());
			});
		}

		sealed class InitResult : Java.Lang.Object, IInitResult
		{
			public bool IsSuccess => true;
			public string Message => "Initialized";
		}
	}

	/// <summary>The load config of every ad type: it carries the listener, and loading it answers no fill.</summary>
	sealed class LoadAdConfig : Java.Lang.Object, AdView.IAdViewLoadConfig, AdView.IAdViewLoadConfigBuilder, InterstitialAd.IInterstitialLoadAdConfig,
		InterstitialAd.IInterstitialAdLoadConfigBuilder, RewardedVideoAd.IRewardedVideoLoadAdConfig, RewardedVideoAd.IRewardedVideoAdLoadConfigBuilder,
		NativeAdBase.INativeLoadAdConfig, NativeAdBase.INativeAdLoadConfigBuilder
	{
		readonly IAd ad;
		IAdListener? listener;

		public LoadAdConfig(IAd ad) => this.ad = ad;

		/// <summary>
		/// Every load reports the no-fill error on the main looper, whereas a real load can succeed
		/// and tell its listener the ad loaded.
		/// </summary>
		public void Load() => new Handler(Looper.MainLooper).Post(() => this.listener?.OnError(this.ad, AdError.NoFill));

		LoadAdConfig With(IAdListener listener)
		{
			this.listener = listener;
			return this;
		}

		public AdView.IAdViewLoadConfigBuilder WithAdListener(IAdListener listener) => this.With(listener);
		AdView.IAdViewLoadConfig AdView.IAdViewLoadConfigBuilder.Build() => this;
		public InterstitialAd.IInterstitialAdLoadConfigBuilder WithAdListener(IInterstitialAdListener listener) => this.With(listener);
		InterstitialAd.IInterstitialLoadAdConfig InterstitialAd.IInterstitialAdLoadConfigBuilder.Build() => this;
		public RewardedVideoAd.IRewardedVideoAdLoadConfigBuilder WithAdListener(IRewardedVideoAdListener listener) => this.With(listener);
		RewardedVideoAd.IRewardedVideoLoadAdConfig RewardedVideoAd.IRewardedVideoAdLoadConfigBuilder.Build() => this;
		public NativeAdBase.INativeAdLoadConfigBuilder WithAdListener(INativeAdListener listener) => this.With(listener);
		NativeAdBase.INativeLoadAdConfig NativeAdBase.INativeAdLoadConfigBuilder.Build() => this;
	}

	public class AdView : Android.Widget.FrameLayout, IAd
	{
		public AdView(Context context, string placementId, AdSize adSize) : base(context) { }

		public IAdViewLoadConfigBuilder BuildLoadAdConfig() => new LoadAdConfig(this);

		public void LoadAd(IAdViewLoadConfig config) => ((LoadAdConfig)config).Load();

		public interface IAdViewLoadConfig : Java.Lang.IJavaObject
		{
		}

		public interface IAdViewLoadConfigBuilder : Java.Lang.IJavaObject
		{
			IAdViewLoadConfigBuilder WithAdListener(IAdListener listener);
			IAdViewLoadConfig Build();
		}
	}

	/// <summary>A full-screen ad that never loads: it is not loaded, so a show does nothing.</summary>
	public class InterstitialAd : Java.Lang.Object, IAd
	{
		public InterstitialAd(Context context, string placementId) { }

		public bool IsAdLoaded => false;
		public bool IsAdInvalidated => false;

		public IInterstitialAdLoadConfigBuilder BuildLoadAdConfig() => new LoadAdConfig(this);

		public void LoadAd(IInterstitialLoadAdConfig config) => ((LoadAdConfig)config).Load();

		/// <summary>
		/// Always returns false and shows nothing, because nothing loads; the real ShowAd displays
		/// a loaded ad.
		/// </summary>
		public bool ShowAd() => false;

		public interface IInterstitialLoadAdConfig : Java.Lang.IJavaObject
		{
		}

		public interface IInterstitialAdLoadConfigBuilder : Java.Lang.IJavaObject
		{
			IInterstitialAdLoadConfigBuilder WithAdListener(IInterstitialAdListener listener);
			IInterstitialLoadAdConfig Build();
		}
	}

	public class RewardedVideoAd : Java.Lang.Object, IAd
	{
		public RewardedVideoAd(Context context, string placementId) { }

		public bool IsAdLoaded => false;
		public bool IsAdInvalidated => false;

		public IRewardedVideoAdLoadConfigBuilder BuildLoadAdConfig() => new LoadAdConfig(this);

		public void LoadAd(IRewardedVideoLoadAdConfig config) => ((LoadAdConfig)config).Load();

		/// <summary>
		/// As with interstitials, nothing loads, so this always returns false and shows nothing,
		/// unlike a real loaded rewarded video.
		/// </summary>
		public bool ShowAd() => false;

		public interface IRewardedVideoLoadAdConfig : Java.Lang.IJavaObject
		{
		}

		public interface IRewardedVideoAdLoadConfigBuilder : Java.Lang.IJavaObject
		{
			IRewardedVideoAdLoadConfigBuilder WithAdListener(IRewardedVideoAdListener listener);
			IRewardedVideoLoadAdConfig Build();
		}
	}

	public abstract class NativeAdBase : Java.Lang.Object, IAd
	{
		public bool IsAdLoaded => false;
		public bool IsAdInvalidated => false;

		public INativeAdLoadConfigBuilder BuildLoadAdConfig() => new LoadAdConfig(this);

		public void LoadAd(INativeLoadAdConfig config) => ((LoadAdConfig)config).Load();

		public void UnregisterView() { }

		public interface INativeLoadAdConfig : Java.Lang.IJavaObject
		{
		}

		public interface INativeAdLoadConfigBuilder : Java.Lang.IJavaObject
		{
			INativeAdLoadConfigBuilder WithAdListener(INativeAdListener listener);
			INativeLoadAdConfig Build();
		}
	}

	/// <summary>A native ad; it never loads, so its content stays empty.</summary>
	public class NativeAd : NativeAdBase
	{
		public NativeAd(Context context, string placementId) { }

		/// <summary>
		/// Nothing sets these, so they stay null, false or 0, whereas the real ad fills them after
		/// a successful load.
		/// </summary>
		public string? AdvertiserName { get; }
		public string? AdHeadline { get; }
		public string? AdSocialContext { get; }
		public string? AdBodyText { get; }
		public string? AdUntrimmedBodyText { get; }
		public string? AdLinkDescription { get; }
		public string? AdCallToAction { get; }
		public bool HasCallToAction { get; }
		public string? AdTranslation { get; }
		public string? AdChoicesText { get; }
		public string? AdChoicesLinkUrl { get; }
		public string? AdChoicesImageUrl { get; }
		public string? PromotedTranslation { get; }
		public string? SponsoredTranslation { get; }
		public float AspectRatio { get; }
		public Java.Lang.Object? AdStarRating { get; }
		public Java.Lang.Object? AdViewAttributes { get; }
		public bool IsNativeConfigEnabled { get; }
		public Java.Lang.Object? AdIcon { get; }
		public Java.Lang.Object? AdCoverImage { get; }
		public Java.Lang.Object? AdChoicesIcon { get; }

		/// <summary>
		/// Registers nothing, so the views get no click handling, unlike the real method.
		/// </summary>
		public void RegisterViewForInteraction(View view, MediaView mediaView, IList<View> clickViews) { }
	}

	public class MediaView : Android.Widget.FrameLayout
	{
		public MediaView(Context context) : base(context) { }
	}
}
