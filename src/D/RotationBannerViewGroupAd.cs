/*
 * Banner rotation that maps the Facebook and AppLovin banner names to factories creating those
 * providers with the shared context. Other names give null, and Initialize skips them.
 */
using Android.Content;

namespace Music.D;

public sealed class RotationBannerViewGroupAd : RotationViewGroupAdBase
{
    private readonly bool useAdaptiveBanner;

    public RotationBannerViewGroupAd(Context context, bool useAdaptiveBanner) : base(context)
    {
        this.useAdaptiveBanner = useAdaptiveBanner;
    }

    protected override ProviderFactory GetProviderFactory(string providerName, string adId, string instanceSender)
    {
        // nameof yields only the last identifier, so the configured name must read exactly
        // "FacebookBannerAdProvider".
        if (providerName == nameof(AppSettingsData.Store.Instance.AppConfig.AdProvidersDict.FacebookBannerAdProvider))
        {
            return new ProviderFactory(() => new FacebookBannerAdProvider(adId, Context, instanceSender), this);
        }
        else if (providerName == nameof(AppSettingsData.Store.Instance.AppConfig.AdProvidersDict.AppLovinBannerAdProvider))
        {
            return new ProviderFactory(() => new AppLovinBannerAdProvider(adId, Context, instanceSender), this);
        }

        return null;
    }
}
