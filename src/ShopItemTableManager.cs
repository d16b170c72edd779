/*
 * Holds the shop catalog as a Hashtable of ShopItem entries keyed by a shop key and answers
 * lookups from it. Lookups by key index the table directly; lookups by product ID scan the entries
 * in table order, compare productIdGoogle and return the first match. Missing entries give null,
 * or 0 for counts.
 */
using System.Collections;

/// <summary>
/// One catalog row; productIdGoogle is the field the product-ID lookups match, and eventName is the
/// event broadcast to grant the item.
/// </summary>
public class ShopItem
{
    public string shopid;
    public string productId;
    public string productIdGoogle;
    public string productName;
    public float productPrice;
    public float productOriginalPrice;
    public int productCount;
    public string payDescription;
    public string eventName;
    public string conversationKeyword;
}

public class ShopItemTableManager
{
    /// <summary>
    /// Must be assigned, with ShopItemTableList filled, before any lookup, since no method here
    /// checks either for null.
    /// </summary>
    public static ShopItemTableManager instance;
    public Hashtable ShopItemTableList;

    /// <summary>
    /// Returns null for an unknown key instead of throwing.
    /// </summary>
    public ShopItem getShopItem(string sKey)
    {
        if (ShopItemTableList.ContainsKey(sKey))
        {
            return (ShopItem)ShopItemTableList[sKey];
        }

        return null;
    }
    
    /// <summary>
    /// Turns a shop key into the store product ID; StartPurchase depends on null here to mean an
    /// unknown key.
    /// </summary>
    public string GetProductId(string sKey)
    {
        if (ShopItemTableList.ContainsKey(sKey))
        {
            ShopItem pShopItem = (ShopItem)ShopItemTableList[sKey];
            return pShopItem.productIdGoogle;
        }

        return null;
    }

    /// <summary>
    /// Linear scan over every entry; with duplicate product IDs the first one met in hashtable
    /// order wins.
    /// </summary>
    public string GetEventNameProductId(string sPID)
    {
        foreach (DictionaryEntry itemTemp in ShopItemTableList)
        {
            ShopItem pShopItem = itemTemp.Value as ShopItem;
            if (pShopItem.productIdGoogle == sPID)
            {
                return pShopItem.eventName;
            }
        }

        return null;
    }

    /// <summary>
    /// Same scan as GetEventNameProductId, returning the conversation keyword instead.
    /// </summary>
    public string GetConversationKeyword(string sPID) {
        foreach (DictionaryEntry itemTemp in ShopItemTableList)
        {
            ShopItem pShopItem = itemTemp.Value as ShopItem;
            if (pShopItem.productIdGoogle == sPID)
            {
                return pShopItem.conversationKeyword;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns 0 when no entry matches, so a caller crediting this count adds nothing.
    /// </summary>
    public int GetProductCount(string sPID)
    {
        foreach (DictionaryEntry itemTemp in ShopItemTableList)
        {
            ShopItem pShopItem = itemTemp.Value as ShopItem;
            if (pShopItem.productIdGoogle == sPID)
            {
                return pShopItem.productCount;
            }
        }

        return 0;
    }

    /// <summary>
    /// Fixed amounts by product ID, not read from the table; the two sets of five IDs map pairwise
    /// to the same five amounts, and any other ID gives 0.
    /// </summary>
    public int GetPurchaseCoinCount(string sPID)
    {
        int iTempSpend = 0;
        switch (sPID)
        {
            case "com.garrelin.ap.googleplay.gold_purchase_01":
                iTempSpend = 1000;
                break;
            case "com.garrelin.ap.googleplay.gold_purchase_02":
                iTempSpend = 5250;
                break;
            case "com.garrelin.ap.googleplay.gold_purchase_03":
                iTempSpend = 22000;
                break;
            case "com.garrelin.ap.googleplay.gold_purchase_04":
                iTempSpend = 60000;
                break;
            case "com.garrelin.ap.googleplay.gold_purchase_05":
                iTempSpend = 130000;
                break;
            case "APPLE_GOLD_PURCHASE_01":
                iTempSpend = 1000;
                break;
            case "APPLE_GOLD_PURCHASE_02":
                iTempSpend = 5250;
                break;
            case "APPLE_GOLD_PURCHASE_03":
                iTempSpend = 22000;
                break;
            case "APPLE_GOLD_PURCHASE_04":
                iTempSpend = 60000;
                break;
            case "APPLE_GOLD_PURCHASE_05":
                iTempSpend = 130000;
                break;
        }

        return iTempSpend;
    }
};
