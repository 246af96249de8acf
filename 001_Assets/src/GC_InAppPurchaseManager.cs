/*
 * Wraps the store's InAppPurchaseManager for the game. Init registers the Google Play key and one
 * item per non-null purchase entry. Update pumps the manager and, every frame while the shop
 * window is open or otherwise every 5 seconds, hands the next undelivered purchase to the home
 * town screen's message function. Nothing is delivered while another screen is current.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameInAppPurchaseManager
{
	private static float timer;

	static GameInAppPurchaseManager()
	{
	}

	public static void Init()
	{
		InAppPurchaseManagerPlaySupport.Init(DEInAppPurchases.googlePlayKey);
		List<InAppPurchaseItemData> items = new List<InAppPurchaseItemData>();
		int iapIndex = default(int);
		for (iapIndex = 0; iapIndex < DEInAppPurchases.Count(); iapIndex++)
		{
			DEInAppPurchases.IAPData data = DEInAppPurchases.GetData(iapIndex);
			if (data != null)
			{
				// The description is the rune count followed directly by the localized crystals
				// text.
				items.Add(new InAppPurchaseItemData(data.productId, data.titleTextId, data.runes + Priralin.UIText.Get("crystals"), string.Empty, string.Empty, true));
			}
		}
		InAppPurchaseManager.Get().InitWithItems(items.ToArray());
	}

	public static bool IsBusy()
	{
		// A missing manager counts as busy, so callers wait until Init has created it.
		return InAppPurchaseManager.Get() == null || InAppPurchaseManager.Get().IsBusy();
	}

	public static void Shutdown()
	{
		InAppPurchaseManager.Get().Shutdown();
	}

	public static void UpdateIapSystem()
	{
		InAppPurchaseManager.Get().Update();
	}

	public static void OrderPurchase(string productId)
	{
		// The request is dropped without notice while any transaction is pending or the manager is
		// busy.
		if (InAppPurchaseManager.Get().CountPendingTransactions() == 0 && !InAppPurchaseManager.Get().IsBusy())
		{
			InAppPurchaseManager.Get().RequestPurchase(productId);
		}
	}

	public static string GetProductPrice(string productId)
	{
		InAppPurchaseItemData availableItemData = InAppPurchaseManager.Get().GetAvailableItemData(productId);
		if (availableItemData != null)
		{
			// Example: currency "USD" and price "4.99" give "USD 4.99"; a null part becomes empty,
			// so a null currency gives " 4.99".
			return ((availableItemData.currency != null) ? availableItemData.currency : string.Empty) + " " + ((availableItemData.price != null) ? availableItemData.price : string.Empty);
		}
		return null;
	}

	public static bool TryGetProductPriceUnits(string productId, out float value)
	{
		value = 0f;
		string productPrice = GetProductPrice(productId);
		if (productPrice == null)
		{
			return false;
		}
		// Only the text after the first space is parsed, so "USD 4.99" yields 4.99; an empty or
		// non-numeric price returns false with value 0.
		string[] priceParts = productPrice.Split(' ');
		if (priceParts == null || priceParts.Length < 2)
		{
			return false;
		}
		if (!float.TryParse(priceParts[1], out value))
		{
			return false;
		}
		return true;
	}

	public static void UpdateDeliverItems(DEGameState world, GameScreen.SendMessageFunc sendMessageFunc)
	{
		if (world == null || sendMessageFunc == null)
		{
			DEDebug.LogError("Invalid world or sendMessageFunc");
			return;
		}
		// The predicate lets the manager skip orders the world already marks as delivered; at most
		// one purchase is sent per call.
		DEObjectData nextPurchase = InAppPurchaseManager.Get().GetNextPurchase((string orderId) => world.HasOrderBeenDelivered(orderId));
		if (nextPurchase != null)
		{
			sendMessageFunc(nextPurchase);
		}
	}

	public static void Update()
	{
		UpdateIapSystem();
		if (UIGroupState.shopWindow)
		{
			VerifyIAPs();
			return;
		}
		timer += Time.deltaTime;
		if (timer > 5f)
		{
			timer = 0f;
			VerifyIAPs();
		}
	}

	private static void VerifyIAPs()
	{
		GameScreen_Town_Home homeScreen = Game.currentScreen as GameScreen_Town_Home;
		if (homeScreen != null)
		{
			UpdateDeliverItems(homeScreen.world, GameScreen_Town_Home.sendMessageFunc);
		}
	}

	public static void OnApplicationPause(bool pause)
	{
		// Guards against a pause event arriving before the manager exists.
		if (InAppPurchaseManager.Get() != null)
		{
			if (pause)
			{
				InAppPurchaseManager.Get().Pause();
			}
			else
			{
				InAppPurchaseManager.Get().Resume();
			}
		}
	}
}
