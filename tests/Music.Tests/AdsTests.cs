/*
 * Tests how the app gates ads on the shared booted app: the banner rotation order, the wait
 * between full-screen ads, no ads for subscribers or pre-release devices, and the purchase route
 * from the rewarded-ad prompt; it also checks song sharing. Settings is the app's settings store
 * singleton, and every value a test changes in it is put back in a finally block.
 */
using System.Reflection;
using Android.BillingClient.Api;
using Android.Views;
using Com.Applovin.Mediation.Ads;
using Music.D;
using Xunit;
using Phone = Android.StandIn.Device;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class AdsTests(AppFixture app)
{
    readonly AppFixture app = app.Baseline();

    static AppSettingsData Settings => AppSettingsData.Store.Instance;

    /// <summary>
    /// Builds a new AndroidAdLauncher inside Phone.Invoke on every call and returns the result it
    /// reports.
    /// </summary>
    static Task<AdResult> AskForInterstitial() => Phone.Invoke(() => new AndroidAdLauncher().ShowInterstitialAd());

    [Fact]
    public void BannerIsCreatedInTheConfigsProviderOrderAndStaysEmptyOnNoFill()
    {
        var screen = app.Home("Hot music");

        // The rotation tried AppLovin, then Facebook; neither filled, so the first provider's empty view stays.
        Assert.True(Phone.WaitUntil(() => Phone.Invoke(() =>
            Phone.CurrentActivity!.FindViewById<ViewGroup>(Resource.Id.mainAdViewHolder)!.GetChildAt(0) is ViewGroup rotation &&
            rotation.GetChildAt(0) is MaxAdView)));
        // Carriage returns are removed so the check works with either line ending; #fab directly
        // after the holder means nothing visible was put inside it.
        Assert.Contains("#mainAdViewHolder FrameLayout\n  #fab", screen.Replace("\r", string.Empty));
    }

    [Fact]
    public async Task FullScreenAdIsAskedForOnlyAfterTheMinutesBetweenAds()
    {
        // Zero ticks puts the next show time in the past, so the first request is past the time
        // limit and, with nothing loaded, reports MoreThanTimeLimitButNotLoaded.
        Settings.NextFullScreenAdShowTimeUtcTicks = 0;
        try
        {
            Assert.Equal(AdResult.NothingShown | AdResult.MoreThanTimeLimitButNotLoaded, await AskForInterstitial());

            // Moves the next show time forward by the config's minutes, after which the quota
            // check gives QuotaNotExpired and the launcher returns plain NothingShown.
            await AdHelper.UpdateNextFullScreenAdShowTime_Save(Settings.AppConfig.MinutesBetweenFullScreenAd);
            Assert.False(AdHelper.ShouldShowAd_Subscriber_PreRelease_QuotaExpiration(out var reason));
            Assert.Equal("QuotaNotExpired", reason);
            Assert.Equal(AdResult.NothingShown, await AskForInterstitial());
        }
        finally
        {
            Settings.NextFullScreenAdShowTimeUtcTicks = 0;
        }
    }

    [Fact]
    public void SubscriberAndPreReleaseDeviceGetNoAds()
    {
        Settings.IsSubscribed = true;
        try
        {
            Assert.False(AdHelper.ShouldShowAd_Subscriber_PreRelease_QuotaExpiration(out var reason));
            Assert.Equal("Subscriber", reason);
            Assert.False(AdHelper.CanShowBannerOrBannerNativeAd(isBanner: true, withConnectivityCheck: false));
            // Clears the subscription before setting the pre-release flag, so the reason reported
            // next comes from the pre-release check.
            Settings.IsSubscribed = false;

            // The "firebase.test.lab" system setting set to "true" marks the device as
            // pre-release.
            Android.Provider.Settings.Values["firebase.test.lab"] = "true";
            Assert.False(AdHelper.ShouldShowAd_Subscriber_PreRelease_QuotaExpiration(out reason));
            Assert.Equal("PreRelease", reason);
        }
        finally
        {
            Settings.IsSubscribed = false;
            Android.Provider.Settings.Values.Remove("firebase.test.lab");
        }
    }

    [Fact]
    public async Task TurnOffAdsStartsThePurchaseWhichEndsUnpaidAndAdsStayOn()
    {
        app.Home("Hot music");
        // Both the stored details and the store's product list hold "premium", so the purchase
        // flow can find the product.
        Settings.SubscriptionSkuDetails = [new SubscriptionSkuDetails("premium", "$1.99", "P1M", "Music Premium")];
        BillingClient.StoreProducts.Add(new ProductDetails("premium", "Premium", "Music Premium", "$1.99", "P1M"));
        try
        {
            // A rewarded ad that filled would ask first; the SDK stand-in never fills, so its ask step is run directly.
            var ask = Phone.Invoke(() => (Task<AdResult>)typeof(AppLovinRewardedAdProvider)
                .GetMethod("ShowInternal", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(new AppLovinRewardedAdProvider("rewarded-test", "Test"), null)!);
            // Waits for the prompt that asks the user to watch a video.
            Phone.WaitUntil(() => Phone.Overlays.Count > 0);
            Assert.Contains("watch a short video", app.Do("screen"));

            app.Do("tap Turn off ads");
            // The ask step reports SomethingShown even though the purchase ends unpaid, and ads
            // stay allowed.
            Assert.Equal(AdResult.SomethingShown, await ask.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(Settings.IsSubscribed);
            Assert.True(AdHelper.CanShowBannerOrBannerNativeAd(isBanner: true, withConnectivityCheck: false));
        }
        finally
        {
            Settings.SubscriptionSkuDetails = [];
            Settings.IsSubscribed = false;
            BillingClient.StoreProducts.Clear();
        }
    }

    [Fact]
    public void ShareASongSendsItsLink()
    {
        app.Home("Hot music");
        app.Do("tap action_search");
        app.Do("submit night");
        app.Do("tap button_more");

        var screen = app.Do("tap Share");
        // Share opens a chooser intent whose text is the song's title, a newline, then a link
        // ending in its id.
        Assert.Contains("external intent: android.intent.action.CHOOSER  \"Night Drive\\nhttps://bralabex.example/s/id/yt104", screen);
        app.Home("Hot music");
    }
}
