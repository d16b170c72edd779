/*
 * Connects the Prime31 Google billing plugin to the game. RegisterCallBacks attaches handlers to
 * GoogleIABManager's static events, and a successful inventory query replaces the static SKU and
 * purchase lists that IsReady, SetPrice, IsProductOwned and ConsumeProduct read. Each SKU's price
 * becomes override text in ConversationTextManager under that SKU's conversation keyword, but only
 * after InitStage reports all stages finished. Until then SetPrice can be called again later.
 * Billing support, purchase results and consume results are passed on as named
 * Telmeno.EventManager broadcasts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Prime31;

public class GoogleIABEventListener : PurchaseEventListener {

    /// <summary>
    /// Static, so every instance and the static helpers share one list. It stays null until Init
    /// runs or an inventory query succeeds, and each query result replaces it entirely.
    /// </summary>
    protected static List<GoogleSkuInfo> _products = null;
    protected static List<GooglePurchase> _purchases;
    /// <summary>
    /// Set to true only after prices have been written to ConversationTextManager. No shown code
    /// sets it back to false.
    /// </summary>
    private static bool bIsPriceSet = false;

    public GoogleIABEventListener()
	{
    }

    /// <summary>
    /// Both lists become empty, so IsReady returns false until an inventory query delivers at least
    /// one SKU.
    /// </summary>
    public override void Init()
    {
        _products       = new List<GoogleSkuInfo>();
        _purchases		= new List<GooglePurchase>();
    }
    /// <summary>
    /// Readiness means at least one SKU is known. A null list returns false, and so does a query
    /// that returned zero SKUs.
    /// </summary>
    public override bool IsReady()
    {
        if (_products == null)
        {
            return false;
        }

        if(_products.Count > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    public override bool IsPriceSet()
    {
        return bIsPriceSet;
    }
    /// <summary>
    /// The handlers are instance methods, so UnRegisterCallBacks must run on the same instance to
    /// detach them. Registering twice attaches each handler twice.
    /// </summary>
    public override void RegisterCallBacks()
    {
        GoogleIABManager.billingSupportedEvent              += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent           += billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent       += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent          += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent             += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent                += purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent      += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent         += consumePurchaseFailedEvent;
    }

    public override void UnRegisterCallBacks()
    {
        GoogleIABManager.billingSupportedEvent              -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent           -= billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent       -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent          -= queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent             -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent                -= purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent      -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent         -= consumePurchaseFailedEvent;
    }

    void billingSupportedEvent()
	{
		Debug.Log( "billingSupportedEvent" );
        Telmeno.EventManager.Broadcast("PurchaseManagerConnectToStore", null, true, string.Empty, null, Vector2.zero);
    }
	
	
	void billingNotSupportedEvent( string error )
	{
        Debug.Log("billingNotSupportedEvent: " + error);
    }
	
	
	void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		Debug.Log( string.Format( "queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count ) );
        Prime31.Utils.logObject(purchases);
        Prime31.Utils.logObject(skus);

        // The lists passed in by the plugin are stored as they are, replacing any earlier results.
        _products = skus;
        _purchases = purchases;

        // If initialisation is unfinished, no prices are applied and bIsPriceSet stays false.
        // SetPrice can apply them from the stored list later.
        if( InitStage.IsAllFinished( ) )
        {
            foreach (var item in skus)
            {
                Debug.Log(item.ToString() + "\n");
                ConversationTextManager.SetOverrideText(ShopItemTableManager.instance.GetConversationKeyword(item.productId), item.price);
            }

            bIsPriceSet = true;
        }


	}

    /// <summary>
    /// Returns true whenever SKUs are available, even if InitStage is unfinished and nothing was
    /// written. Callers must check IsPriceSet to learn whether prices were applied.
    /// </summary>
    public override bool SetPrice()
    {
        if (!IsReady())
        {
            return false;
        }
        else
        {
            if (InitStage.IsAllFinished())
            {
                foreach (var item in _products)
                {
                    Debug.Log(item.ToString() + "\n");
                    ConversationTextManager.SetOverrideText(ShopItemTableManager.instance.GetConversationKeyword(item.productId), item.price);
                }
                bIsPriceSet = true;
            }

            return true;
        }
    }
	
	void queryInventoryFailedEvent( string error )
	{
		Debug.Log( "queryInventoryFailedEvent: " + error );
	}
	
	void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
		Debug.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
	}
	
	void purchaseFailedEvent( string error )
	{
		Debug.Log( "purchaseFailedEvent: " + error );
        Telmeno.EventManager.Broadcast("GooglePlayPurchaseFailed", null, true, string.Empty, null, Vector2.zero);
    }

    void purchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("purchaseSucceededEvent: " + purchase);

        // Only the Purchased state broadcasts success and Cancelled broadcasts a cancellation.
        // Refunded triggers nothing.
        if( purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased )
        {
            Debug.Log("purchase signature: " + purchase.signature);
            Debug.Log("purchase originalJson: " + purchase.originalJson);

            Telmeno.EventManager.Broadcast("GooglePlayPurchaseSuccess", null, true, string.Empty, null, Vector2.zero);
        }
        else if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Cancelled)
        {
            Telmeno.EventManager.Broadcast("GooglePlayPurchaseCancelled", null, true, string.Empty, null, Vector2.zero);
        }
        else if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Refunded)
        {

        }
    }

    /// <summary>
    /// Linear scan that needs both an exact productId match and the Purchased state. A null list
    /// returns false.
    /// </summary>
    public static bool IsProductOwned(String sPId)
    {
        Debug.Log("IsProductOwned: " + sPId);

        if (_purchases == null)
        {
            Debug.Log("_purchases null!!!");
            return false;
        }

        foreach (var purchase in _purchases)
        {
            if( purchase.productId == sPId && purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased )
            {
                return true;  
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the first owned entry for the product from the local list only. It makes no call to
    /// the store.
    /// </summary>
    public static bool ConsumeProduct(String sPId)
    {
        Debug.Log("ConsumeProduct: " + sPId);

        if (_purchases == null)
        {
            Debug.Log("_purchases null!!!");
            return false;
        }

        foreach (var purchase in _purchases)
        {
            if (purchase.productId == sPId && purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
            {
                // Returning right after Remove stops the foreach from advancing over the modified
                // list, which would throw InvalidOperationException.
                _purchases.Remove(purchase);
                return true;
            }
        }
        return false;
    }
    
	void consumePurchaseFailedEvent( string error )
	{
		Debug.Log( "consumePurchaseFailedEvent: " + error );
	}
	
	/// <summary>
	/// For a Purchased result, the broadcast passes the orderId as its string argument and the
	/// signature and originalJson in a dictionary wrapped in an object array.
	/// </summary>
	void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
        Debug.Log("purchaseSucceededEvent: " + purchase);
        
        if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            Debug.Log("consume signature: " + purchase.signature);
            Debug.Log("consume originalJson: " + purchase.originalJson);

            dic["signature"] = purchase.signature;
            dic["originalJson"] = purchase.originalJson;

            Telmeno.EventManager.Broadcast("GooglePlayConsumeSuccess", null, true, purchase.orderId, new object[] { dic }, Vector2.zero);

        }
        else if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Cancelled)
        {
            Telmeno.EventManager.Broadcast("GooglePlayConsumeCancelled", null, true, string.Empty, null, Vector2.zero);
        }
        else if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Refunded)
        {

        }
    }
}
