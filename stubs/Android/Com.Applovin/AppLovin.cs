// Stand-in for the AppLovin MAX SDK binding: it initialises, and every ad request answers "no fill".
using Android.App;
using Android.Content;
using Android.OS;
using Com.Applovin.Mediation;

namespace Com.Applovin.Sdk
{
	public interface IAppLovinSdkConfiguration : Java.Lang.IJavaObject
	{
	}

	public sealed class AppLovinSdkInitializationConfiguration : Java.Lang.Object
	{
		AppLovinSdkInitializationConfiguration()
		{
		}

		/// <summary>
		/// Ignores the SDK key and context, and the builder's setters ignore their values, whereas
		/// the real builder keeps them for initialisation.
		/// </summary>
		public static ConfigurationBuilder Builder(string sdkKey, Context context) => new();

		public sealed class ConfigurationBuilder : Java.Lang.Object
		{
			public ConfigurationBuilder SetMediationProvider(string mediationProvider) => this;
			public ConfigurationBuilder SetExceptionHandlerEnabled(bool enabled) => this;
			public AppLovinSdkInitializationConfiguration Build() => new();
		}
	}

	public sealed class AppLovinSdk : Java.Lang.Object
	{
		static readonly AppLovinSdk instance = new();

		AppLovinSdk()
		{
		}

		public static AppLovinSdk GetInstance(Context context) => instance;

		/// <summary>
		/// Ignores the configuration and posts success to the listener on the main looper with an
		/// empty configuration, whereas the real SDK initialises against its servers before
		/// answering.
		/// </summary>
		public void Initialize(AppLovinSdkInitializationConfiguration configuration, ISdkInitializationListener listener) =>
			new Handler(Looper.MainLooper).Post(() => listener.OnSdkInitialized(new Configuration()));

		public interface ISdkInitializationListener : Java.Lang.IJavaObject
		{
			void OnSdkInitialized(IAppLovinSdkConfiguration configuration);
		}

		sealed class Configuration : Java.Lang.Object, IAppLovinSdkConfiguration
		{
		}
	}
}

namespace Com.Applovin.Mediation
{
	public interface IMaxAd : Java.Lang.IJavaObject
	{
	}

	public interface IMaxReward : Java.Lang.IJavaObject
	{
	}

	public interface IMaxError : Java.Lang.IJavaObject
	{
		int Code { get; }
		string Message { get; }
	}

	public interface IMaxAdListener : Java.Lang.IJavaObject
	{
		void OnAdLoadFailed(string adUnitId, IMaxError error);
		void OnAdDisplayFailed(IMaxAd? ad, IMaxError error);
	}

	public interface IMaxAdViewAdListener : IMaxAdListener
	{
	}

	public interface IMaxRewardedAdListener : IMaxAdListener
	{
	}

	/// <summary>What the SDK answers: no ad to show (NO_FILL), or a show of an ad that never loaded.</summary>
	sealed class MaxError : Java.Lang.Object, IMaxError
	{
		MaxError(int code, string message)
		{
			this.Code = code;
			this.Message = message;
		}

		public int Code { get; }
		public string Message { get; }

		internal static readonly MaxError NoFill = new(204, "No Fill");
		internal static readonly MaxError NotReady = new(-24, "Attempting to show ad that is not ready");
	}
}

namespace Com.Applovin.Mediation.Ads
{
	public class MaxAdView : Android.Widget.FrameLayout
	{
		readonly NoFillAd ad;

		public MaxAdView(string adUnitId, Context context) : base(context) => this.ad = new NoFillAd(adUnitId);

		public void SetListener(IMaxAdViewAdListener? listener) => this.ad.Listener = listener;

		public void LoadAd() => this.ad.LoadAd();
	}

	public sealed class MaxInterstitialAd : Java.Lang.Object
	{
		readonly NoFillAd ad;

		public MaxInterstitialAd(string adUnitId, Activity activity) => this.ad = new NoFillAd(adUnitId);

		/// <summary>
		/// Always false, because a load here never succeeds; in the real SDK it turns true once an
		/// ad has loaded.
		/// </summary>
		public bool IsReady => false;

		public void SetListener(IMaxAdListener? listener) => this.ad.Listener = listener;
		public void LoadAd() => this.ad.LoadAd();
		public void ShowAd() => this.ad.ShowAd();
	}

	public sealed class MaxRewardedAd : Java.Lang.Object
	{
		static readonly Dictionary<string, MaxRewardedAd> instances = new();
		readonly NoFillAd ad;

		MaxRewardedAd(string adUnitId) => this.ad = new NoFillAd(adUnitId);

		public bool IsReady => false;

		public static MaxRewardedAd GetInstance(string adUnitId, Activity activity)
		{
			lock (instances)
			{
				return instances.TryGetValue(adUnitId, out var ad) ? ad : instances[adUnitId] = new MaxRewardedAd(adUnitId);
			}
		}

		public void SetListener(IMaxRewardedAdListener? listener) => this.ad.Listener = listener;
		public void LoadAd() => this.ad.LoadAd();
		public void ShowAd() => this.ad.ShowAd();
	}

	/// <summary>An ad unit with nothing to show: loading answers NO_FILL, so it never gets ready and a show fails.</summary>
	sealed class NoFillAd
	{
		readonly Handler main = new(Looper.MainLooper);
		readonly string adUnitId;

		public NoFillAd(string adUnitId) => this.adUnitId = adUnitId;

		public IMaxAdListener? Listener { get; set; }

		/// <summary>
		/// Every load fails with the no-fill error on the main looper, whereas a real load can
		/// deliver an ad.
		/// </summary>
		public void LoadAd() => this.main.Post(() => this.Listener?.OnAdLoadFailed(this.adUnitId, MaxError.NoFill));

		public void ShowAd() => this.main.Post(() => this.Listener?.OnAdDisplayFailed(null, MaxError.NotReady));
	}
}
