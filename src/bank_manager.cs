/*
 * Wraps the Prime31 Google Play billing plugin: init subscribes to GoogleIABManager events and
 * starts billing, and the handlers turn plugin results into this class's enums and stored
 * callbacks. get_products caches the inventory after the first successful query and answers later
 * calls from the cache, filtered by the requested identifiers. A purchase confirmed by the plugin
 * is then sent through main.pfsapi.PurchaseAndroid, and the stored purchase callback reports
 * success only after that server call accepts it. Purchase and consume each keep a single pending
 * callback and SKU, so a new call replaces the previous one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class bank_manager
{
	public enum product_purchase_results
	{
		success,
		canceled,
		failed
	}
	
	public enum product_retrieve_results
	{
		success,
		connection_problems,
		cant_purchase
	}
	
	protected enum product_retrieve_states
	{
		success,
		not_called,
		pending,
		cant_connect,
		cant_purchase,
		failed
	}
	
	/// <summary>
	/// Set only by the billing-supported event, not by init, so get_products calls init again until
	/// the plugin confirms support.
	/// </summary>
	protected bool _is_inited = false;

    List<GoogleSkuInfo> _products;
    /// <summary>
    /// Callbacks waiting on the inventory query, each mapped to the identifiers it asked for;
    /// emptied once the query succeeds.
    /// </summary>
    Dictionary<Action<product_retrieve_results, List<GoogleSkuInfo>>, string[]> _product_request_queue;
    protected product_retrieve_states _product_request_state = product_retrieve_states.not_called;
	protected Action<product_purchase_results, string> _purchase_callback;
	protected Action<string, product_purchase_results> _restore_transaction_callback;
    protected Action<product_purchase_results, string> _consume_callback;
	protected string _purchase_callback_product_identifier;
	protected string _consume_callback_product_identifier;
	protected bool _is_restoring_transactions = false;
	protected bool _is_active_purchase = false;
	
	public bank_manager()
	{
	}
	
	public void init()
	{
		if(!_is_inited)
		{
			_product_request_queue = new Dictionary<Action<product_retrieve_results, List<GoogleSkuInfo>>, string[]>();

			GoogleIABManager.billingSupportedEvent += _billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += _billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += _queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += _queryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += _purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent += _purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += _purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += _consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += _consumePurchaseFailedEvent;
			
			string base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
			
			GoogleIAB.init(base64EncodedPublicKey);
		}
	}
	
	public bool is_can_make_payments
	{
		// Reports true without consulting billing support.
		get{return true;}
	}

    private void _billingSupportedEvent()
    {
        Debug.Log("_billingSupportedEvent");
        _is_inited = true;
    }

    private void _billingNotSupportedEvent(string msg)
    {
        Debug.Log("_billingNotSupportedEvent");
    }

    private void _queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
    {
        Debug.Log("_queryInventorySucceededEvent");
        _products = skuInfos;
        _product_request_state = product_retrieve_states.success;

        foreach (GoogleSkuInfo p in _products)
        {
            Debug.Log("title: " + p.title + "   productId: " + p.productId + "   type: " + p.type + "   priceCurrencyCode: " + p.priceCurrencyCode + "   priceAmountMicros: " + p.priceAmountMicros + "   price: " + p.price + "   description: " + p.description);
        }

        // Each queued callback gets only its own products: one that asked for a and b, when the
        // store returned a, b and c, receives a and b.
        foreach (Action<product_retrieve_results, List<GoogleSkuInfo>> clback in _product_request_queue.Keys)
        {
            clback(product_retrieve_results.success, _products.Where(a => _product_request_queue[clback].Contains(a.productId)).ToList());
        }
        _product_request_queue.Clear();
    }

    private void _queryInventoryFailedEvent(string msg)
    {
        Debug.Log("_queryInventoryFailedEvent");
    }

    private void _purchaseCompleteAwaitingVerificationEvent(string msg1, string msg2)
    {
        Debug.Log("_purchaseCompleteAwaitingVerificationEvent");
    }

    private void _purchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("_purchaseSucceededEvent");
		// Plugin success is not reported yet; the server must accept the purchase token, and
		// _on_purchase_server_callback then reports it.
		main.pfsapi.PurchaseAndroid(purchase.purchaseToken, purchase.packageName, purchase.productId, _on_purchase_server_callback);
    }
	
	protected void _on_purchase_server_callback(string productIdentifier)
	{
		if(_purchase_callback != null)
		{
			// Reports the SKU stored by purchase rather than the one the server call passes, then
			// clears the callback so it fires once.
			_purchase_callback(product_purchase_results.success, _purchase_callback_product_identifier);
		}
		_purchase_callback = null;
	}

    private void _purchaseFailedEvent(string msg, int param)
    {
        Debug.Log("_purchaseFailedEvent:" + msg);
        if (_purchase_callback != null)
        {
			// Matches the plugin's exact message text: the user-cancel message maps to canceled,
			// the already-owned message to success, and anything else to failed.
			if(msg == "User canceled. (response: -1005:User cancelled)")
			{
				_purchase_callback(product_purchase_results.canceled, _purchase_callback_product_identifier);
			}
            else if (msg == "Unable to buy item (response: 7:Item Already Owned)")
            {
                _purchase_callback(product_purchase_results.success, _purchase_callback_product_identifier);
            }
			else
			{
				_purchase_callback(product_purchase_results.failed, _purchase_callback_product_identifier);
			}
        }
        _purchase_callback = null;
    }

    private void _consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("_consumePurchaseSucceededEvent");
        if (_consume_callback != null)
        {
            _consume_callback(product_purchase_results.success, _consume_callback_product_identifier);
        }
        _consume_callback = null;
    }

    private void _consumePurchaseFailedEvent(string msg)
    {
        Debug.Log("_consumePurchaseFailedEvent");
        if (_consume_callback != null)
        {
            _consume_callback(product_purchase_results.failed, _consume_callback_product_identifier);
        }
        _consume_callback = null;
    }
	
	public void get_products(Action<product_retrieve_results, List<GoogleSkuInfo>> clback, string[] product_identifiers)
	{
		if(!_is_inited)
		{
            Debug.Log("bank manager init");
			init();
		}

        // A cached inventory answers immediately without a new store query.
        if (_product_request_state == product_retrieve_states.success)
        {
            Debug.Log("product requst already done. calling callback with success result");
            foreach (GoogleSkuInfo p in _products)
            {
                Debug.Log("title: " + p.title + "   productId: " + p.productId + "   type: " + p.type + "   priceCurrencyCode: " + p.priceCurrencyCode + "   priceAmountMicros: " + p.priceAmountMicros + "   price: " + p.price + "   description: " + p.description);
            }
            clback(product_retrieve_results.success, _products.Where(a=> product_identifiers.Contains(a.productId)).ToList());
        }
        else if (_product_request_state == product_retrieve_states.not_called || _product_request_state == product_retrieve_states.failed)
        {
            Debug.Log("starting bank products request");
            // Only not_called and failed start a query; the queued callback is answered later by
            // _queryInventorySucceededEvent.
            GoogleIAB.queryInventory(product_identifiers);
			Debug.Log("_products: " + _products);
            _product_request_state = product_retrieve_states.pending;
            _product_request_queue.Add(clback, product_identifiers);
        }
	}
	
	public void purchase(Action<product_purchase_results, string> clback, string sku)
	{
        Debug.Log("Purchase!!!");
		// Starting a purchase drops any restore state and records the callback and SKU that the
		// result handlers report.
		_restore_transaction_callback = null;
		_is_restoring_transactions = false;
		_is_active_purchase = true;
		
		_purchase_callback = clback;
		_purchase_callback_product_identifier = sku;
		GoogleIAB.purchaseProduct(sku);
	}

    public void consume(string sku, Action<product_purchase_results, string> clback)
    {
		// Only one consume is tracked; a second call before the first result replaces this
		// callback and SKU.
		_consume_callback = clback;
		_consume_callback_product_identifier = sku;
        GoogleIAB.consumeProduct(sku);
    }
}
