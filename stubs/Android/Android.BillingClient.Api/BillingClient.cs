// Stand-in for the Google Play Billing library binding (Xamarin.Android.Google.BillingClient): the device's store, where no purchase goes through.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.BillingClient.Api
{
	/// <summary>
	/// Only part of the library's codes are here; the library also has, for example,
	/// ServiceUnavailable (2) and ItemNotOwned (8).
	/// </summary>
	public enum BillingResponseCode
	{
		ServiceDisconnected = -1,
		Ok = 0,
		UserCancelled = 1,
		BillingUnavailable = 3,
		ItemUnavailable = 4,
		DeveloperError = 5,
		Error = 6,
		ItemAlreadyOwned = 7,
	}

	public sealed class BillingResult : Java.Lang.Object
	{
		internal BillingResult(BillingResponseCode responseCode, string debugMessage = "")
		{
			this.ResponseCode = responseCode;
			this.DebugMessage = debugMessage;
		}

		public BillingResponseCode ResponseCode { get; }
		public string DebugMessage { get; }
	}

	public interface IBillingClientStateListener : Java.Lang.IJavaObject
	{
		void OnBillingServiceDisconnected();
		void OnBillingSetupFinished(BillingResult billingResult);
	}

	public interface IPurchasesUpdatedListener : Java.Lang.IJavaObject
	{
		void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase>? purchases);
	}

	/// <summary>A subscription the store offers; the device's store lists them in <see cref="BillingClient.StoreProducts"/>.</summary>
	public sealed class ProductDetails : Java.Lang.Object
	{
		public ProductDetails(string productId, string title, string description, string formattedPrice, string billingPeriod)
		{
			this.ProductId = productId;
			this.Title = title;
			this.Description = description;
			this.FormattedPrice = formattedPrice;
			this.BillingPeriod = billingPeriod;
		}

		public string ProductId { get; }
		public string ProductType => BillingClient.ProductType.Subs;
		public string Title { get; }
		public string Description { get; }
		internal string FormattedPrice { get; }
		internal string BillingPeriod { get; }

		public IList<SubscriptionOfferDetails> GetSubscriptionOfferDetails() => [new SubscriptionOfferDetails(this)];

		public sealed class SubscriptionOfferDetails : Java.Lang.Object
		{
			internal SubscriptionOfferDetails(ProductDetails product)
			{
				// The offer token is simply the product id here, whereas Google Play hands out an
				// opaque token for each offer.
				this.OfferToken = product.ProductId;
				this.PricingPhases = new PricingPhases(product);
			}

			public string OfferToken { get; }
			public PricingPhases PricingPhases { get; }
		}

		public sealed class PricingPhases : Java.Lang.Object
		{
			/// <summary>
			/// Each offer gets one pricing phase here, with only a formatted price and billing
			/// period; in the library an offer can have several phases, such as a free trial before
			/// the paid one.
			/// </summary>
			internal PricingPhases(ProductDetails product) => this.PricingPhaseList = [new PricingPhase(product.FormattedPrice, product.BillingPeriod)];

			public IList<PricingPhase> PricingPhaseList { get; }
		}

		public sealed class PricingPhase : Java.Lang.Object
		{
			internal PricingPhase(string formattedPrice, string billingPeriod)
			{
				this.FormattedPrice = formattedPrice;
				this.BillingPeriod = billingPeriod;
			}

			public string FormattedPrice { get; }
			public string BillingPeriod { get; }
		}
	}

	public sealed class Purchase : Java.Lang.Object
	{
		public IList<string> Products { get; } = [];
		public PurchaseState PurchaseState => PurchaseState.Purchased;
	}

	public enum PurchaseState
	{
		UnspecifiedState = 0,
		Purchased = 1,
		Pending = 2,
	}

	public sealed class QueryProductDetailsParams : Java.Lang.Object
	{
		QueryProductDetailsParams(IList<Product> products) => this.Products = products;

		internal IList<Product> Products { get; }

		public static Builder NewBuilder() => new();

		public sealed class Builder : Java.Lang.Object
		{
			IList<Product> products = [];

			public Builder SetProductList(IList<Product> productList)
			{
				this.products = productList;
				return this;
			}

			public QueryProductDetailsParams Build() => new(this.products);
		}

		public sealed class Product : Java.Lang.Object
		{
			Product(string productId) => this.ProductId = productId;

			internal string ProductId { get; }

			public static Builder NewBuilder() => new();

			public sealed class Builder : Java.Lang.Object
			{
				string productId = string.Empty;

				public Builder SetProductId(string productId)
				{
					this.productId = productId;
					return this;
				}

				/// <summary>
				/// The product type is dropped here, so products match on id alone.
				/// </summary>
				public Builder SetProductType(string productType) => this;

				public Product Build() => new(this.productId);
			}
		}
	}

	public sealed class QueryPurchasesParams : Java.Lang.Object
	{
		public static Builder NewBuilder() => new();

		public sealed class Builder : Java.Lang.Object
		{
			public Builder SetProductType(string productType) => this;

			public QueryPurchasesParams Build() => new();
		}
	}

	public sealed class BillingFlowParams : Java.Lang.Object
	{
		BillingFlowParams(IList<ProductDetailsParams> products) => this.Products = products;

		internal IList<ProductDetailsParams> Products { get; }

		public static Builder NewBuilder() => new();

		public sealed class Builder : Java.Lang.Object
		{
			IList<ProductDetailsParams> products = [];

			public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> productDetailsParamsList)
			{
				this.products = productDetailsParamsList;
				return this;
			}

			public BillingFlowParams Build() => new(this.products);
		}

		public sealed class ProductDetailsParams : Java.Lang.Object
		{
			ProductDetailsParams(ProductDetails productDetails) => this.ProductDetails = productDetails;

			internal ProductDetails ProductDetails { get; }

			public static Builder NewBuilder() => new();

			public sealed class Builder : Java.Lang.Object
			{
				ProductDetails? productDetails;

				public Builder SetProductDetails(ProductDetails productDetails)
				{
					this.productDetails = productDetails;
					return this;
				}

				/// <summary>
				/// Ignored here, since each product has a single offer.
				/// </summary>
				public Builder SetOfferToken(string offerToken) => this;

				public ProductDetailsParams Build() => new(this.productDetails!);
			}
		}
	}

	public sealed class QueryProductDetailsResult : Java.Lang.Object
	{
		internal QueryProductDetailsResult(BillingResult result, IList<ProductDetails> productDetails)
		{
			this.Result = result;
			this.ProductDetails = productDetails;
		}

		public BillingResult Result { get; }
		public IList<ProductDetails> ProductDetails { get; }
	}

	public sealed class QueryPurchasesResult : Java.Lang.Object
	{
		internal QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
		{
			this.Result = result;
			this.Purchases = purchases;
		}

		public BillingResult Result { get; }
		public IList<Purchase> Purchases { get; }
	}

	/// <summary>
	/// The device's store: it connects, lists <see cref="StoreProducts"/>, and owns no purchase. The purchase
	/// screen opens, but no payment goes through: the listener hears an error and nothing is bought.
	/// </summary>
	public sealed class BillingClient : Java.Lang.Object
	{
		readonly Handler main = new(Looper.MainLooper);
		readonly IPurchasesUpdatedListener? listener;

		BillingClient(IPurchasesUpdatedListener? listener) => this.listener = listener;

		/// <summary>Device setting: the subscriptions the store offers to the app.</summary>
		public static List<ProductDetails> StoreProducts { get; } = new();

		public bool IsReady { get; private set; }

		public static Builder NewBuilder(Context context) => new();

		public void StartConnection(IBillingClientStateListener listener) => this.main.Post(() =>
		{
			this.IsReady = true;
			listener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok));
		});

		public void EndConnection() => this.IsReady = false;

		public Task<QueryProductDetailsResult> QueryProductDetailsAsync(QueryProductDetailsParams queryParams) => Task.FromResult(
			new QueryProductDetailsResult(this.Result(), StoreProducts.Where(p => queryParams.Products.Any(q => q.ProductId == p.ProductId)).ToList()));

		public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryParams) => Task.FromResult(
			new QueryPurchasesResult(this.Result(), new List<Purchase>()));

		public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams billingFlowParams)
		{
			if (!this.IsReady)
			{
				return this.Result();
			}
			this.main.Post(() => this.listener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.Error, "The payment did not go through."), null));
			return new BillingResult(BillingResponseCode.Ok);
		}

		BillingResult Result() => new(this.IsReady ? BillingResponseCode.Ok : BillingResponseCode.ServiceDisconnected);

		public static class ProductType
		{
			public const string Subs = "subs";
		}

		public sealed class Builder : Java.Lang.Object
		{
			IPurchasesUpdatedListener? listener;

			public Builder SetListener(IPurchasesUpdatedListener listener)
			{
				this.listener = listener;
				return this;
			}

			public Builder EnablePendingPurchases() => this;

			/// <summary>
			/// Builds here without a listener and without EnablePendingPurchases; the Play Billing
			/// library throws in both cases.
			/// </summary>
			public BillingClient Build() => new(this.listener);
		}
	}
}
