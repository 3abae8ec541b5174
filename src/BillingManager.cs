/*
 * Abstract billing entry point whose static Instance is fixed at type initialization to the
 * Android implementation; callers query purchases and SKU details, or start a purchase in one
 * click or through a dialog.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music
{
    public abstract class BillingManager
    {
        public static BillingManager Instance { get; } = new D.AndroidBillingManager();

        public abstract Task<(OrdinalIgnoreCaseStringSet? sku, ICollection<SubscriptionSkuDetails>? skuDetails)> QueryPurchasesAndSkuDetails_NullIfFailed(string[] skusToQueryDetails);

        public abstract Task<PurchaseResult> PurchaseWithOneClick();

        public abstract Task PurchaseWithDialog_NullIfNoSkuDetails();
    }
}
