/*
 * Handles Google Play in-app purchases as a chain of event handlers, each step started by the
 * previous step's event or by a store callback. The steps share productID, tickID and receiptID
 * from PurchaseManager. A non-empty productID marks a purchase as under way, and every failure or
 * cancel path clears it so a new purchase can start. RegisterEvents must run before any of these
 * events are broadcast, and UnRegisterEvents removes the same listeners. A consumed purchase is
 * saved under its ticket id before verification is requested, so the record outlives the request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Telmeno;

/// <summary>
/// Google Play purchase flow. The store is connected by init, then its inventory is asked for on the
/// next "PurchaseManagerConnectToStore". StartPurchase asks the server for a ticket; the ticket's
/// "PurchaseProduct" buys the product, a bought product is consumed, and the consumed purchase is
/// recorded and sent to the server to verify.
/// </summary>
public class GoogleIABPurchaseManager : PurchaseManager
{
    /// <summary>
    /// Passed to GoogleIAB.init on the first PurchaseManagerConnectToStore call.
    /// </summary>
    public string publicKey = string.Empty;
    /// <summary>
    /// Set on the first connect call and not cleared by Init, so later connect events only query
    /// the inventory.
    /// </summary>
    private bool bStoreInited = false;

    public override void RegisterEvents(GameObject gameObject)
    {
        // The base registration runs first, then this class's own listeners. UnRegisterEvents
        // removes the same event and handler pairs.
        RegEvent(gameObject);

        EventManager.AddEventListener(gameObject, "SetTicketID", SetTicketID);
        EventManager.AddEventListener(gameObject, "SetProductID", SetProductID);
        EventManager.AddEventListener(gameObject, "StartPurchase", StartPurchase);
        EventManager.AddEventListener(gameObject, "PurchaseProduct", PurchaseProduct);
        EventManager.AddEventListener(gameObject, "GooglePlayPurchaseSuccess", GooglePlayPurchaseSuccess);
        EventManager.AddEventListener(gameObject, "GooglePlayConsumeSuccess", GooglePlayConsumeSuccess);
        EventManager.AddEventListener(gameObject, "PurchaseSuccess", PurchaseSuccess);

        EventManager.AddEventListener(gameObject, "CheckUnfinishedPurchasing", CheckUnfinishedPurchasing);
        EventManager.AddEventListener(gameObject, "RestoreUnfinishedPurchasing", RestoreUnfinishedPurchasing);

        EventManager.AddEventListener(gameObject, "GooglePlayPurchaseFailed", GooglePlayPurchaseFailed);
        EventManager.AddEventListener(gameObject, "GooglePlayPurchaseCancelled", GooglePlayPurchaseCancelled);
        // A cancelled consume goes to the same handler as a cancelled purchase: the loading window
        // closes and productID is cleared.
        EventManager.AddEventListener(gameObject, "GooglePlayConsumeCancelled", GooglePlayPurchaseCancelled);

        EventManager.AddEventListener(gameObject, "PurchaseManagerConnectToStore", PurchaseManagerConnectToStore);
        EventManager.AddEventListener(gameObject, "BuyNow", BuyNow);
    }

    public override void Init()
    {
        // Only the fail count and the timer are reset; productID and bStoreInited keep their
        // values.
        numOfFails = 0;
        purchaseTimer = 0;
    }

    public override void UnRegisterEvents(GameObject gameObject)
    {
        UnRegEvent(gameObject);

        EventManager.RemoveEventListener(gameObject, "SetTicketID", SetTicketID);
        EventManager.RemoveEventListener(gameObject, "SetProductID", SetProductID);
        EventManager.RemoveEventListener(gameObject, "StartPurchase", StartPurchase);
        EventManager.RemoveEventListener(gameObject, "PurchaseProduct", PurchaseProduct);
        EventManager.RemoveEventListener(gameObject, "GooglePlayPurchaseSuccess", GooglePlayPurchaseSuccess);
        EventManager.RemoveEventListener(gameObject, "GooglePlayConsumeSuccess", GooglePlayConsumeSuccess);
        EventManager.RemoveEventListener(gameObject, "PurchaseSuccess", PurchaseSuccess);

        EventManager.RemoveEventListener(gameObject, "CheckUnfinishedPurchasing", CheckUnfinishedPurchasing);
        EventManager.RemoveEventListener(gameObject, "RestoreUnfinishedPurchasing", RestoreUnfinishedPurchasing);

        EventManager.RemoveEventListener(gameObject, "GooglePlayPurchaseFailed", GooglePlayPurchaseFailed);
        EventManager.RemoveEventListener(gameObject, "GooglePlayPurchaseCancelled", GooglePlayPurchaseCancelled);
        EventManager.RemoveEventListener(gameObject, "GooglePlayConsumeCancelled", GooglePlayPurchaseCancelled);

        EventManager.RemoveEventListener(gameObject, "PurchaseManagerConnectToStore", PurchaseManagerConnectToStore);
        EventManager.RemoveEventListener(gameObject, "BuyNow", BuyNow);
    }

    /// <summary>
    /// The first call connects to the store; the store's billingSupportedEvent sends this event
    /// again, and every later call asks for the inventory of the shop table's Google products.
    /// </summary>
    public override bool PurchaseManagerConnectToStore(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (bStoreInited == false)
        {
            bStoreInited = true;
            GoogleIAB.init(publicKey);
            return true;
        }

        // Each Google product id is added once, and items with a null or empty id are skipped. For
        // example, three shop items using ids a, a and b query ["a", "b"].
        List<string> skus = new List<string>();
        if (ShopItemTableManager.instance != null)
        {
            foreach (DictionaryEntry itemTemp in ShopItemTableManager.instance.ShopItemTableList)
            {
                ShopItem pShopItem = itemTemp.Value as ShopItem;
                if (pShopItem.productIdGoogle != null && pShopItem.productIdGoogle != string.Empty && !skus.Contains(pShopItem.productIdGoogle))
                {
                    skus.Add(pShopItem.productIdGoogle);
                }
            }
        }
        GoogleIAB.queryInventory(skus.ToArray());
        return true;
    }

    /// <summary>
    /// paramString is the shop item key. Without a network, store or server the purchase is not
    /// started; a missing server connection offers the retry dialog for this item.
    /// </summary>
    public override bool StartPurchase(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        // A non-empty productID means an earlier purchase has not finished. The new request only
        // shows the error dialog and returns false, so the earlier purchase is left as it was.
        if (productID != null && productID != string.Empty)
        {
            Debug.Log("Purchasing not finished, try again later.");

            DialogSystem.RequestDialog("DialogOK",
                                       ConversationTextManager.GetText("PurchaseError"),
                                       string.Empty,
                                       string.Empty,
                                       new string[] { "CMD_BROADCAST_EVENT", "DialogOKSetLabel", ConversationTextManager.GetText("PurchaseErrorTitle") });
            return false;
        }

        Debug.Log("preparing to purchase product: " + paramString);
        // A null product id starts nothing, and because 1008 treats null as idle, the next
        // StartPurchase is not blocked.
        productID = ShopItemTableManager.instance.GetProductId(paramString);
        if (productID != null)
        {
            if (developing == true)
            {
                // When developing is true, the product's reward event is broadcast at once, with
                // no store or server step, and the state is cleared straight away.
                EventManager.Broadcast(ShopItemTableManager.instance.GetEventNameProductId(productID), null, false, productID, null, Vector2.zero);
                productID = string.Empty;
                purchaseTimer = 0;
            }
            else
                if (CheckNetWork(paramString) == false)
                {
                    // Clearing productID here keeps a failed network check from blocking the next
                    // StartPurchase at 1008.
                    productID = string.Empty;
                }
                else
                {
                    EventManager.Broadcast("LoadPurchasingWindow", null, true, string.Empty, null, Vector2.zero);
                    EventManager.Broadcast("SetSystemLoadingLabel", null, true, ConversationTextManager.GetText("Wait2Buy"), null, Vector2.zero);
                    // productID stays set while the ticket is requested, because PurchaseProduct
                    // and the success handlers read it later.
                    ServerSessionMgr.GetGooglePlayTicket(productID);
                }
        }
        return true;
    }

    /// <summary>
    /// Sent once the server has given the ticket; the ticket goes with the purchase as its payload.
    /// </summary>
    public override bool PurchaseProduct(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("purchase product: " + productID);
        // The server's ticket id goes to GoogleIAB.purchaseProduct as the second argument, so the
        // purchase is tied to that ticket.
        GoogleIAB.purchaseProduct(productID, tickID);
        return true;
    }

    public bool GooglePlayPurchaseSuccess(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("google play purchase product success: " + productID);
        // The product is consumed as soon as the purchase succeeds. A product that is not consumed
        // cannot be bought again on Google Play.
        GoogleIAB.consumeProduct(productID);
        return true;
    }

    /// <summary>
    /// paramString is the order id and paramEX[0] the purchase's signature and originalJson. The
    /// record keeps them until the server has verified the purchase.
    /// </summary>
    public bool GooglePlayConsumeSuccess(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("google play consume product success!!!");
        Dictionary<string, object> parameter = (Dictionary<string, object>)paramEX[0];
        // Kept in the field because SendVerifyMessage sends receiptID, not the copy saved in the
        // record.
        receiptID = (string)parameter["originalJson"];

        // for recording the transaction
        Dictionary<string, object> purchaseRecord = new Dictionary<string, object>();
        purchaseRecord["productID"] = productID;
        purchaseRecord["ticketID"] = tickID;
        purchaseRecord["transactionID"] = paramString;
        purchaseRecord["transactionReceipt"] = receiptID;
        purchaseRecord["signature"] = parameter["signature"];
        purchaseRecord["quantity"] = 1;
        // The status is the string "false" because the server has not yet verified the purchase.
        // The record is saved under tickID, which is also the key SendVerifyMessage uses to read
        // it back.
        purchaseRecord["status"] = "false";
        SaveSlot.instance.SaveData(SaveSlot.savetype.PURCHASE_RECORDs, purchaseRecord, tickID);

        // The record is saved before the verify message is sent, so the purchase is kept even if
        // verification does not complete.
        SendVerifyMessage();
        purchaseTimer = timeOut;

        return true;
    }

    public bool GooglePlayPurchaseFailed(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("GooglePlayPurchaseFailed: " + productID);
        // The purchase is abandoned: the loading window closes, and clearing productID lets the
        // player try again.
        EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);
        productID = string.Empty;
        return true;
    }

    public bool GooglePlayPurchaseCancelled(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("GooglePlayPurchaseCancelled: " + productID);
        EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);
        productID = string.Empty;
        return true;
    }

    /// <summary>
    /// Sends the signature and originalJson of the ticket's purchase record.
    /// </summary>
    protected override bool SendVerifyMessage()
    {
        Dictionary<string, object> gpRecord = new Dictionary<string, object>();
        Dictionary<string, object> thisRecord = SaveSlot.instance.GetAPurchaseRecord(tickID);
        // The signature is read back from the ticket's saved record, or is an empty string when
        // there is no record or no signature entry.
        gpRecord["signature"] = (thisRecord != null && thisRecord.ContainsKey("signature")) ? thisRecord["signature"] : string.Empty;
        // originalJson comes from receiptID, which GooglePlayConsumeSuccess set for the current
        // purchase.
        gpRecord["originalJson"] = receiptID;
        // developing is passed along with the ticket and the record to
        // ServerSessionMgr.CheckGooglePlayTicket.
        ServerSessionMgr.CheckGooglePlayTicket(tickID, gpRecord, developing);
        return true;
    }
};
