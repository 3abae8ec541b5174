/*
 * Native ad rotation that accepts only the Facebook native provider name and hands out the shared
 * rotation frame as the loaded ad.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Music.D;

public sealed class RotationNativeViewGroupAd : RotationViewGroupAdBase
{
    public RotationNativeViewGroupAd(Context context) : base(context)
    {
    }

    /// <summary>
    /// First asks the first provider to reload. When the selected provider has a loaded view, this
    /// sets its inner layout's bottom margin from the given dimension resource and returns the
    /// container View, which EvaluateRotation fills with that provider's view.
    /// </summary>
    public bool TryGetLoadedAdViewSelectedProvider(TimeSpan forceReload, int bottomMarginResourceId, out ViewGroup adView)
    {
        ReloadFirstProviderIfNeeded();

        adView = null;
        if (((NativeAdProviderBase)SelectedProvider).TryGetLoadedAdView(forceReload, out var innerAdView))
        {
            innerAdView.FindViewById<LinearLayout>(Resource.Id.innerLayout).SetBottomMargin(App.Instance.AppContext.Resources.GetDimensionPixelSize(bottomMarginResourceId));
            adView = View;
        }

        return adView != null;
    }
    
    protected override ProviderFactory GetProviderFactory(string providerName, string adUnitId, string instanceSender)
    {
        if (providerName == nameof(AppSettingsData.Store.Instance.AppConfig.AdProvidersDict.FacebookNativeAdProvider))
        {
            var factory = new ProviderFactory(() => new FacebookNativeAdProvider(adUnitId, Context, instanceSender), this);
            return factory;
        }

        return null;
    }
}
