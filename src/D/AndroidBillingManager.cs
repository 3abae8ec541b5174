/*
 * Wraps the Play Billing client for subscriptions. Both querying and buying go through
 * EnsureConnected, which builds the client once and, when it is not ready, starts a connection and
 * awaits the setup callback. One BillingListener turns the client's callbacks into awaited
 * results. SetupFinished serves connecting and PurchaseUpdated serves a purchase flow; each is a
 * TaskCompletionSource set fresh just before its call. Purchase stores the subscribed flag in app
 * settings only on a Subscribed result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;

namespace Music.D
{
    /// <summary>
    /// Subscriptions through Google Play Billing. The client connects on first use; a purchase
    /// counts only when the store reports it bought, and only then is the user a subscriber.
    /// </summary>
    public class AndroidBillingManager : BillingManager
    {
        /// <summary>
        /// A single listener serves both connection and purchase callbacks, and the client is built
        /// with it.
        /// </summary>
        private readonly BillingListener listener = new BillingListener();
        /// <summary>
        /// Created lazily by EnsureConnected and reused by later calls.
        /// </summary>
        private BillingClient billingClient;

        public override async Task<(OrdinalIgnoreCaseStringSet? sku, ICollection<SubscriptionSkuDetails>? skuDetails)> QueryPurchasesAndSkuDetails_NullIfFailed(string[] skusToQueryDetails)
        {
            // With no connection both parts are null, which callers can tell apart from an empty
            // purchase set.
            if (!await EnsureConnected())
            {
                return (null, null);
            }

            // Stays null if the purchase query fails, while details are still queried, so one part
            // can be null and the other not.
            OrdinalIgnoreCaseStringSet purchasedSkus = null;
            var purchases = await billingClient.QueryPurchasesAsync(QueryPurchasesParams.NewBuilder().SetProductType(BillingClient.ProductType.Subs).Build());
            if (purchases.Result.ResponseCode == BillingResponseCode.Ok)
            {
                purchasedSkus = new OrdinalIgnoreCaseStringSet();
                // Only bought purchases count; pending ones are left out. One purchase can hold
                // several products, which SelectMany flattens into a set that ignores case.
                purchasedSkus.UnionWith(purchases.Purchases.Where(k => k.PurchaseState == PurchaseState.Purchased).SelectMany(k => k.Products));
            }

            // The recurring price is the last pricing phase; a free trial comes before it.
            var productDetails = await QueryProductDetails(skusToQueryDetails);
            // Reads only the first offer of each product. A failed details query leaves the list
            // null.
            var skuDetails = productDetails?.Select(k => (k, k.GetSubscriptionOfferDetails()[0].PricingPhases.PricingPhaseList.Last()))
                .Select(k => new SubscriptionSkuDetails(k.Item1.ProductId, k.Item2.FormattedPrice, k.Item2.BillingPeriod, k.Item1.Description))
                .ToList();
            return (purchasedSkus, skuDetails);
        }

        /// <summary>
        /// Buys the first plan without asking which.
        /// </summary>
        public override async Task<PurchaseResult> PurchaseWithOneClick()
        {
            // Uses the details saved in settings, not a fresh query.
            var skuDetails = AppSettingsData.Store.Instance.SubscriptionSkuDetails;
            if (skuDetails.Count == 0)
            {
                return PurchaseResult.SubscribeErrorNoSkus;
            }

            // The plan at index 0 is bought; for example, with two saved plans the second is never
            // offered here.
            return await Purchase(skuDetails[0].Sku);
        }

        public override async Task PurchaseWithDialog_NullIfNoSkuDetails()
        {
            // A null or empty choice buys nothing, and the purchase result is not returned to the
            // caller.
            var sku = await DialogSubscriptionFragment.ShowDialog();
            if (!string.IsNullOrEmpty(sku))
            {
                await Purchase(sku);
            }
        }

        private async Task<PurchaseResult> Purchase(string sku)
        {
            if (!await EnsureConnected())
            {
                return PurchaseResult.SubscribeError;
            }

            // Details are queried again for this one sku. A failed query or an unknown sku gives
            // SubscribeErrorNoSkus.
            var productDetails = (await QueryProductDetails(new[] { sku }))?.FirstOrDefault();
            if (productDetails == null)
            {
                return PurchaseResult.SubscribeErrorNoSkus;
            }

            // The first offer's token picks the offer bought, the same offer whose price the
            // details query reports.
            var productDetailsParams = BillingFlowParams.ProductDetailsParams.NewBuilder()
                .SetProductDetails(productDetails)
                .SetOfferToken(productDetails.GetSubscriptionOfferDetails()[0].OfferToken)
                .Build();
            // The source is set before the flow starts, so a callback arriving during
            // LaunchBillingFlow finds it. A new one replaces any earlier one.
            var tcs = listener.PurchaseUpdated = new TaskCompletionSource<PurchaseResult>();
            var launchResult = billingClient.LaunchBillingFlow(App.Instance.CurrentActivity, BillingFlowParams.NewBuilder().SetProductDetailsParamsList(new[] { productDetailsParams }).Build());
            // When the flow does not start, the error is returned without waiting for a callback.
            if (launchResult.ResponseCode != BillingResponseCode.Ok)
            {
                return PurchaseResult.SubscribeError;
            }

            // Waits until OnPurchasesUpdated completes the source; nothing here times out.
            var result = await tcs.Task;
            Logger.LogEvent(nameof(AndroidBillingManager), (nameof(Purchase), result.ToString()));
            if (result == PurchaseResult.Subscribed)
            {
                // Only Subscribed changes the stored flag; cancel and error leave it as it was.
                AppSettingsData.Store.Instance.IsSubscribed = true;
                await AppSettingsData.Store.SaveAsync();
            }

            return result;
        }

        private async Task<IList<ProductDetails>> QueryProductDetails(string[] skus)
        {
            var products = skus.Select(k => QueryProductDetailsParams.Product.NewBuilder().SetProductId(k).SetProductType(BillingClient.ProductType.Subs).Build()).ToList();
            var result = await billingClient.QueryProductDetailsAsync(QueryProductDetailsParams.NewBuilder().SetProductList(products).Build());
            // A failed query gives null rather than an empty list, and both callers check for
            // that.
            return result.Result.ResponseCode == BillingResponseCode.Ok ? result.ProductDetails : null;
        }

        private async Task<bool> EnsureConnected()
        {
            // Built once; later calls reuse it and only reconnect when it is not ready.
            billingClient ??= BillingClient.NewBuilder(App.Instance.AppContext).SetListener(listener).EnablePendingPurchases().Build();
            if (billingClient.IsReady)
            {
                return true;
            }

            // A new source for each connection attempt, completed by the listener on setup or
            // disconnect.
            var tcs = listener.SetupFinished = new TaskCompletionSource<bool>();
            billingClient.StartConnection(listener);
            return await tcs.Task;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so the Android billing library can call it back through
        /// both listener interfaces.
        /// </summary>
        private class BillingListener : Java.Lang.Object, IBillingClientStateListener, IPurchasesUpdatedListener
        {
            /// <summary>
            /// Both sources are completed with TrySetResult, so a second callback for an already
            /// completed source is ignored.
            /// </summary>
            public TaskCompletionSource<bool> SetupFinished { get; set; }
            public TaskCompletionSource<PurchaseResult> PurchaseUpdated { get; set; }

            /// <summary>
            /// A disconnect before setup ends the await with false. After setup, the source is
            /// already complete and this call changes nothing.
            /// </summary>
            public void OnBillingServiceDisconnected() => SetupFinished?.TrySetResult(false);

            public void OnBillingSetupFinished(BillingResult billingResult) => SetupFinished?.TrySetResult(billingResult.ResponseCode == BillingResponseCode.Ok);

            /// <summary>
            /// A pending purchase is not bought yet, so it does not subscribe.
            /// </summary>
            public void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases) => PurchaseUpdated?.TrySetResult(billingResult.ResponseCode switch
            {
                BillingResponseCode.Ok when purchases?.Any(k => k.PurchaseState == PurchaseState.Purchased) == true => PurchaseResult.Subscribed,
                BillingResponseCode.ItemAlreadyOwned => PurchaseResult.Subscribed,
                BillingResponseCode.UserCancelled => PurchaseResult.SubscribeCanceled,
                _ => PurchaseResult.SubscribeError,
            });
        }
    }
}
