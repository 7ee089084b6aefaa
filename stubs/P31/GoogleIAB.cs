// Stands in for Prime31's GoogleIAB (Google billing plugin): a catalogue the host fills, purchases
// paid only when a test says so. Answers come on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace P31
{
	public static class GoogleIAB
	{
		const string c_notSetUp = "Billing service is not set up.";

		static bool sm_setUp;
		static readonly List<GoogleSkuInfo> sm_catalogue = new List<GoogleSkuInfo>();
		static readonly List<GooglePurchase> sm_owned = new List<GooglePurchase>();
		static readonly HashSet<string> sm_paid = new HashSet<string>();

		#region Host side
		/// <summary>Forgets the set-up, the catalogue, the owned and the paid SKUs.</summary>
		public static void Reset()
		{
			sm_setUp = false;
			sm_catalogue.Clear();
			sm_owned.Clear();
			sm_paid.Clear();
		}

		public static void AddCatalogueItem(GoogleSkuInfo sku)
		{
			sm_catalogue.Add(sku);
		}

		/// <summary>The next purchase of this SKU is paid.</summary>
		public static void MarkPaid(string sku)
		{
			sm_paid.Add(sku);
		}
		#endregion

		public static void init(string key)
		{
			sm_setUp = true;
			Host.Later(GoogleIABManager.billingSupported);
		}

		public static void queryInventory(string[] skus)
		{
			if (!sm_setUp)
			{
				Host.Later(() => GoogleIABManager.queryInventoryFailed(c_notSetUp));
				return;
			}
			var owned = sm_owned.ToList();
			var found = sm_catalogue.Where(s => skus.Contains(s.productId)).ToList();
			Host.Later(() => GoogleIABManager.queryInventorySucceeded(owned, found));
		}

		public static void purchaseProduct(string sku)
		{
			if (!sm_setUp || !sm_paid.Remove(sku))
			{
				string error = sm_setUp ? "Payment declined: " + sku : c_notSetUp;
				Host.Later(() => GoogleIABManager.purchaseFailed(error));
				return;
			}
			var purchase = new GooglePurchase { productId = sku, purchaseToken = Guid.NewGuid().ToString() };
			sm_owned.Add(purchase);
			Host.Later(() => GoogleIABManager.purchaseSucceeded(purchase));
		}
	}
}
