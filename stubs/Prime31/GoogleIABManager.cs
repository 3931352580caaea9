// Stand-in for Prime31's GoogleIABManager (the billing plug-in's events, delivered by a kept object's Update).
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIABManager : MonoBehaviour
{
	/// <summary>
	/// Only billingSupportedEvent, queryInventorySucceededEvent, purchaseSucceededEvent,
	/// purchaseFailedEvent and the two consume events ever fire here. billingNotSupportedEvent,
	/// queryInventoryFailedEvent and purchaseCompleteAwaitingVerificationEvent are never raised,
	/// while the plug-in raises them from the store's answers.
	/// </summary>
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	static GoogleIABManager _instance;
	static readonly List<Action> _pending = new List<Action>();

	static GoogleIABManager()
	{
		EngineHost.OnReset += _reset;
	}

	static void _reset()
	{
		billingSupportedEvent = null;
		billingNotSupportedEvent = null;
		queryInventorySucceededEvent = null;
		queryInventoryFailedEvent = null;
		purchaseCompleteAwaitingVerificationEvent = null;
		purchaseSucceededEvent = null;
		purchaseFailedEvent = null;
		consumePurchaseSucceededEvent = null;
		consumePurchaseFailedEvent = null;
		_pending.Clear();
		_instance = null;
	}

	/// <summary>Runs answer in the next frame's Update, as the store answers later.</summary>
	internal static void _later(Action answer)
	{
		_pending.Add(answer);
		if (_instance == null)
		{
			var go = new GameObject("GoogleIABManager");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<GoogleIABManager>();
		}
	}

	void Update()
	{
		var answers = new List<Action>(_pending);
		_pending.Clear();
		foreach (Action answer in answers)
		{
			answer();
		}
	}

	internal static void _billingSupported()
	{
		if (billingSupportedEvent != null) billingSupportedEvent();
	}

	internal static void _queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
	}

	internal static void _purchaseSucceeded(GooglePurchase purchase)
	{
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
	}

	internal static void _purchaseFailed(string error, int response)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
	}

	internal static void _consumePurchaseSucceeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
	}

	internal static void _consumePurchaseFailed(string error)
	{
		if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
	}
}
