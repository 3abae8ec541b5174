/*
 * Shows up to three subscription offers from the stored SKU details and returns the SKU the user
 * taps. It returns an empty string if the dialog closes any other way or no activity is running.
 * The message includes a date three days from now. Each offer fills one of three fixed price rows,
 * and clicking a row records its SKU and dismisses the dialog.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;

namespace Music.D
{
    public static class DialogSubscriptionFragment
    {
        public static async Task<string> ShowDialog()
        {
            DialogHelper dialogHelper;
            string resultSku = string.Empty;

            if (ActivityBase.TryGetIfCurrentAndRunning("DialogSubscriptionFragment", out ActivityBase activity))
            {
                dialogHelper = new DialogHelper(activity);
                View view = View.Inflate(activity, Resource.Layout.DialogSubscription, null);
                // The date three days ahead is formatted with the short date pattern "d" and
                // inserted into the message.
                view.FindViewById<TextView>(Resource.Id.textview_message).Text = PlatformUtilities.FormatUnicodeWrap(AppResource.String.inapp_subscription_message, DateTimeFormatHelper.ToStringNoThrow(System.DateTime.Now.AddDays(3), "d"));

                var products = AppSettingsData.Store.Instance.SubscriptionSkuDetails;
                // An empty product list is logged as unexpected, and the loop below then fills no
                // rows.
                if (products.Count == 0)
                {
                    Logger.LogDebugUnexpectedError("DialogSubscriptionFragment", "SubscriptionSkuDetailsZeroCount");
                    dialogHelper.DismissAction();
                }

                // Only the first three products are shown. For example, five products fill rows 1
                // to 3 and the rest are ignored.
                for (int i = 0; i < Math.Min(3, products.Count); i++)
                {
                    var sku = products[i];
                    View layout;
                    TextView textViewPrice, textViewDescription;
                    switch (i)
                    {
                        case 0:
                            layout = view.FindViewById<View>(Resource.Id.layout_price1);
                            textViewPrice = view.FindViewById<TextView>(Resource.Id.textview_price1);
                            textViewDescription = view.FindViewById<TextView>(Resource.Id.textview_description1);
                            break;
                        case 1:
                            layout = view.FindViewById<View>(Resource.Id.layout_price2);
                            textViewPrice = view.FindViewById<TextView>(Resource.Id.textview_price2);
                            textViewDescription = view.FindViewById<TextView>(Resource.Id.textview_description2);
                            break;
                        case 2:
                            layout = view.FindViewById<View>(Resource.Id.layout_price3);
                            textViewPrice = view.FindViewById<TextView>(Resource.Id.textview_price3);
                            textViewDescription = view.FindViewById<TextView>(Resource.Id.textview_description3);
                            break;
                        default:
                            // Cannot be reached while the loop bound stays at three. Showing a
                            // fourth row would need another case here.
                            throw new InvalidOperationException();
                    }

                    layout.Visibility = ViewStates.Visible;
                    // sku is declared inside the loop, so each row's handler captures its own
                    // product.
                    layout.Click += (s, e) =>
                    {
                        resultSku = sku.Sku;
                        dialogHelper.DismissAction();
                    };

                    textViewPrice.Text = sku.Price;
                    textViewDescription.Text = sku.Description;
                }

                // The dialog result is ignored; the outcome comes only from resultSku, which the
                // row clicks set.
                await dialogHelper.Show(
                    view,
                    string.Empty,
                    string.Empty,
                    AppResource.String.button_later,
                    string.Empty);
            }

            return resultSku;
        }
    }
}
