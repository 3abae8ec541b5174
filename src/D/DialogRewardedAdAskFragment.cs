/*
 * Asks the user whether to watch a rewarded video or turn off ads, showing a native ad inside the
 * dialog when one can be placed. Returns the dialog helper's nullable result. Returns null without
 * showing anything when no current, running activity exists.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;

namespace Music.D
{
    public static class DialogRewardedAdAskFragment
    {
        public static async Task<bool?> ShowDialog()
        {
            bool? dialogResult = null;
            if (ActivityBase.TryGetIfCurrentAndRunning("DialogRewardedAdAskFragment", out ActivityBase activity))
            {
                DialogHelper dialogHelper = new DialogHelper(activity);
                View view = View.Inflate(activity, Resource.Layout.DialogRewardedAdAsk, null);
                view.FindViewById<TextView>(Resource.Id.textview_message).Text = string.Format(CultureInfo.InvariantCulture, AppResource.String.rewarded_video_ad_message, PlatformUtilities.UnicodeWrap(15));

                var nativeAdHolder = view.FindViewById<FrameLayout>(Resource.Id.layout_ad_message1);
                // When no native ad could be placed, the holder is hidden so it takes no space in
                // the layout.
                if (!AdManager.TryShowDialogNativeAdView(nativeAdHolder))
                {
                    nativeAdHolder.Visibility = ViewStates.Gone;
                }

                dialogResult = await dialogHelper.Show(view, string.Empty, AppResource.String.inapp_subscription_watch_video, AppResource.String.inapp_subscription_turn_off_ads, string.Empty, null);
                // Runs after the dialog closes and removes the ad view from the holder.
                nativeAdHolder.RemoveAllViews();
            }

            return dialogResult;
        }
    }
}
