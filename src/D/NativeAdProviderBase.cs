/*
 * Native ad provider base. TryGetLoadedAdView first lets a stale load be invalidated. It then
 * takes the subclass's loaded native ad object, and when that object differs from the one in
 * AdView.Tag it rebinds the view through SetNativeAdContent, passing the previous object, which is
 * null the first time.
 */
using System;
using Android.Views;

namespace Music.D;

public abstract class NativeAdProviderBase : ViewGroupAdProviderBase
{
    public NativeAdProviderBase(string instanceSender) : base(instanceSender)
    {
    }

    public bool TryGetLoadedAdView(TimeSpan forceReload, out ViewGroup adView)
    {
        InvalidateLoadIfNeeded(forceReload);

        adView = null;
        if (TryGetLoadedNativeAdInternal(out var nativeAdObject))
        {
            if (AdView.Tag == null || AdView.Tag != nativeAdObject)
            {
                var previousNullable = AdView.Tag;
                AdView.Tag = nativeAdObject;
                SetNativeAdContent(nativeAdObject, previousNullable);
            }

            adView = AdView;
        }

        return adView != null;
    }

    protected abstract bool TryGetLoadedNativeAdInternal(out Java.Lang.Object nativeAdObject);

    protected abstract void SetNativeAdContent(Java.Lang.Object nativeAdObject, Java.Lang.Object previousNullable);
}
