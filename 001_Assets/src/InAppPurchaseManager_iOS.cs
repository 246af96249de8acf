/*
 * Forwards the purchase manager calls to native functions linked into the iOS app. Item ids go out
 * as one string joined with ";". Item details come back as a five-field string split on "|". The
 * busy state follows pending transactions with a short tail, counted in Update calls.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class InAppPurchaseManager_iOS : InAppPurchaseManager
{
	/// <summary>
	/// Update calls left before IsBusy turns false.
	/// </summary>
	private int isBusyCount;
	
	#region Native C Method Declarations

	/// <summary>
	/// "__Internal" binds to native code linked into the app itself.
	/// </summary>
	[DllImport("__Internal")]
	public static extern bool _InitWithItems(string itemList);

	[DllImport("__Internal")]
	public static extern int _GetAvailableItemCount();

	[DllImport("__Internal")]
	public static extern int _CountStoredReceipts();
	
	[DllImport("__Internal")]
	public static extern string _GetReceiptBase64EncodedData(int n);

	[DllImport("__Internal")]
	public static extern string _GetReceiptItemId(int n);

	[DllImport("__Internal")]
	public static extern string _GetAvailableItemData(int n);

	[DllImport("__Internal")]
	public static extern bool _RequestPurchase(string itemId, int quantity);

	[DllImport("__Internal")]
	public static extern int _CountPendingTransactions();

	#endregion
	
	#region Configuration
	
	public InAppPurchaseManager_iOS()
	{
	}
	
	public override string GetStoreName()
	{
		return "iOSAppStore";
	}
	
	/// <summary>
	/// Example: ids a, b and c are sent as "a;b;c". An empty list is logged but still sent as an
	/// empty string.
	/// </summary>
	public override void InitWithItems(InAppPurchaseItemData[] itemList)
	{
		if (itemList != null)
		{
			string s = string.Empty;
			foreach (InAppPurchaseItemData item in itemList)
			{
				if (s.Length > 0)
				{
					s = s + ";" + item.itemId;
				}
				else
				{
					s = item.itemId;
				}
			}
			if (s.Length == 0)
			{
				Middleware.LogError("s.Length == 0!");
			}

			_InitWithItems(s);
		}
		else
		{
			Middleware.LogError("itemList is null!");
		}
	}

	public override int GetAvailableItemCount()
	{
		return _GetAvailableItemCount();
	}

	protected override int CountStoredReceipts()
	{
		return _CountStoredReceipts();
	}
	
	protected override string GetStoredReceiptBase64EncodedData(int receiptIndex)
	{
		return _GetReceiptBase64EncodedData(receiptIndex);
	}

	protected override string GetStoredReceiptItemId(int receiptIndex)
	{
		return _GetReceiptItemId(receiptIndex);
	}
	
	#endregion
	
	#region Catalog
	
	public override InAppPurchaseItemData GetAvailableItemData(int n)
	{
		string s = _GetAvailableItemData(n);
		if (s != null)
		{
			// The expected order is itemId, title, price, currency, description. Any other field
			// count returns null.
			string[] items = s.Split(new char[] { "|"[0] });
			if (items.Length != 5)
			{
				Middleware.LogError("GetAvailableItemData: s.Length != 5");
				return null;
			}
			InAppPurchaseItemData reply = new InAppPurchaseItemData();
			reply.itemId = items[0];
			reply.title = items[1];
			reply.price = items[2];
			reply.currency = items[3];
			reply.description = items[4];
			return reply;
		}
		return null;
	}
	
	#endregion
	
	#region Transactions
	
	public override bool RequestPurchase(string itemId)
	{
		// Every request asks for quantity 1.
		return _RequestPurchase(itemId, 1);
	}

	public override int CountPendingTransactions()
	{
		return _CountPendingTransactions();
	}
	#endregion

	#region Device Lifecycle & Update
	
	public override void Update()
	{
		// While transactions are pending the counter stays at 10. After they finish, IsBusy stays
		// true for 10 more Update calls.
		if (CountPendingTransactions() > 0) isBusyCount = 10;
		else if (isBusyCount > 0) isBusyCount--;
	}

	public override void Shutdown()
	{
	}

	public override bool IsBusy()
	{
		return isBusyCount > 0;
	}
	
	public override void Pause()
	{
	}
	
	public override void Resume()
	{
	}

	#endregion
}
