/*
 * Connects the generic purchase manager to the static InAppPurchaseManagerPlaySupport layer.
 * InitWithItems only stores the item list. Update later starts a single catalog query once support
 * reports ready, and it pumps support on every call. Item data merges the store's price, currency
 * and description with the configured id and title. Stored receipts and pending transactions are
 * not tracked here and report 0 or null. GetNextPurchase turns at most one owned purchase per call
 * into a DEObjectData record.
 */
using System;
using UnityEngine;

public class InAppPurchaseManager_GooglePlay : InAppPurchaseManager
{
	private InAppPurchaseItemData[] productList;
	/// <summary>
	/// Set once the catalog query starts, so the query runs a single time.
	/// </summary>
	private bool initialisedProductList;

	#region Configuration
	
	public InAppPurchaseManager_GooglePlay()
	{
	}
	
	public override string GetStoreName()
	{
		return "GooglePlay";
	}

	public override void InitWithItems(InAppPurchaseItemData[] itemList)
	{
		// The array is kept by reference. A null or empty list is logged but stored, and then no
		// query ever starts and the count is 0.
		productList = itemList;
		if (productList == null || productList.Length == 0)
		{
			Debug.LogError("Initialised item list is invalid!");
		}
	}
	
	#endregion
	
	#region Catalog
	
	public override int GetAvailableItemCount()
	{
		return productList == null ? 0 : productList.Length;
	}
	
	#endregion
	
	#region Transactions

	protected override int CountStoredReceipts()
	{
		return 0;
	}

	protected override string GetStoredReceiptBase64EncodedData(int receiptIndex)
	{
		return null;
	}

	protected override string GetStoredReceiptItemId(int receiptIndex)
	{
		return null;
	}

	public override InAppPurchaseItemData GetAvailableItemData(int n)
	{
		if (n < 0 || productList == null || n >= productList.Length) return null;
		// Builds a new object on each call. Every item is marked consumable.
		InAppPurchaseItemData r = new InAppPurchaseItemData();
		r.consumable = true;
		r.currency = InAppPurchaseManagerPlaySupport.GetProductCurrencyCode(productList[n].itemId);
		r.description = InAppPurchaseManagerPlaySupport.GetProductDescription(productList[n].itemId);
		r.itemId = productList[n].itemId;
		r.price = InAppPurchaseManagerPlaySupport.GetProductPurePrice(productList[n].itemId);
		r.title = productList[n].title;
		return r;
	}
	
	public override bool RequestPurchase(string productId)
	{
		// Returns false without contacting the store while support is not ready.
		return InAppPurchaseManagerPlaySupport.IsReady() && InAppPurchaseManagerPlaySupport.RequestPurchase(productId, string.Empty);
	}
	
	public override int CountPendingTransactions()
	{
		return 0;
	}
	
	#endregion

	#region Device Lifecycle & Update
	
	public override void Update()
	{
		if (!initialisedProductList && productList != null && productList.Length > 0 && InAppPurchaseManagerPlaySupport.IsReady())
		{
			string[] data = new string[productList.Length];
			for (int i = 0; i < data.Length; ++i)
			{
				data[i] = productList[i].itemId;
			}
			InAppPurchaseManagerPlaySupport.StartCatalogQuery(data);
			initialisedProductList = true;
		}
		InAppPurchaseManagerPlaySupport.Update();
	}
	
	public override void Shutdown()
	{
		InAppPurchaseManagerPlaySupport.Shutdown();
	}

	/// <summary>
	/// The manager reports busy for as long as support is not ready.
	/// </summary>
	public override bool IsBusy()
	{
		return !InAppPurchaseManagerPlaySupport.IsReady();
	}
	
	public override void Pause()
	{
	}
	
	public override void Resume()
	{
	}
	
	public override DEObjectData GetNextPurchase(Func<string, bool> hasOrderBeenDelivered)
	{
		if (InAppPurchaseManagerPlaySupport.IsReady())
		{
			if (InAppPurchaseManagerPlaySupport.CountOwnedProducts() > 0)
			{
				// Walks the ids from DEInAppPurchases, not productList, and stops at the first id
				// with any purchase data.
				for (int i = 0; i < DEInAppPurchases.Count(); ++i)
				{
					string productId = DEInAppPurchases.GetData(i).productId;
					string purchaseData = InAppPurchaseManagerPlaySupport.GetPurchaseData(productId);
					string orderId = InAppPurchaseManagerPlaySupport.GetOrderId(productId);
					string signature = InAppPurchaseManagerPlaySupport.GetPurchaseSignature(productId);
					
					// Ids with no purchase data are skipped. Data without an order id or signature
					// is reported and consumed, and the call returns null.
					if (purchaseData == null || signature == null || orderId == null)
					{
						if (purchaseData != null)
						{
							UserMessages.Report("Purchase doesn't contain orderId, signature, or purchaseData: " + purchaseData);
							InAppPurchaseManagerPlaySupport.RequestConsumePurchase(productId);
							return null;
						}
						continue;
					}

					// An order the caller says was already delivered is consumed and dropped, and
					// the call returns null.
					if (hasOrderBeenDelivered(orderId))
					{
						DEDebug.LogError("Order has already been delivered:" + orderId);
						InAppPurchaseManagerPlaySupport.RequestConsumePurchase(productId);
						return null;
					}

					// When this PlayerPrefs key is 1, the signature is altered so it no longer
					// matches what the store returned.
					if (PlayerPrefs.GetInt("InvalidateIAPs") == 1)
					{
						signature = signature + "rubbish";
					}

					
					DEObjectData data = new DEObjectData();
					data.SetString("id", "inAppPurchase");
					data.SetString("orderId", orderId);
					data.SetString("productId", productId);
					data.SetString("store", GetStoreName());
					data.SetString("purchaseData", purchaseData, false);
					data.SetString("signature", signature, false);
					// Consumption is requested before the record is returned, so the caller
					// receives it only through this return value.
					InAppPurchaseManagerPlaySupport.RequestConsumePurchase(productId);
					return data;
				}
			}
		}
		return null;
	}
	
	#endregion
}
