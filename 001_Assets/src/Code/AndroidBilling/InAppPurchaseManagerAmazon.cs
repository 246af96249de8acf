using System;
using System.Collections.Generic;
using UnityEngine;

public class InAppPurchaseManager_Amazon : InAppPurchaseManager
{
    InAppPurchaseItemData[] productList = null;

    com.amazon.device.iap.cpt.IAmazonIapV2 iapService = null;
    com.amazon.device.iap.cpt.GetPurchaseUpdatesResponse currentPurchaseUpdatesResponse = null;
    List<string> currentRequests = new List<string>();

    public override string GetStoreName()
    {
        return "Amazon";
    }

    // @return true if the store is busy setting itself up.
    public override bool IsBusy()
    {
        return currentRequests.Count > 0 || currentPurchaseUpdatesResponse != null;
    }

    // Initialise the item list
    public override void InitWithItems(InAppPurchaseItemData[] itemList)
    {
        productList = itemList;
        if (productList == null || productList.Length == 0)
            Debug.LogError("Initialised item list is invalid!");

        iapService = com.amazon.device.iap.cpt.AmazonIapV2Impl.Instance;
        if (iapService == null)
        {
            DEDebug.LogError("Unable to get amazon iap service");
            return;
        }

        // Add event callbacks for relevent events
        iapService.AddGetUserDataResponseListener(GetUserDataEventHandler);
        iapService.AddGetProductDataResponseListener(GetProductDataEventHandler);
        iapService.AddPurchaseResponseListener(PurchaseResponseHandler);
        iapService.AddGetPurchaseUpdatesResponseListener(PurchaseUpdatesResponseHandler);


        // Create requests for initialise the billing store system. These events are handled in the above delegate event handler.

        // Get the marketplace and user id
        string requestId = iapService.GetUserData().RequestId;
        currentRequests.Add(requestId);

        // Get the product data
        com.amazon.device.iap.cpt.SkusInput skus = new com.amazon.device.iap.cpt.SkusInput();

        List<string> productIdList = new List<string>();        
        for (int n = 0; productList != null && n < productList.Length; ++n)
            productIdList.Add(productList[n].itemId);
            
        skus.Skus = productIdList;

        requestId = iapService.GetProductData(skus).RequestId;
        currentRequests.Add(requestId);

        // Request the purchase updates, which will cause the store to send any pending purchase updates (which will occur when we change devices or start fresh)
        RequestPurchaseUpdates(false);
    }


    private void GetUserDataEventHandler(com.amazon.device.iap.cpt.GetUserDataResponse args)
    {
        if (args == null || args.AmazonUserData == null || args.AmazonUserData.Marketplace == null)
        {
            DEDebug.LogError("Invalid args!");
            return;
        }

        while (currentRequests.Contains(args.RequestId))
            currentRequests.Remove(args.RequestId);

        // Resolve marketplace user data into a currency string (ISO code)
        string currency = DECurrencySymbols.ResolveCurrencyFromTwoLetterCountryCode(args.AmazonUserData.Marketplace);
        if (currency == null)       // Spanish EU etc require this fallback
            currency = "EUR";

        // Set the currency argument whenever we get the marketplace information
        for (int n = 0; productList != null && n < productList.Length; ++n)
        {
            if (productList[n] != null)
                productList[n].currency = currency;
        }
    }

    private void GetProductDataEventHandler(com.amazon.device.iap.cpt.GetProductDataResponse args)
    {
        if (args == null)
        {
            DEDebug.LogError("args is null!");
            return;
        }
                
        while (currentRequests.Contains(args.RequestId))
            currentRequests.Remove(args.RequestId);

        Dictionary<string, com.amazon.device.iap.cpt.ProductData> productsMap = args.ProductDataMap;
        for (int n = 0; productList != null && n < productList.Length; ++n)            // For each of our supported products
        {
            string productSKU = productList[n].itemId;
            if (productSKU != null && productsMap.ContainsKey(productSKU))
            {
                productList[n].consumable = true;
                string numChars = "0123456789,.";
                string price = productsMap[productSKU].Price;
                for (int n2 = 0; n2 < price.Length; ++n2)
                {
                    if (numChars.IndexOf(price[n2]) == -1)      // Is not a numerical character
                    {
                        price = price.Replace("" + price[n2], string.Empty);
                        --n2;
                    }
                }
                productList[n].price = price;       // Convert (eg) "€0.99" to "0.99"
            }
        }
    }

    // Catalog query - Get available item count
    public override int GetAvailableItemCount()
    {
        return productList == null ? 0 : productList.Length;
    }

    // Catalog query - get available item data
    public override InAppPurchaseItemData GetAvailableItemData(int n)
    {
        if (n < 0 || productList == null || n >= productList.Length)
            return null;
        InAppPurchaseItemData data = new InAppPurchaseItemData();
        data.consumable = true;
        data.currency = productList[n].currency;
        data.description = productList[n].description;
        data.itemId = productList[n].itemId;
        data.price = productList[n].price;
        data.title = productList[n].title;
        return data;
    }

    public override bool RequestPurchase(string productId)
    {
        if (IsBusy() == false)
        {
            com.amazon.device.iap.cpt.SkuInput requestInput = new com.amazon.device.iap.cpt.SkuInput();
            requestInput.Sku = productId;
            com.amazon.device.iap.cpt.RequestOutput response = iapService.Purchase(requestInput);
            currentRequests.Add(response.RequestId);
        }
        
        return true;
    }

