// Stand-in for Prime31's GoogleIAB (Google Play in-app billing): a store where nothing is paid unless a test says so.
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
	const string PACKAGE_NAME = "com.example.game";

	/// <summary>Stand-in only: false (the default) makes every purchase fail as unpaid.</summary>
	public static bool paid;
	/// <summary>Stand-in only, optional: the price text shown for a sku.</summary>
	public static Dictionary<string, string> prices;

	// Bought and not consumed yet.
	static readonly HashSet<string> _owned = new HashSet<string>();
	static int _tokens;

	static GoogleIAB()
	{
		EngineHost.OnReset += _reset;
	}

	static void _reset()
	{
		paid = false;
		prices = null;
		_owned.Clear();
		_tokens = 0;
	}

	/// <summary>Billing is supported: raises billingSupportedEvent at once.</summary>
	public static void init(string publicKey)
	{
		GoogleIABManager._billingSupported();
	}

	/// <summary>Answers on the next frame with a GoogleSkuInfo per sku and no purchases.</summary>
	public static void queryInventory(string[] skus)
	{
		var infos = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			var info = new GoogleSkuInfo { productId = sku, title = sku, description = sku, type = "inapp" };
			if (prices != null && prices.ContainsKey(sku))
			{
				info.price = prices[sku];
			}
			else
			{
				info.price = "$0.99";
				info.priceAmountMicros = 990000;
				info.priceCurrencyCode = "USD";
			}
			infos.Add(info);
		}
		GoogleIABManager._later(() => GoogleIABManager._queryInventorySucceeded(new List<GooglePurchase>(), infos));
	}

	/// <summary>Answers on the next frame: purchaseFailedEvent when owned (not consumed) or unpaid, else purchaseSucceededEvent.</summary>
	public static void purchaseProduct(string sku)
	{
		if (_owned.Contains(sku))
		{
			GoogleIABManager._later(() => GoogleIABManager._purchaseFailed("Unable to buy item (response: 7:Item Already Owned)", 7));
			return;
		}
		if (!paid)
		{
			GoogleIABManager._later(() => GoogleIABManager._purchaseFailed("Purchase not paid (response: 6:Error)", 6));
			return;
		}

		_owned.Add(sku);
		_tokens++;
		var purchase = new GooglePurchase { productId = sku, packageName = PACKAGE_NAME, purchaseToken = "token-" + _tokens + "-" + sku };
		GoogleIABManager._later(() => GoogleIABManager._purchaseSucceeded(purchase));
	}

	/// <summary>Answers on the next frame: succeeded for a bought sku, failed when the sku is not owned.</summary>
	public static void consumeProduct(string sku)
	{
		if (!_owned.Remove(sku))
		{
			GoogleIABManager._later(() => GoogleIABManager._consumePurchaseFailed("Item not owned (response: 8:Item not owned)"));
			return;
		}

		var purchase = new GooglePurchase { productId = sku, packageName = PACKAGE_NAME, purchaseToken = "consumed-" + sku };
		GoogleIABManager._later(() => GoogleIABManager._consumePurchaseSucceeded(purchase));
	}
}
