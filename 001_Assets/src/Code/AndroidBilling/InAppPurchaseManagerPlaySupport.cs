/*
 * Static bridge from C# to the Android billing Java plugin, working through AndroidJavaObject
 * calls on one shared plugin object. Init must run first; it creates the plugin from the current
 * activity. After that, repeated Update calls send a short series of inventory refreshes, and
 * IsReady stays false until that series is finished. RequestPurchase and RequestConsumePurchase
 * start the series again, so callers should wait for IsReady between billing operations. Off
 * Android no plugin is created, so calls return early or fall back to null, false or the error
 * marker.
 */
using System;
using UnityEngine;

public static class InAppPurchaseManagerPlaySupport
{
    static AndroidJavaObject inAppPlugin = null;

    /// <summary>
    /// Number of inventory refreshes still owed; IsReady needs this to be zero. Starting at 3 means
    /// three refreshes must go out before the first purchase is allowed.
    /// </summary>
    static int needsInventoryUpdate = 3;
    /// <summary>
    /// Starting above the 0.15 second gap lets the first refresh go out on the first Update that
    /// finds the plugin ready.
    /// </summary>
    static float inventoryUpdateTimer = 1;

    // Init
    public static bool Init(string publicKey)
    {
        if (Application.platform != RuntimePlatform.Android)
            return true;

        // A second Init is refused. Shutdown clears the plugin, so Init can run again after it.
        if (inAppPlugin != null)
        {
            Debug.LogError("AndroidInAppPuchaseManager2 Already initialised.");
            return false;
        }

        if (publicKey == null || publicKey.Length == 0)
        {
            Debug.LogError("Invalid android public key.");
            return false;
        }

        // On a device whose model name contains amazon, no plugin is created but true is still
        // returned. Later calls then log through isInitialised, and IsReady stays false.
        if (SystemInfo.deviceModel != null && SystemInfo.deviceModel.ToLower().Contains("amazon"))
        {
            Debug.Log("Skipping initialisation");
            return true;
        }

        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject context = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        string plugin_path = "com.priralin.androidBillingV3.Plugin";
        inAppPlugin = new AndroidJavaObject(plugin_path, new object[] { context });

        if (inAppPlugin != null)
        {
            inAppPlugin.Call("Init", publicKey);
            return true;
        }

        Debug.LogError("Unable to create billing class!");
        return false;
    }

    // Internal check if we're ready to start billing
    static bool isInitialised
    {
        // Reading this logs an error every time the plugin is missing, so each call made before
        // Init or after Shutdown adds a log line.
        get
        {
            if (inAppPlugin == null)
            {
                Debug.LogError("InAppPuchaseManager2 was not properly initialised.");
                return false;
            }
            return true;
        }
    }


    // Update
    public static void Update()
    {
        if (Application.platform != RuntimePlatform.Android)
            return;

        // While refreshes are owed, time builds up, and a refresh is sent once more than 0.15 s
        // has passed and the plugin reports ready. If the plugin is not ready the timer keeps
        // growing, so the refresh goes out as soon as it is. At a steady 60 frames per second the
        // refreshes land about 0.17 s apart.
        if (needsInventoryUpdate > 0)
        {
            inventoryUpdateTimer += Time.deltaTime;
            if (inventoryUpdateTimer > 0.15f)
            {
                if (inAppPlugin != null && inAppPlugin.Call<bool>("IsReady") == true)
                {
                    RequestInventoryUpdate();
                    needsInventoryUpdate -= 1;
                    inventoryUpdateTimer = 0;
                }
            }
        }
    }

    // Shutdown
    public static void Shutdown()
    {
        if (Application.platform != RuntimePlatform.Android)
            return;

        if (isInitialised && inAppPlugin != null)
        {
            inAppPlugin.Call("Shutdown");
            // Clearing the reference makes later calls fall back to their null, false or error
            // results, and it allows a fresh Init.
            inAppPlugin = null;
        }
    }

    // Start catalog query
    public static void StartCatalogQuery(string[] productIdList)
    {
        if (Application.platform != RuntimePlatform.Android)
            return;

        if (IsReady() == false)
        {
            Debug.LogError("StartCatalogQuery - manager is not ready.");
            return;
        }

        // Ids are joined with semicolons: {"a","b","c"} becomes "a;b;c". A null or empty list
        // sends nothing.
        if (isInitialised && productIdList != null && productIdList.Length > 0)
        {
            string productListTogether = null;
            for (int n = 0; n < productIdList.Length; ++n)
            {
                if (productListTogether == null)
                    productListTogether = productIdList[n];
                else
                    productListTogether = productListTogether + ";" + productIdList[n];
            }

            if (inAppPlugin != null)
                inAppPlugin.Call("StartCatalogQuery", productListTogether);
        }
    }

	// Get product description, title, etc..
	public static string GetProductDescription( string productId )
	{
		if( isInitialised && productId != null &&  productId.Length > 0 && inAppPlugin != null )
			return inAppPlugin.Call<string>("GetProductDescription", productId);

		return null;
	}