    // Record results of a purchase so we can track it.
    public void PurchaseResponseHandler(com.amazon.device.iap.cpt.PurchaseResponse args)
    {
        if (args == null)
        {
            DEDebug.LogErrorWithStackTrace("args is null!");
            return;
        }

        while(args.RequestId != null && currentRequests.Contains(args.RequestId))
            currentRequests.Remove(args.RequestId);

        if (args.Status != "SUCCESSFUL")
        {
            DEDebug.LogWarning("Purchase wasn't successful.");
            return;
        }
        
        RequestPurchaseUpdates(false);          // This request is what will end up triggering the PurchaseUpdatesResponseHandler call.
    }

    // Start purchase updates request.  This is also responsible for retrieving any purchases that are not yet completed normally.
    private void RequestPurchaseUpdates(bool reset)
    {
        com.amazon.device.iap.cpt.ResetInput requestInput = new com.amazon.device.iap.cpt.ResetInput();
        requestInput.Reset = reset;
        com.amazon.device.iap.cpt.RequestOutput response = iapService.GetPurchaseUpdates(requestInput);
        currentRequests.Add(response.RequestId);
    }

    private void PurchaseUpdatesResponseHandler(com.amazon.device.iap.cpt.GetPurchaseUpdatesResponse args)
    {
        if (args == null)
        {
            DEDebug.LogErrorWithStackTrace("args is null!");
            return;
        }

        while(args.RequestId != null && currentRequests.Contains(args.RequestId))
            currentRequests.Remove(args.RequestId);

        // This object contains all of the on-receipt data for all purchase updates, so cache this and later on in GetNextPurchase, we'll enumerate this to find not-yet-served purchases
        currentPurchaseUpdatesResponse = args;
    }

    // @return the number of pending purchase transactions which the game needs to process
    public override int CountPendingTransactions()
    {
        return currentPurchaseUpdatesResponse == null ? 0 : 1;        // There's only ever 1 response object here, whilst it's in its 'active period'
    }

    // App Pause/Resume
    public override void Resume()
    {
        if (IsBusy() == false)
        {
            // @note The way purchase updates works is that you need to request them, and they are provided in a delegate callback.
            // Each time the game is resumed, this needs to be requested again.
            RequestPurchaseUpdates(false);
        }
    }

    public override DEObjectData GetNextPurchase(Func<string, bool> hasOrderBeenDelivered)
    {
        if (currentPurchaseUpdatesResponse == null)
            return null;

        if (hasOrderBeenDelivered == null)
        {
            DEDebug.LogError("hasOrderBeenDelivered == null!!!!");
            return null;
        }

        string amazonUserId = currentPurchaseUpdatesResponse.AmazonUserData.UserId;
        string marketPlace = currentPurchaseUpdatesResponse.AmazonUserData.Marketplace;
        List<com.amazon.device.iap.cpt.PurchaseReceipt> purchaseReceiptList = currentPurchaseUpdatesResponse.Receipts;

        DEObjectData data = null;
        while (purchaseReceiptList.Count > 0)
        {
            string orderId = InAppPurchaseValidatorBase.CreateAmazonOrderId(amazonUserId, purchaseReceiptList[0].ReceiptId);
            if (hasOrderBeenDelivered(orderId))
            {
                // We have already served this order - tell the store it is fulfilled.
                com.amazon.device.iap.cpt.NotifyFulfillmentInput notifyInput = new com.amazon.device.iap.cpt.NotifyFulfillmentInput();
                notifyInput.ReceiptId = purchaseReceiptList[0].ReceiptId;
                notifyInput.FulfillmentResult = "FULFILLED";
                iapService.NotifyFulfillment(notifyInput);

                DEDebug.LogError("Order has been already delivered. Removing from list: " + orderId);
                purchaseReceiptList.RemoveAt(0);        // Remove the order, and click round the loop to find a new one to return.
            }
            else
            {
                data = new DEObjectData();
                data.SetString("id", "inAppPurchase");
                data.SetString("store", GetStoreName());
                data.SetString("orderId", orderId);
                data.SetString("productId", purchaseReceiptList[0].Sku);
                data.SetString("userId", amazonUserId);
                data.SetString("marketPlace", marketPlace);
                data.SetString("receiptId", purchaseReceiptList[0].ReceiptId);
                data.SetLong("cancelDate", purchaseReceiptList[0].CancelDate);      // Subscriptions only
                data.SetLong("purchaseDate", purchaseReceiptList[0].PurchaseDate);  // Subscriptions only

                DEDebug.Log("Amazon purchase message.  store=" + data.GetString("store") + " orderId=" + data.GetString("orderId") + " productId=" + data.GetString("productId") +
                    " userId=" + data.GetString("userId") + " marketPlace=" + data.GetString("marketPlace") + " receiptId=" + data.GetString("receiptId") + " cancelDate=" + data.GetLong("cancelDate") + " purchaseDate=" + data.GetLong("purchaseDate"));
                purchaseReceiptList.RemoveAt(0);
                break;
            }
        }

        if (purchaseReceiptList.Count == 0)
            currentPurchaseUpdatesResponse = null;

        return data;
    }

    // Override to update
    public override void Update()
    {
    }

    // Override to close billing system.
    public override void Shutdown()
    {
    }

    public override void Pause()
    {
    }




    protected override string GetStoredReceiptBase64EncodedData(int receiptIndex)
    {
        return null;
    }
    protected override string GetStoredReceiptItemId(int receiptIndex)
    {
        return null;
    }
    protected override int CountStoredReceipts()
    {
        // This only gets used for Windows Phone.
        return 0;
    }
}
