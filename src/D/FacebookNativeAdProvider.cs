/*
 * Loads Audience Network native ads and renders them into an inflated FacebookNativeAdView layout.
 * Each reload creates a fresh NativeAd, and its listener stores the loaded ad and reports Loaded.
 * TryGetLoadedNativeAdInternal hands out that stored ad while it is still valid.
 * SetNativeAdContent fills the layout from it, choosing title and body text in fallback order,
 * hiding empty parts and registering the view for clicks.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Com.Facebook.Ads;
using Java.Lang;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using Object = Java.Lang.Object;

namespace Music.D;
public sealed class FacebookNativeAdProvider : NativeAdProviderBase
{
	private readonly FacebookNativeAdListener nativeAdListener;

	private readonly string adUnitId;
	private readonly Context context;

	/// <summary>
	/// Holds the latest ad from a load callback and is replaced on each successful load. It can
	/// become invalid after being stored, which is why it is rechecked before use.
	/// </summary>
	private NativeAd? loadedNativeAdNullable;

	public override ViewGroup AdView { get; }

	public FacebookNativeAdProvider(string adUnitId, Context context, string instanceSender) : base(instanceSender)
	{
		this.adUnitId = adUnitId;
		this.context = context;

		AdView = (ViewGroup)View.Inflate(context, Resource.Layout.FacebookNativeAdView, null)!;

		nativeAdListener = new(this);
		nativeAdListener.NativeAdLoaded += (_, loadedAd) =>
		{
			loadedNativeAdNullable = loadedAd;
			OnAdLoadCompleted(AdState.Loaded);
		};
		nativeAdListener.AdLoadResult += (s, e) => OnAdLoadCompleted(e);
	}

	protected override void ReloadInternal()
	{
		// A new NativeAd is created per reload, and the previously loaded one stays in
		// loadedNativeAdNullable until the new one loads.
		NativeAd nativeAd = new NativeAd(context!, adUnitId);
		NativeAdBase.INativeLoadAdConfig loadAdConfig = nativeAd.BuildLoadAdConfig()
			.WithAdListener(nativeAdListener)
			.Build();
		nativeAd.LoadAd(loadAdConfig);
	}

	protected override bool TryGetLoadedNativeAdInternal(out Object? nativeAdObject)
	{
		nativeAdObject = null;

		// Returns true only for a stored ad that the SDK still reports as loaded and not
		// invalidated; otherwise the out value stays null.
		if (loadedNativeAdNullable != null && loadedNativeAdNullable.IsAdLoaded && !loadedNativeAdNullable.IsAdInvalidated)
		{
			nativeAdObject = loadedNativeAdNullable;
		}

		return nativeAdObject != null;
	}

	protected override void SetNativeAdContent(Object nativeAdObject, Object? previousNullable)
	{
		NativeAd nativeAd = (NativeAd)nativeAdObject;

		((NativeAd?)previousNullable)?.UnregisterView();
		nativeAd.UnregisterView();

		// The title prefers the advertiser name, then the headline, then the social context. The
		// body prefers body text, then untrimmed body, link description, headline and social
		// context. Blank fields are skipped, and both values default to empty.
		string title = string.Empty, body = string.Empty;

		if (!string.IsNullOrWhiteSpace(nativeAd.AdvertiserName))
		{
			title = nativeAd.AdvertiserName;
		}
		else if (!string.IsNullOrWhiteSpace(nativeAd.AdHeadline))
		{
			title = nativeAd.AdHeadline;
		}
		else if (!string.IsNullOrWhiteSpace(nativeAd.AdSocialContext))
		{
			title = nativeAd.AdSocialContext;
		}

		if (!string.IsNullOrWhiteSpace(nativeAd.AdBodyText))
		{
			body = nativeAd.AdBodyText;
		}
		else if (!string.IsNullOrWhiteSpace(nativeAd.AdUntrimmedBodyText))
		{
			body = nativeAd.AdUntrimmedBodyText;
		}
		else if (!string.IsNullOrWhiteSpace(nativeAd.AdLinkDescription))
		{
			body = nativeAd.AdLinkDescription;
		}
		else if (!string.IsNullOrWhiteSpace(nativeAd.AdHeadline))
		{
			body = nativeAd.AdHeadline;
		}
		else if (!string.IsNullOrWhiteSpace(nativeAd.AdSocialContext))
		{
			body = nativeAd.AdSocialContext;
		}

		// For example, with no advertiser name and no body-style fields, the headline becomes both
		// title and body, so the body is cleared here.
		if (title == body)
		{
			body = string.Empty; //to not repeat the same text twice
		}

		TextView titleView = AdView.FindViewById<TextView>(Resource.Id.native_ad_title)!;
		MediaView coverImage = AdView.FindViewById<MediaView>(Resource.Id.native_ad_cover_image)!;
		TextView bodyView = AdView.FindViewById<TextView>(Resource.Id.native_ad_body_text)!;
		Button callToActionButton = AdView.FindViewById<Button>(Resource.Id.native_ad_call_to_action)!;

		titleView.Text = title;
		bodyView.Text = body;

		// The body is hidden when empty, and the button shows only if the ad has a call to action
		// with non-empty text.
		bodyView.Visibility = !string.IsNullOrEmpty(body) ? ViewStates.Visible : ViewStates.Gone;
		callToActionButton.Text = nativeAd.AdCallToAction;
		callToActionButton.Visibility = nativeAd.HasCallToAction && !string.IsNullOrEmpty(callToActionButton.Text) ? ViewStates.Visible : ViewStates.Gone;

		// Only the title and the call-to-action button are passed as clickable views, while
		// coverImage is passed as the media view.
		IList<View> clickableViews =
		[
			titleView,
			callToActionButton
		];

		nativeAd.RegisterViewForInteraction(AdView, coverImage, clickableViews);
	}

	/// <summary>
	/// Adds a typed NativeAdLoaded event. Its OnAdLoaded override replaces the base one, so
	/// AdLoadResult is raised only on error and not on success.
	/// </summary>
	private class FacebookNativeAdListener : FacebookAdListener, INativeAdListener
	{
		public event EventHandler<NativeAd>? NativeAdLoaded;

		public FacebookNativeAdListener(FacebookNativeAdProvider parent) : base(parent)
		{

		}

		public override void OnAdLoaded(IAd? ad)
		{
			NativeAd nativeAd = (NativeAd)ad!;

			Parent.LogEvent("Load", nameof(OnAdLoaded), false);
			NativeAdLoaded?.Invoke(this, nativeAd);

			// Records the ad's fields after notifying the provider. Null strings appear as (null),
			// and object fields appear as a true/false presence flag.
			Logger.LogEvent_Silence("FacebookNativeAdContent",
			(nameof(nativeAd.AdLinkDescription), (nativeAd.AdLinkDescription ?? "(null)")),
			(nameof(nativeAd.AdTranslation), (nativeAd.AdTranslation ?? "(null)")),
			(nameof(nativeAd.AdUntrimmedBodyText), (nativeAd.AdUntrimmedBodyText ?? "(null)")),
			(nameof(nativeAd.AdChoicesText), (nativeAd.AdChoicesText ?? "(null)")),
			(nameof(nativeAd.AdChoicesLinkUrl), (nativeAd.AdChoicesLinkUrl ?? "(null)")),
			(nameof(nativeAd.AdChoicesImageUrl), (nativeAd.AdChoicesImageUrl ?? "(null)")),
			(nameof(nativeAd.AspectRatio), (nativeAd.AspectRatio.ToString(CultureInfo.InvariantCulture))),
			(nameof(nativeAd.AdStarRating), (nativeAd.AdStarRating?.ToString() ?? "(null)")),
			(nameof(nativeAd.AdViewAttributes), (nativeAd.AdViewAttributes != null).ToString(CultureInfo.InvariantCulture)),
			(nameof(nativeAd.IsNativeConfigEnabled), nativeAd.IsNativeConfigEnabled.ToString(CultureInfo.InvariantCulture)),
			(nameof(nativeAd.AdHeadline), (nativeAd.AdHeadline ?? "(null)")),
			(nameof(nativeAd.AdvertiserName), (nativeAd.AdvertiserName ?? "(null)")),
			(nameof(nativeAd.AdCallToAction), ($"({nativeAd.AdCallToAction}) HasCallToAction({nativeAd.HasCallToAction})")),
			(nameof(nativeAd.AdBodyText), (nativeAd.AdBodyText ?? "(null)")),
			(nameof(nativeAd.AdSocialContext), (nativeAd.AdSocialContext ?? "(null)")),
			(nameof(nativeAd.PromotedTranslation), (nativeAd.PromotedTranslation ?? "(null)")),
			(nameof(nativeAd.SponsoredTranslation), (nativeAd.SponsoredTranslation ?? "(null)")),
			(nameof(nativeAd.AdIcon), (nativeAd.AdIcon != null).ToString(CultureInfo.InvariantCulture)),
			(nameof(nativeAd.AdCoverImage), (nativeAd.AdCoverImage != null).ToString(CultureInfo.InvariantCulture)),
			(nameof(nativeAd.AdChoicesIcon), (nativeAd.AdChoicesIcon != null).ToString(CultureInfo.InvariantCulture)));
		}

		public void OnMediaDownloaded(IAd? p0)
		{
			Parent.LogEvent("Event", nameof(OnMediaDownloaded));
		}
	}
}