    // Get the raw price without any character currencies - needs to be separated out
    public static string GetProductPurePrice(string productId)
    {
        if (isInitialised && productId != null && productId.Length > 0 && inAppPlugin != null)
        {
            string price = inAppPlugin.Call<string>("GetProductPrice", productId);
            if (price != null)
            {
                // Scan the price to find the first numeral, skipping any leading currency characters
                int startingIndex = 0;
                // Characters before the first digit are dropped, so "$0.99" gives "0.99". Trailing
                // text is kept, so "0,99 €" is returned unchanged. A price with no digit gives an
                // empty string.
                for(; startingIndex < price.Length; ++startingIndex)
                {
                    if (char.IsNumber(price[startingIndex]))
                        break;
                }
                return price.Substring(startingIndex, price.Length - startingIndex);
            }
        }
        // Returned in place of a price when the plugin is missing or has no price for the id;
        // GetProductCurrencyCode uses the same marker.
        return "*iap_error*";
    }


    public static string GetProductCurrencyCode(string productId)
	{
		if( isInitialised && productId != null &&  productId.Length > 0 && inAppPlugin != null )
			return inAppPlugin.Call<string>("GetPriceCurrencyCode", productId);

        return "*iap_error*";
	}

	// Request purchase
	public static bool RequestPurchase( string itemId, string developerPayload )
	{
		// IsReady already requires the plugin and a finished refresh series, so a purchase is
		// refused while an earlier purchase or consume is still refreshing.
		if( IsReady() == false )
		{
			Debug.LogError("RequestPurchase - manager is not ready.");
			return false;
		}

		if( isInitialised == false )
		{
			Debug.LogError("Not initialised");
			return false;
		}

		if( itemId == null || itemId.Length == 0 )
		{
			Debug.LogError("Invalid itemId");
			return false;
		}

		// A missing payload is sent as an empty string, so the Java side always receives two
		// strings.
		if( developerPayload == null )
			developerPayload = string.Empty;

		if( inAppPlugin != null )
		{
            // A string[] is passed as the params object[] itself through array covariance, so the
            // Java method receives itemId and the payload as two separate arguments.
            inAppPlugin.Call("RequestPurchase", new string[] {itemId, developerPayload});

            // Refresh the inventory after the purchase request, so that it is up to date before the next request.
            needsInventoryUpdate = 3;
            inventoryUpdateTimer = 1;
		}

		// True means the request was handed to the plugin, not that the purchase completed.
		return true;
	}

    // Request inventory update
    public static void RequestInventoryUpdate()
    {
        if (isInitialised == false)
            return;

        if (inAppPlugin != null)
            inAppPlugin.Call("RequestInventoryUpdate");
    }

    // Get the purchase details
    public static string GetPurchaseData(string itemId)
    {
        // This lookup and the two after it return null when the plugin is missing or the id is
        // null or empty.
        if (isInitialised && itemId != null && itemId.Length > 0 && inAppPlugin != null)
            return inAppPlugin.Call<string>("GetPurchaseData", itemId);
        return null;
    }

    // Get the purchase details
    public static string GetPurchaseSignature(string itemId)
    {
        if (isInitialised && itemId != null && itemId.Length > 0 && inAppPlugin != null)
            return inAppPlugin.Call<string>("GetPurchaseSignature", itemId);
        return null;
    }

    // Get the purchase details
    public static string GetOrderId(string itemId)
    {
        if (isInitialised && itemId != null && itemId.Length > 0 && inAppPlugin != null)
            return inAppPlugin.Call<string>("GetOrderId", itemId);
        return null;
    }

    // Request consume purchase
    // @param item item type
    public static bool RequestConsumePurchase(string itemId)
    {
        if ( IsReady() == false )
        {
            Debug.LogError("RequestConsumePurchase - manager is not ready.");
            return false;
        }

        // Unlike RequestPurchase, this returns false for an invalid id or a missing plugin.
        if (isInitialised && itemId != null && itemId.Length > 0 && inAppPlugin != null)
        {
            inAppPlugin.Call("RequestConsumePurchase", itemId);

            // Avoid messages saying auto-consume is still being processed when user asks for new purchase (if user canceled and requests next
            // purchase for example).
            needsInventoryUpdate = 3;
            inventoryUpdateTimer = 1;
            
            return true;
        }

        return false;
    }

    // Ready ?
    // @rref true if the latest inventory has been received (after purchase or consumption)
    public static bool IsReady()
    {
        // The Java IsReady call is made only once the refresh count is zero and the plugin exists,
        // because && stops at the first false term.
        return (needsInventoryUpdate == 0 && inAppPlugin != null && inAppPlugin.Call<bool>("IsReady"));
    }

    // @rref the number of owned products we know about
    public static int CountOwnedProducts()
    {
        // This does not wait for IsReady, so it can be read while a refresh series is still
        // running.
        if (inAppPlugin != null)
            return inAppPlugin.Call<int>("CountOwnedItems");
        return 0;
    }
}
