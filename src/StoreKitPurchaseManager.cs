/*
 * StoreKit flavour of PurchaseManager that wires its handlers to named events on a game object.
 * StartPurchase claims the shared productID slot, refusing while another purchase is in flight;
 * ApplePurchaseSuccess saves a purchase record with status "false", sends the ticket and receipt
 * for verification and arms the timeout. The verification reply is handled by the inherited
 * PurchaseSuccess, while the failed, cancelled and restore-failed events clear productID and close
 * the loading view. RegisterEvents and UnRegisterEvents must list the same event names and
 * delegates so every subscription is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Telmeno;
public class StoreKitPurchaseManager : PurchaseManager
{
    /// <summary>
    /// Adds the shared handlers through RegEvent first, then this platform's own.
    /// </summary>
    public override void RegisterEvents(GameObject gameObject)
    {
        RegEvent(gameObject);

        EventManager.AddEventListener(gameObject, "SetTicketID", SetTicketID);
        EventManager.AddEventListener(gameObject, "SetProductID", SetProductID);
        EventManager.AddEventListener(gameObject, "StartPurchase", StartPurchase);
        EventManager.AddEventListener(gameObject, "PurchaseProduct", PurchaseProduct);
        EventManager.AddEventListener(gameObject, "ApplePurchaseSuccess", ApplePurchaseSuccess);
        EventManager.AddEventListener(gameObject, "PurchaseSuccess", PurchaseSuccess);

        EventManager.AddEventListener(gameObject, "CheckUnfinishedPurchasing", CheckUnfinishedPurchasing);
        EventManager.AddEventListener(gameObject, "RestoreUnfinishedPurchasing", RestoreUnfinishedPurchasing);

        EventManager.AddEventListener(gameObject, "ApplePurchaseFailed", ApplePurchaseFailed);
        EventManager.AddEventListener(gameObject, "ApplePurchaseCancelled", ApplePurchaseCancelled);
        EventManager.AddEventListener(gameObject, "AppleRestoreTransactionsFailed", AppleRestoreTransactionsFailed);

        EventManager.AddEventListener(gameObject, "PurchaseManagerConnectToStore", PurchaseManagerConnectToStore);
        EventManager.AddEventListener(gameObject, "BuyNow", BuyNow);
    }

    /// <summary>
    /// Resets only the failure count and timer, as the base does.
    /// </summary>
    public override void Init()
    {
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
        EventManager.RemoveEventListener(gameObject, "ApplePurchaseSuccess", ApplePurchaseSuccess);
        EventManager.RemoveEventListener(gameObject, "PurchaseSuccess", PurchaseSuccess);
        
        EventManager.RemoveEventListener(gameObject, "CheckUnfinishedPurchasing", CheckUnfinishedPurchasing);
        EventManager.RemoveEventListener(gameObject, "RestoreUnfinishedPurchasing", RestoreUnfinishedPurchasing);
        
        EventManager.RemoveEventListener(gameObject, "ApplePurchaseFailed", ApplePurchaseFailed);
        EventManager.RemoveEventListener(gameObject, "ApplePurchaseCancelled", ApplePurchaseCancelled);
        EventManager.RemoveEventListener(gameObject, "AppleRestoreTransactionsFailed", AppleRestoreTransactionsFailed);
        
        EventManager.RemoveEventListener(gameObject, "PurchaseManagerConnectToStore", PurchaseManagerConnectToStore);
        EventManager.RemoveEventListener(gameObject, "BuyNow", BuyNow);
    }

    public override bool PurchaseManagerConnectToStore(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        return true;
    }

    /// <summary>
    /// Rejects with an error dialog while productID is set. Otherwise resolves paramString, a shop
    /// key, to a product ID; developing mode grants the item at once and frees the slot, else a
    /// failed network check frees it. An unknown key leaves productID null and still returns true.
    /// </summary>
    public override bool StartPurchase(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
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
        productID = ShopItemTableManager.instance.GetProductId(paramString);
        if (productID != null)
        {
            // Developing mode skips the store and verification entirely.
            if (developing == true)
            {
                EventManager.Broadcast(ShopItemTableManager.instance.GetEventNameProductId(productID), null, false, productID, null, Vector2.zero);
                productID = string.Empty;
                purchaseTimer = 0;
            }
            else
                if (ServerSessionMgr.CheckNetWork(7, false) == false)
                {
                    // Frees the slot so a later StartPurchase is not refused as unfinished.
                    productID = string.Empty;
                }
        }
        return true;
    }

    /// <summary>
    /// Only logs the product currently held.
    /// </summary>
    public override bool PurchaseProduct(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("purchase product: " + productID);
        return true;
    }

    /// <summary>
    /// Clears only productID and the loading view; tickID, receiptID and the timer keep their
    /// values.
    /// </summary>
    public bool ApplePurchaseFailed(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("apple purchApplePurchaseFaile: " + productID);
        EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);
        productID = string.Empty;
        return true;
    }
    /// <summary>
    /// Same cleanup as ApplePurchaseFailed for a cancelled purchase.
    /// </summary>
    public bool ApplePurchaseCancelled(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("ApplePurchaseCancelled: " + productID);
        EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);
        productID = string.Empty;
        return true;
    }
    /// <summary>
    /// Same cleanup again for a failed restore.
    /// </summary>
    public bool AppleRestoreTransactionsFailed(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("AppleRestoreTransactionsFailed: " + productID);
        EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);
        productID = string.Empty;
        return true;
    }

    /// <summary>
    /// Takes the receipt from paramString and the transaction details from a dictionary in
    /// paramEX[0], which must hold productID, transactionID, transactionReceipt and quantity keys.
    /// </summary>
    public bool ApplePurchaseSuccess(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("apple purchase product success!!!");
        // finished transaction
        receiptID = paramString;

        // for recording the transaction
        Dictionary<string, object> parameter = (Dictionary<string, object>)paramEX[0];
        // Status "false" marks the record unverified, so CheckUnfinishedPurchasing can find it if
        // verification never completes.
        Dictionary<string, object> purchaseRecord = new Dictionary<string, object>();
        purchaseRecord["productID"] = parameter["productID"];
        purchaseRecord["ticketID"] = tickID;
        purchaseRecord["transactionID"] = parameter["transactionID"];
        purchaseRecord["transactionReceipt"] = parameter["transactionReceipt"];
        purchaseRecord["quantity"] = parameter["quantity"];
        purchaseRecord["status"] = "false";
        // Saved under tickID before verification, so PurchaseSuccess can find and update it by the
        // same key.
        SaveSlot.instance.SaveData(SaveSlot.savetype.PURCHASE_RECORDs, purchaseRecord, tickID);

        SendVerifyMessage();
        // Arms the timeout once the request is sent; Update resets the purchase if no success
        // clears it first.
        purchaseTimer = timeOut;

        return true;
    }

    /// <summary>
    /// Sends the ticket, receipt and developing flag through ServerSessionMgr; always returns true.
    /// </summary>
    protected override bool SendVerifyMessage()
    {
        ServerSessionMgr.CheckAppleTicket(tickID, receiptID, developing);
        return true;
    }
};
