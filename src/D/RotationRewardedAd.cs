/*
 * Rewarded ad rotation that maps the Facebook and AppLovin rewarded names to factories. Other
 * names give null and are left out, and showing comes from RotationFullScreenAdBase.
 */
namespace Music.D;

public sealed class RotationRewardedAd : RotationFullScreenAdBase
{
    protected override ProviderFactory GetProviderFactory(string providerName, string adUnitId, string instanceSender)
    {
        if (providerName == nameof(AppSettingsData.Store.Instance.AppConfig.AdProvidersDict.FacebookRewardedAdProvider))
        {
            return new ProviderFactory(() => new FacebookRewardedAdProvider(adUnitId, instanceSender), this);
        }
        else if (providerName == nameof(AppSettingsData.Store.Instance.AppConfig.AdProvidersDict.AppLovinRewardedAdProvider))
        {
            return new ProviderFactory(() => new AppLovinRewardedAdProvider(adUnitId, instanceSender), this);
        }

        return null;
    }
}
