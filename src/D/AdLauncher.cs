using System.Threading.Tasks;

namespace Music.D
{
    /// <summary>
    /// Asks the platform for a full-screen ad; each call ends with what was shown.
    /// </summary>
    public abstract class AdLauncher
    {
        public abstract Task<AdResult> ShowInterstitialAd();

        public abstract Task<AdResult> ShowBeforePlayInterstitialAd();

        public abstract Task<AdResult> ShowRewardedAd();
    }
}
