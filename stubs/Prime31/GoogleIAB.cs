// Stand-in for Prime31's Google Play in-app billing plug-in (GoogleIAB, GoogleIABManager and its
// events, GooglePurchase, GoogleSkuInfo): a store that takes no payment. Billing comes up as
// supported; the inventory lists the asked products with no price and nothing owned; every purchase
// fails as cancelled by the user and raises purchaseFailedEvent. Only the stand-in's own
// GoogleIAB.StandInMarkPaid lets one purchase of a product go through. As with the plug-in, every
// event arrives on a later frame, never inside the call.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased,
			Cancelled,
			Refunded,
		}

		public string orderId;
		public string productId;
		public GooglePurchaseState purchaseState;
		public string signature;
		public string originalJson;

		public override string ToString()
		{
			return string.Format("<GooglePurchase> orderId: {0}, productId: {1}, purchaseState: {2}, originalJson: {3}", orderId, productId, purchaseState, originalJson);
		}
	}

	public class GoogleSkuInfo
	{
		public string productId;
		public string price;

		public override string ToString()
		{
			return string.Format("<GoogleSkuInfo> productId: {0}, price: {1}", productId, price);
		}
	}

	public static class GoogleIAB
	{
		private static bool billingReady = false;
		private static long nextOrder = 1;
		private static readonly List<string> paidProducts = new List<string>();
		private static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
		private static PluginCallbacks callbacks;

		/// <summary>
		/// The key would check purchase signatures; no purchase here is signed.
		/// </summary>
		public static void init(string publicKey)
		{
			billingReady = true;
			Post(delegate { GoogleIABManager.RaiseBillingSupported(); });
		}

		public static void queryInventory(string[] skus)
		{
			if (!billingReady)
			{
				Post(delegate { GoogleIABManager.RaiseQueryInventoryFailed("Billing service is not set up"); });
				return;
			}
			List<GooglePurchase> purchases = new List<GooglePurchase>(owned);
			List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
			foreach (string sku in skus)
			{
				GoogleSkuInfo info = new GoogleSkuInfo();
				info.productId = sku;
				info.price = string.Empty;
				skuInfos.Add(info);
			}
			Post(delegate { GoogleIABManager.RaiseQueryInventorySucceeded(purchases, skuInfos); });
		}

		/// <summary>
		/// Fails as cancelled by the user, unless StandInMarkPaid marked this product: then the
		/// purchase succeeds, is owned until consumed, and the mark is used up.
		/// </summary>
		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!billingReady || !paidProducts.Remove(sku))
			{
				Post(delegate { GoogleIABManager.RaisePurchaseFailed("User canceled. (response: -1005:User cancelled)"); });
				return;
			}

			GooglePurchase purchase = new GooglePurchase();
			purchase.orderId = "GPA." + nextOrder++.ToString("0000-0000-0000-00000", CultureInfo.InvariantCulture);
			purchase.productId = sku;
			purchase.purchaseState = GooglePurchase.GooglePurchaseState.Purchased;
			purchase.signature = string.Empty;
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["orderId"] = purchase.orderId;
			data["productId"] = sku;
			data["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			data["purchaseState"] = 0;
			data["developerPayload"] = developerPayload;
			purchase.originalJson = System.Text.Json.JsonSerializer.Serialize(data);
			owned.Add(purchase);

			Post(delegate
			{
				GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase.originalJson, purchase.signature);
				GoogleIABManager.RaisePurchaseSucceeded(purchase);
			});
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = owned.Find(delegate(GooglePurchase p) { return p.productId == sku; });
			if (purchase == null)
			{
				Post(delegate { GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku); });
				return;
			}
			owned.Remove(purchase);
			Post(delegate { GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase); });
		}

		/// <summary>
		/// The stand-in's own: the next purchase of this product is paid.
		/// </summary>
		public static void StandInMarkPaid(string sku)
		{
			paidProducts.Add(sku);
		}

		/// <summary>
		/// The stand-in's own: back to the start, billing not set up, nothing marked paid or owned,
		/// no event waiting.
		/// </summary>
		public static void StandInReset()
		{
			billingReady = false;
			nextOrder = 1;
			paidProducts.Clear();
			owned.Clear();
			if (callbacks != null)
			{
				callbacks.Clear();
			}
		}

		private static void Post(Action raise)
		{
			callbacks = PluginCallbacks.Post(callbacks, "GoogleIABManager", raise);
		}
	}

	/// <summary>
	/// The plug-in's events; GoogleIAB raises them on the frame after the call.
	/// </summary>
	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void RaiseBillingSupported()
		{
			if (billingSupportedEvent != null) billingSupportedEvent();
		}

		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
		}

		internal static void RaiseQueryInventoryFailed(string error)
		{
			if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error);
		}

		internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
		{
			if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
		}

		internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
		{
			if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
		}

		internal static void RaisePurchaseFailed(string error)
		{
			if (purchaseFailedEvent != null) purchaseFailedEvent(error);
		}

		internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
		}

		internal static void RaiseConsumePurchaseFailed(string error)
		{
			if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
		}
	}
}
