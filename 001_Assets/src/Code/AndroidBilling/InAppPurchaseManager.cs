/*
 * Describes store items and defines the purchase interface that each platform store implements,
 * with one shared instance picked by platform on first use. Callers get the store through Get(),
 * load the catalog with InitWithItems, request purchases, then call GetNextPurchase until it
 * returns null, passing each returned DEObjectData on for delivery. The base GetNextPurchase
 * replays locally stored receipts by index and keeps its position in PlayerPrefs. Subclasses
 * either supply receipts through the three protected hooks or replace GetNextPurchase.
 */
using System;
using UnityEngine;

public class InAppPurchaseItemData
{
    public string itemId;           // An internal ID for this item.  GooglePlay and iOS IAP systems use these.
    public string title;            // A title for this storing, which will show up in the marketplace, as well as maybe in-game.
    public string description;
    public string price;            // The cost of the object, in local currency
    public string currency;         // Describes the %s sign in "price"
    public bool consumable;

    // Construction
    public InAppPurchaseItemData()
    {
    }

    /// <summary>
    /// Copies every field. The strings are shared references, but strings are immutable, so a later
    /// change to either object does not affect the other.
    /// </summary>
    public InAppPurchaseItemData(InAppPurchaseItemData other)
    {
        itemId = other.itemId;
        title = other.title;
        description = other.description;
        price = other.price;
        currency = other.currency;
        consumable = other.consumable;
    }

    public InAppPurchaseItemData(string itemId, string title, string description, string price, string currency, bool consumable)
    {
        this.itemId = itemId;
        this.title = title;
        this.description = description;
        this.price = price;
        this.currency = currency;
        this.consumable = consumable;
    }

    public override string ToString()
    {
        return "itemId=" + itemId + " title=" + title + " description=" + description + " price=" + price + " currency=" + currency + " consumable=" + (consumable ? "yes" : "no");
    }
};

// A provider of all functions which are required to handle IAP calls on any platform by having a common interface.
public abstract class InAppPurchaseManager
{
    public abstract void InitWithItems(InAppPurchaseItemData[] itemIdList);
    public abstract int GetAvailableItemCount();
    public abstract InAppPurchaseItemData GetAvailableItemData(int n);
    public abstract bool RequestPurchase(string itemId);
    public abstract void Update();
    public abstract void Shutdown();
    public abstract void Pause();
    public abstract void Resume();
    public abstract int CountPendingTransactions();
    public abstract string GetStoreName();

    private const string playerPrefsIAPCountKey = "WP8TotalOrders";

    /// <summary>
    /// By default the store counts as busy while any transaction is pending; stores that track
    /// their own requests override this.
    /// </summary>
    public virtual bool IsBusy()
    {
        return CountPendingTransactions() > 0;
    }

    /// <summary>
    /// Searches the indexed catalog in order and returns the first entry whose itemId matches
    /// exactly, or null when none does, including when the catalog is empty.
    /// </summary>
    public InAppPurchaseItemData GetAvailableItemData(string id)
    {
        for (int n = 0; n < GetAvailableItemCount(); ++n)
        {
            InAppPurchaseItemData d = GetAvailableItemData(n);
            if (d.itemId == id)
                return d;
        }

        return null;
    }

    // Fetch receipts from storage, if they exist, and create purchases.
    public virtual DEObjectData GetNextPurchase(Func<string, bool> hasOrderBeenDelivered)
    {
        // Index of the next stored receipt to hand out. It is kept in PlayerPrefs, so a receipt
        // returned in an earlier session is not returned again. Example: with the counter at 2 and
        // 3 receipts stored, this call returns receipt 2 and moves the counter to 3, and the next
        // call returns null.
        int n = PlayerPrefs.GetInt("total_receipts_processed", 0);
        if (n < CountStoredReceipts())
        {
            string encodedReceiptData = GetStoredReceiptBase64EncodedData(n);
            string productId = GetStoredReceiptItemId(n);
            // A missing receipt text or item id becomes an empty string, so the data object always
            // holds strings.
            if (encodedReceiptData == null)
                encodedReceiptData = string.Empty;
            if (productId == null)
                productId = string.Empty;

            if( PlayerPrefs.GetInt("InvalidateIAPs") == 1)
            {
                encodedReceiptData = "rubbish" + encodedReceiptData + "rubbish";
            }

            DEObjectData data = new DEObjectData();
            data.SetString("id", "inAppPurchase");
            data.SetString("store", GetStoreName());
            // The order id comes from a separate PlayerPrefs count rather than from n, so the two
            // numbers need not match.
            data.SetString("orderId", "local_order_" + PlayerPrefs.GetInt(playerPrefsIAPCountKey, 0));
            data.SetString("productId", productId);
            // The receipt text is stored as UTF-16 bytes (Encoding.Unicode), two bytes per
            // character, so whoever reads it must decode it with the same encoding.
            byte[] receiptBytes = System.Text.Encoding.Unicode.GetBytes(encodedReceiptData);
            data.SetBytes("encodedReceiptData", receiptBytes);
            // Both counters move on only after the data is built. Each call therefore returns at
            // most one receipt.
            PlayerPrefs.SetInt(playerPrefsIAPCountKey, PlayerPrefs.GetInt(playerPrefsIAPCountKey, 0) + 1);
            PlayerPrefs.SetInt("total_receipts_processed", PlayerPrefs.GetInt("total_receipts_processed", 0) + 1);
            return data;
        }
        return null;
    }

    /// <summary>
    /// These base hooks report no stored receipts, so without an override GetNextPurchase returns
    /// null.
    /// </summary>
    protected virtual int CountStoredReceipts()
    {
        return 0;
    }
    protected virtual string GetStoredReceiptBase64EncodedData(int receiptIndex)
    {
        return null;
    }
    protected virtual string GetStoredReceiptItemId(int receiptIndex)
    {
        return null;
    }

    // Static single instance.

    static InAppPurchaseManager s_InAppPurchase = null;

    // Get static copy of instance - if a platform specific version is not available
    // then create a fake placeholder version to prevent crashes.
    public static InAppPurchaseManager Get()
    {
        // The first call fixes which implementation is used; every later call returns that same
        // object.
        if (s_InAppPurchase != null)
            return s_InAppPurchase;

        // On Android, Game.isAmazonStoreVersion chooses between the two Android stores. Any
        // platform that is neither Android nor iPhone gets the Unity player placeholder.
        if (Application.platform == RuntimePlatform.Android)
        {
			if (Game.isAmazonStoreVersion)
			{
				s_InAppPurchase = new InAppPurchaseManager_Amazon();
				DEDebug.Log("Android Amazon In-App Purchase instantiated");
			}
			else
			{
				s_InAppPurchase = new InAppPurchaseManager_GooglePlay();
				DEDebug.Log("Android Google In-App Purchase instantiated");
			}
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            s_InAppPurchase = new InAppPurchaseManager_iOS();
            Middleware.Log("iOS In-App Purchase instantiated");
        }
        else
        {
            s_InAppPurchase = new InAppPurchaseManager_UnityPlayer();
            Middleware.Log("Unity player (Placeholder) In-App Purchase instantiated");
        }

        return s_InAppPurchase;
    }
}
