/*
 * Drives one in-app purchase at a time through static state shared by every instance: a ticket ID,
 * product ID, receipt, failure count and timeout timer. A platform subclass registers the
 * handlers, fills productID when a purchase starts and calls SendVerifyMessage once a receipt
 * arrives. PurchaseSuccess then either re-sends verification up to maxNumOfFails times or, on
 * success, broadcasts the product's event and marks its saved purchase record done. A non-empty
 * productID marks a purchase in flight, and Update counts purchaseTimer down so a stalled
 * verification ends in ResetBuyingTimeout. Each ending path clears the shared fields so the next
 * purchase can start, and saved records with status "false" can be re-verified later through
 * CheckUnfinishedPurchasing and RestoreUnfinishedPurchasing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using AP;
using Telmeno;
using Object = UnityEngine.Object;

public class PurchaseManager
{
    /// <summary>
    /// Static, so every PurchaseManager instance and the static reset methods read and clear the
    /// same purchase state.
    /// </summary>
    protected static string tickID = string.Empty;
    protected static string productID = string.Empty;
    /// <summary>
    /// Product remembered when the store connection check fails, so Retry_Purchase can pass it to
    /// ServerSessionMgr.ReInitForPurchase.
    /// </summary>
    protected static string UnBuy_product = string.Empty;
    protected static string receiptID = string.Empty;
    /// <summary>
    /// Counts failed verification replies for the current purchase; PurchaseSuccess compares it
    /// with maxNumOfFails.
    /// </summary>
    protected static int numOfFails = 0;
    /// <summary>
    /// With 3, PurchaseSuccess re-sends verification after the first, second and third failure and
    /// gives up on the fourth.
    /// </summary>
    public int maxNumOfFails = 3;
    /// <summary>
    /// Seconds left before a pending verification is abandoned; 0 means no countdown is running.
    /// </summary>
    protected static float purchaseTimer = 0f;
    /// <summary>
    /// Value purchaseTimer is armed with after a verification request goes out, counted down in
    /// Update.
    /// </summary>
    public float timeOut = 90f;
    /// <summary>
    /// When true, the StoreKit StartPurchase grants the product without the store, and the flag is
    /// passed along with the verification request; BuyNow sets it.
    /// </summary>
    public bool developing = false;

    /// <summary>
    /// Hooks the two handlers shared by all platforms; UnRegEvent must remove the same delegates
    /// from the same object for the subscription to end.
    /// </summary>
    public void RegEvent(GameObject gameObject)
    {
        EventManager.AddEventListener(gameObject, "Retry_Purchase", Retry_Purchase);
        EventManager.AddEventListener(gameObject, "PurchaseGoldSuccess", PurchaseGoldSuccess);
    }
    public void UnRegEvent(GameObject gameObject)
    {
        EventManager.RemoveEventListener(gameObject, "Retry_Purchase", Retry_Purchase);
        EventManager.RemoveEventListener(gameObject, "PurchaseGoldSuccess", PurchaseGoldSuccess);
    }

    /// <summary>
    /// Credits the product's count from the shop table; the product ID arrives in paramString, and
    /// an ID missing from the table adds 0.
    /// </summary>
    public bool PurchaseGoldSuccess(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        MoneyMgr.Add(ShopItemTableManager.instance.GetProductCount(paramString).ToString(), MoneyType.PURCHASE, true);
        return true;
    }

    /// <summary>
    /// Re-initializes the session for UnBuy_product only when the first network check passes;
    /// otherwise it does nothing and still returns true.
    /// </summary>
    public bool Retry_Purchase(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (ServerSessionMgr.CheckNetWork(1, false))
        {
            EventManager.Broadcast("LoadServerConnectWindow", null, true, string.Empty, null, Vector2.zero);
            EventManager.Broadcast("SetServerLoadingLabel", null, true, ConversationTextManager.GetText("WaitToConnect"), null, Vector2.zero);
            ServerSessionMgr.ReInitForPurchase(UnBuy_product);
        }
        return true;
    }

    /// <summary>
    /// Empty here; a subclass subscribes its handlers to the event manager.
    /// </summary>
    public virtual void RegisterEvents(GameObject gameObject)
    {

    }

    /// <summary>
    /// Clears the failure count and timer but leaves the ID fields untouched.
    /// </summary>
    public virtual void Init()
    {
        numOfFails = 0;
        purchaseTimer = 0;
    }

    public virtual void UnRegisterEvents(GameObject gameObject)
    {

    }

    /// <summary>
    /// Closes three shop panels by broadcasting their destroy events.
    /// </summary>
    protected void CloseBuyPanel()
    {
        EventManager.Broadcast("DestroyBuyExtraPanel", null, true, string.Empty, null, Vector2.zero);
        EventManager.Broadcast("DestroyBuyHintPanel", null, true, string.Empty, null, Vector2.zero);
        EventManager.Broadcast("DestroyGetEnergy", null, true, string.Empty, null, Vector2.zero);
    }

    /// <summary>
    /// Runs three ServerSessionMgr checks in order and returns true only if all pass. If the first
    /// passes but the second fails, it remembers the product and shows a yes/no dialog whose yes
    /// event is Retry_Purchase; every failing path returns false.
    /// </summary>
    protected bool CheckNetWork(string product)
    {
        if (ServerSessionMgr.CheckNetWork(1, false))
        {
            if (ServerSessionMgr.CheckNetWork(4, true))
            {
                if (ServerSessionMgr.CheckNetWork(2, false))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                UnBuy_product = product;
                string sText = ConversationTextManager.GetText("NoPurchaseConnect");
                DialogSystem.RequestDialog("DialogYesNo", sText, "Retry_Purchase", "Chanel_Purchase", new string[] {});
            }
            return false;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// No-op default; a platform subclass overrides it.
    /// </summary>
    public virtual bool PurchaseManagerConnectToStore(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        return true;
    }

    /// <summary>
    /// Default accepts without claiming productID; the StoreKit subclass does the real work.
    /// </summary>
    public virtual bool StartPurchase(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        return true;
    }

    /// <summary>
    /// No-op default returning true.
    /// </summary>
    public virtual bool PurchaseProduct(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        return true;
    }

    /// <summary>
    /// Stores the ticket that later keys the saved purchase record and goes out with the
    /// verification request.
    /// </summary>
    public bool SetTicketID(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        tickID = paramString;
        return true;
    }

    /// <summary>
    /// Overwrites the in-flight product ID directly, which also changes what IsBuying reports.
    /// </summary>
    public bool SetProductID(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        productID = paramString;
        return true;
    }

    /// <summary>
    /// Sends nothing here; a platform subclass sends the ticket and receipt for server
    /// verification.
    /// </summary>
    protected virtual bool SendVerifyMessage()
    {
        return true;
    }

    /// <summary>
    /// Handles a verification reply: paramBool false counts one failure, true completes the
    /// purchase.
    /// </summary>
    public virtual bool PurchaseSuccess(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("purchase product success!!!");
        if (paramBool == false)
        {
            // purchase fail
            numOfFails++;
            // Retries while the count is within the limit, reusing the ticket and receipt still
            // held in the static fields.
            if (numOfFails <= maxNumOfFails)
            {
                SendVerifyMessage();
            }
            else
            {
                Debug.Log("ResetBuying in PurchaseSuccess()!!!");
                ResetBuyingTimeout(null);
            }
            // Returns false on a failed reply, whether it retried or reset.
            return false;
        }

        // finished successfully
        if (productID != null && productID != string.Empty)
        {
            // Reached only with a purchase in flight; a reply arriving after a reset finds
            // productID empty, changes nothing and still returns true.
            EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);
            
            // Grants the item by broadcasting the event name the shop table maps to this product
            // ID, with the ID in paramString.
            EventManager.Broadcast(ShopItemTableManager.instance.GetEventNameProductId(productID), null, false, productID, null, Vector2.zero);
            // The saved record is keyed by the ticket ID set through SetTicketID.
            Dictionary<string, object> thisRecord = SaveSlot.instance.GetAPurchaseRecord(tickID);
            if (thisRecord != null)
            {
                if (thisRecord.ContainsKey("status"))
                {
                    // Status holds the string "false" until verified; flipping it to "true" and
                    // saving makes a second success for the same ticket skip the save and the
                    // UI_Buy broadcast.
                    if(Convert.ToString(thisRecord["status"]) != "true")
                    {
                        thisRecord["status"] = "true";
                        Debug.Log("productID: " + thisRecord["productID"]);
                        Debug.Log("ticketID: " + thisRecord["ticketID"]);
                        Debug.Log("transactionID: " + thisRecord["transactionID"]);
                        Debug.Log("transactionReceipt: " + thisRecord["transactionReceipt"]);
                        Debug.Log("quantity: " + thisRecord["quantity"]);
                        Debug.Log("status: " + thisRecord["status"]);
                        SaveSlot.instance.SaveData(SaveSlot.savetype.PURCHASE_RECORDs, thisRecord, tickID);
                        
                        EventManager.Broadcast("UI_Buy", null, true, string.Empty, null, Vector2.zero);
                    }else
                    {
                        Debug.Log("Duplicated Purchase Success!!!");
                    }
                }
                else
                {
                    Debug.Log("No status key in Purchase Record!!!");
                }
            }
            else
            {
                Debug.Log("Purchase record not exist in saveslot!!!");
            }

            // Clears state whether or not the record was found, ending the purchase.
            tickID = string.Empty;
            receiptID = string.Empty;
            productID = string.Empty;
            numOfFails = 0;
            purchaseTimer = 0;
        }
        return true;
    }

    /// <summary>
    /// Returns false only when the network check fails. Otherwise it finds the first saved record
    /// whose status is "false" and offers a restore dialog whose OK fires
    /// RestoreUnfinishedPurchasing; paramBool goes to the check and, when false, also makes an
    /// empty result show a notice.
    /// </summary>
    public bool CheckUnfinishedPurchasing(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("CheckUnfinishedPurchasing begin!!!");

        if (!ServerSessionMgr.CheckNetWork(7, paramBool))
        {
            return false;
        }

        Dictionary<string, object> purchaseRecords = SaveSlot.instance.GetPurchaseRecords();
        foreach (KeyValuePair<string, object> aPair in purchaseRecords)
        {
            // Each saved record value is cast to a string-keyed dictionary.
            Dictionary<string, object> aPairValue = (Dictionary<string, object>)aPair.Value;
            Debug.Log("aRecord[status]: " + aPairValue["status"]);
            // Status is compared as a string, so only the exact text "false" counts as unfinished.
            if (aPairValue.ContainsKey("status") && Convert.ToString(aPairValue["status"]) == "false")
            {
                DialogSystem.RequestDialog("DialogOK-2",
                                           ConversationTextManager.GetText("RestoreDescription"),
                                           "RestoreUnfinishedPurchasing",
                                           string.Empty,
                                           new string[] { "CMD_BROADCAST_EVENT", "DialogOKSetLabel",
                        ConversationTextManager.GetText("RestoreTitle"), "SetOKButtonName",
                        ConversationTextManager.GetText("RestoreButton")});
                Debug.Log("CheckUnfinishedPurchasing end: found records!!!");
                return true;
            }
        }
        // With paramBool true the scan stays silent when nothing is pending.
        if (!paramBool)
        {
            DialogSystem.RequestDialog("DialogOK",
                                       ConversationTextManager.GetText("RestorePurchaseEmpty"),
                                       string.Empty,
                                       string.Empty,
                                       new string[0]);
        }
        Debug.Log("CheckUnfinishedPurchasing end: no record!!!");
        return true;
    }

    /// <summary>
    /// Loads the first unfinished record back into the shared fields, opens the purchasing window,
    /// re-sends verification with the stored receipt and arms the timeout. With no such record it
    /// only logs; it returns true either way.
    /// </summary>
    public virtual bool RestoreUnfinishedPurchasing(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("RestoreUnfinishedPurchasing begin!!!");
        Dictionary<string, object> purchaseRecords = SaveSlot.instance.GetPurchaseRecords();
        foreach (KeyValuePair<string, object> aPair in purchaseRecords)
        {
            Dictionary<string, object> aPairValue = (Dictionary<string, object>)aPair.Value;
            if (aPairValue.ContainsKey("status") && Convert.ToString(aPairValue["status"]) == "false")
            {
                Debug.Log("RestoreUnfinishedPurchasing: found a record!!!");
                tickID = Convert.ToString(aPairValue["ticketID"]);
                receiptID = Convert.ToString(aPairValue["transactionReceipt"]);
                productID = Convert.ToString(aPairValue["productID"]);
                numOfFails = 0;
                purchaseTimer = 0;
                EventManager.Broadcast("LoadPurchasingWindow", null, true, string.Empty, null, Vector2.zero);
                EventManager.Broadcast("SetSystemLoadingLabel", null, true, ConversationTextManager.GetText("Wait2Buy"), null, Vector2.zero);
                SendVerifyMessage();
                // Armed only after the request goes out, so the timeOut countdown measures the
                // wait for the reply.
                purchaseTimer = timeOut;
                return true;
            }
        }
        Debug.Log("RestoreUnfinishedPurchasing end: no record!!!");
        return true;
    }

    /// <summary>
    /// A purchase counts as in flight whenever productID is non-empty; null and empty both mean
    /// idle.
    /// </summary>
    public static bool IsBuying()
    {
        if (productID != null && productID != string.Empty)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Switches on developing mode and returns true.
    /// </summary>
    public bool BuyNow(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Debug.Log("BuyNow!!!");
        developing = true;
        return true;
    }

    /// <summary>
    /// Counts down by TimeManager.deltaTime; from 90 at 0.02 s per frame it reaches 0 after about
    /// 4500 frames and calls ResetBuyingTimeout once, since that call sets the timer back to 0.
    /// </summary>
    public virtual void Update()
    {
        if (purchaseTimer > 0)
        {
            purchaseTimer -= TimeManager.deltaTime;
            if (purchaseTimer <= 0)
            {
                Debug.Log("ResetBuying in Update()!!!");
                ResetBuyingTimeout(null);
            }
        }
    }

    /// <summary>
    /// Aborts the purchase showing the PurchaseFailTryLater text; apart from that text key it
    /// matches ResetBuyingTimeout.
    /// </summary>
    public static void ResetBuying(object obj)
    {
        EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);

        EventManager.Broadcast("RequestDialogOK", null, true, ConversationTextManager.GetText("PurchaseFailTryLater"), null, Vector2.zero);

        tickID = string.Empty;
        receiptID = string.Empty;
        productID = string.Empty;
        numOfFails = 0;
        purchaseTimer = 0;
    }
    /// <summary>
    /// Used when retries run out or the timer expires; closes the loading view, shows the
    /// PurchaseFail text and clears all shared state.
    /// </summary>
    public static void ResetBuyingTimeout(object obj)
    {
        EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);

        EventManager.Broadcast("RequestDialogOK", null, true, ConversationTextManager.GetText("PurchaseFail"), null, Vector2.zero);

        tickID = string.Empty;
        receiptID = string.Empty;
        productID = string.Empty;
        numOfFails = 0;
        purchaseTimer = 0;
    }

    /// <summary>
    /// Ends a purchase without a dialog, only closing the loading view and clearing state.
    /// </summary>
    public static void BuyingFinished()
    {
        EventManager.Broadcast("DestroySystemLoading", null, true, string.Empty, null, Vector2.zero);
        tickID = string.Empty;
        receiptID = string.Empty;
        productID = string.Empty;
        numOfFails = 0;
        purchaseTimer = 0;
    }
};
