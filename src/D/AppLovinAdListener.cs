/*
 * Adapts AppLovin MAX ad callbacks for an AdProvider. A load success or failure is raised as
 * AdLoadResult with an AdState. A display failure or a hidden ad is raised as AdClosed. Each
 * callback is logged through the parent provider. The class derives from Java.Lang.Object so it
 * can be passed to the Java SDK.
 */
using System;
using Com.Applovin.Mediation;
using Android.Runtime;

namespace Music.D
{
    public class AppLovinAdListener :
        Java.Lang.Object,
        IMaxAdListener
    {
        public AppLovinAdListener(AdProvider parent)
        {
            this.Parent = parent;
        }

        protected AdProvider Parent { get; }

        public void OnAdLoaded(IMaxAd p0)
        {
            Parent.LogEvent("Load", nameof(OnAdLoaded));
            AdLoadResult?.Invoke(this, AdState.Loaded);
        }

        public void OnAdLoadFailed(string adUnitId, IMaxError error)
        {
            Parent.LogEvent("Load", $"{nameof(OnAdLoadFailed)}: {error.Code} {error.Message}");
            // The SDK error code is mapped to an AdState by AdHelper.
            AdLoadResult?.Invoke(this, AdHelper.GetAppLovinErrorAdLoadResult(error.Code));
        }

        public void OnAdDisplayFailed(IMaxAd p0, IMaxError error)
        {
            Parent.LogEvent("Event", $"{nameof(OnAdDisplayFailed)}: {error.Code} {error.Message}");
            // Raises AdClosed exactly as OnAdHidden does, so subscribers get the same end signal
            // for both outcomes.
            AdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void OnAdHidden(IMaxAd p0)
        {
            Parent.LogEvent("Event", nameof(OnAdHidden));
            AdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void OnAdClicked(IMaxAd p0) =>
            Parent.LogEvent("Event", nameof(OnAdClicked), silence: true);

        public void OnAdDisplayed(IMaxAd p0) =>
            Parent.LogEvent("Event", nameof(OnAdDisplayed), silence: true);

        public event EventHandler<AdState> AdLoadResult;
        public event EventHandler AdClosed;
    }
}
