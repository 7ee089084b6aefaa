// Stands in for Prime31's GoogleIABManager (Google billing plugin): the plugin's answers as events.
using System;
using System.Collections.Generic;

namespace P31
{
	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		/// <summary>
		/// The billing-not-supported, awaiting-verification and consume events have no raiser here,
		/// so they never fire; Prime31 raises them from the native plugin.
		/// </summary>
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void billingSupported() { billingSupportedEvent?.Invoke(); }
		internal static void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
		internal static void queryInventoryFailed(string error) { queryInventoryFailedEvent?.Invoke(error); }
		internal static void purchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
		internal static void purchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
	}
}
