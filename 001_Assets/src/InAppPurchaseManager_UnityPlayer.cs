/*
 * Simulates a store for builds without a platform store. The catalog stays hidden until a random 5
 * to 15 seconds after startup. Requested purchases are queued, and Update grants the most recent
 * one 5 seconds after the last request, then the rest at 4 second intervals. Each grant increments
 * a per-item counter stored in PersistentData under numbered keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InAppPurchaseManager_UnityPlayer : InAppPurchaseManager
{
	private InAppPurchaseItemData[] itemList;
	#region Configuration
	
	public InAppPurchaseManager_UnityPlayer()
	{
	}
	
	public override string GetStoreName()
	{
		return "UnityClientSandbox";
	}

	/// <summary>
	/// Each item is copied with the copy constructor. A null argument only logs and leaves any
	/// earlier list as it was.
	/// </summary>
	public override void InitWithItems(InAppPurchaseItemData[] items)
	{
		if (items != null)
		{
			itemList = new InAppPurchaseItemData[items.Length];
			int n = 0;
			foreach (InAppPurchaseItemData i in items)
			{
				itemList[n] = new InAppPurchaseItemData(i);
				n++;
			}
		}
		else
		{
			Debug.LogError("items is null!");
		}
	}

	private bool IsAvailable()
	{
		// randomInitDelay is fixed when the instance is created.
		if (Time.realtimeSinceStartup > randomInitDelay)
		{
			return true;
		}
		return false;
	}
	
	#endregion
	
	#region Catalog
	
	public override int GetAvailableItemCount()
	{
		if (IsAvailable()) return itemList.Length;
		return 0;
	}

	public override InAppPurchaseItemData GetAvailableItemData(int n)
	{
		if (IsAvailable() && n < itemList.Length)
		{
			return itemList[n];
		}
		return null;
	}
	
	#endregion
	
	#region Transactions
	
	/// <summary>
	/// Always returns true, and still queues the request when the catalog is not yet available. A
	/// null or empty id is ignored. Each valid request restarts the 5 second timer.
	/// </summary>
	public override bool RequestPurchase(string itemId)
	{
		if (!IsAvailable())
		{
			Debug.LogError("How did you get here? Investigate.");
		}

		if (itemId != null && itemId.Length > 0)
		{
			timer = 5.0f;
			Debug.Log("Requested IAP: " + itemId);
			requestedIaps.Add(itemId);
		}
		return true;
	}

	public override int CountPendingTransactions()
	{
		return requestedIaps.Count;
	}

	#endregion

	#region Device Lifecycle & Update

	private float timer;
	private List<string> requestedIaps = new List<string>();
	/// <summary>
	/// Keys are this prefix followed by 0, 1, 2 and so on. Each value is "itemId;count".
	/// </summary>
	private string playerPrefsPrefix = "_____fgciap_";
	private float randomInitDelay = UnityEngine.Random.Range(5.0f, 15.0f);
	
	/// <summary>
	/// Scans keys upward until one is missing. A matching item reuses its key with its count plus
	/// one. Otherwise a new key is written at the first free index with count 1. Example: with 0
	/// "a;2" and 1 "b;1", granting b writes 1 "b;2" and granting c writes 2 "c;1". A malformed
	/// entry returns false without writing anything.
	/// </summary>
	private bool GrandIAP(string itemId)
	{
		int count = 0;
		int value = 0;

		while (PersistentData.HasKey(playerPrefsPrefix + count.ToString()))
		{
			string rawKeyData = PersistentData.GetString(playerPrefsPrefix + count.ToString());
			string[] items = rawKeyData.Split(";"[0]);
			if (items.Length != 2)
			{
				Debug.LogError("items.Length != 2");
				return false;
			}

			if (items[0].CompareTo(itemId) == 0)
			{
				value = int.Parse(items[1]);
				break;
			}

			count++;
		}
		PersistentData.SetString(playerPrefsPrefix + count.ToString(), itemId + ";" + (value + 1).ToString());
		return true;
	}

	public override void Update()
	{
		if (timer > 0.0f)
		{
			timer -= Time.deltaTime;
			if (timer <= 0.0f && requestedIaps.Count > 0)
			{
				// Grants the newest request first.
				GrandIAP(requestedIaps[requestedIaps.Count - 1]);
				requestedIaps.RemoveAt(requestedIaps.Count - 1);
				if (requestedIaps.Count > 0)
				{
					timer = 4.0f;
				}
			}
		}
	}
	
	public override void Shutdown()
	{
	}
	
	public override void Pause()
	{
	}
	
	public override void Resume()
	{
	}

	protected override int CountStoredReceipts()
	{
		return 0;
	}
	#endregion
}
