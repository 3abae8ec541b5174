/*
 * Interstitial rotation that maps the Facebook and AppLovin interstitial names to factories. Other
 * names give null, so Initialize leaves them out. Showing comes from RotationFullScreenAdBase.
 */
namespace Music.D;

public sealed class RotationInterstitialAd : RotationFullScreenAdBase
{
    protected override ProviderFactory GetProviderFactory(string providerName, string adUnitId, string instanceSender)
    {
        if (providerName == nameof(AppSettingsData.Store.Instance.AppConfig.AdProvidersDict.FacebookInterstitialAdProvider))
        {
            return new ProviderFactory(() => new FacebookInterstitialAdProvider(adUnitId, instanceSender), this);
        }
        else if (providerName == nameof(AppSettingsData.Store.Instance.AppConfig.AdProvidersDict.AppLovinInterstitialAdProvider))
        {
            return new ProviderFactory(() => new AppLovinInterstitialAdProvider(adUnitId, instanceSender), this);
        }

        return null;
    }
}
