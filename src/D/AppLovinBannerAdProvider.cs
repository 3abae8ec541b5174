/*
 * Wraps an AppLovin MAX banner view as a view-group ad provider. The constructor builds the view
 * and sizes it, and it attaches a listener whose load results go to the base class's
 * OnAdLoadCompleted. ReloadInternal asks the view for the next ad, and the collapse and expand
 * callbacks are only logged.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Com.Applovin.Mediation.Ads;
using Android.Views;
using Com.Applovin.Mediation;
using Android.Runtime;

namespace Music.D;
public sealed class AppLovinBannerAdProvider : ViewGroupAdProviderBase
{
	public override ViewGroup AdView { get; }

	public AppLovinBannerAdProvider(string id, Context context, string instanceSender) : base(instanceSender)
	{
		MaxAdViewAdListener maxAdViewAdListener = new(this);
		maxAdViewAdListener.AdLoadResult += (s, e) => OnAdLoadCompleted(e);

		MaxAdView adView = new(id, context);
		adView.SetListener(maxAdViewAdListener);

		// The height is read in whole pixels from the max_banner_height dimension resource, and
		// the width stretches to fill the parent.
		int heightPx = context.Resources!.GetDimensionPixelSize(Resource.Dimension.max_banner_height);
		adView.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, heightPx);
		adView.SetBackgroundColor(Color.Transparent);

		AdView = adView;
	}

	protected override void ReloadInternal()
	{
		((MaxAdView)AdView).LoadAd();
	}

	public class MaxAdViewAdListener : AppLovinAdListener, IMaxAdViewAdListener
	{
		public MaxAdViewAdListener(AppLovinBannerAdProvider parent) : base(parent)
		{
		}

		public void OnAdCollapsed(IMaxAd? p0)
		{
			Parent.LogEvent("Event", nameof(OnAdCollapsed), false);
		}

		public void OnAdExpanded(IMaxAd? p0)
		{
			Parent.LogEvent("Event", nameof(OnAdExpanded), false);
		}
	}
}
