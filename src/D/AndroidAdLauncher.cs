/*
 * Passes each of the three ad requests straight to the matching static method on ActivityBase and
 * returns that method's task unchanged.
 */
using System.Threading.Tasks;

#nullable enable
namespace Music.D
{
    public class AndroidAdLauncher : AdLauncher
    {
        public override Task<AdResult> ShowInterstitialAd()
        {
            return ActivityBase.ShowInterstitialAd();
        }

        public override Task<AdResult> ShowBeforePlayInterstitialAd()
        {
            return ActivityBase.ShowBeforePlayInterstitialAd();
        }

        public override Task<AdResult> ShowRewardedAd()
        {
            return ActivityBase.ShowRewardedAd();
        }
    }
}
