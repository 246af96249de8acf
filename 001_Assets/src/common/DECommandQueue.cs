/*
 * Batches outgoing message objects and sends them to the server as one request after a quiet
 * period. Add appends a message and restarts the timer, and Update calls Flush once messageTimer
 * seconds pass without a new Add. Flush wraps the pending messages and the fixed fields into a
 * DEServerRequest queued on Game.serverConnection. The response goes to RequestCallback, which
 * reports validated in-app purchases to analytics.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Priralin;

public class DECommandQueue
{
	private float timer = 0.0f;

	/// <summary>
	/// Copied onto every flushed request as string parameters.
	/// </summary>
	private Dictionary<string, string> fields = new Dictionary<string, string>();
	private List<DEObjectData> messages = new List<DEObjectData>();

	/// <summary>
	/// Seconds of inactivity after the last Add before Update flushes.
	/// </summary>
	public float messageTimer = 4.0f;

	public DECommandQueue()
	{
	}

	public void Add(DEObjectData m)
	{
		// Null messages are ignored and do not restart the timer.
		if(m != null)
		{
			messages.Add(m);
			timer = 0.0f;
		}
	}

	public void SetField(string id, string content)
	{
		// Dictionary.Add throws on an id that is already present, so each field can be set only
		// once.
		fields.Add(id, content);
	}

	public bool Update()
	{
		timer += UnityEngine.Time.deltaTime;
		if(timer > messageTimer)
		{
			if(messages != null && messages.Count > 0)
			{
				Flush();
			}
		}

		return true;
	}

	public void Flush()
	{
		if (messages != null && messages.Count > 0)
		{
			DEServerRequest request = new DEServerRequest();
			foreach(KeyValuePair<string, string> entry in fields)
			{
				request.SetString(entry.Key, entry.Value);
			}
			
			DEObjectData dates = new DEObjectData();

			for(int i=0; i<messages.Count; i++)
			{
				// Messages are keyed "0", "1" and so on, in arrival order.
				dates.SetData(i.ToString(), messages[i]);
			}

			DEObject_Club.GroupDispatchUnitsMessages(dates, 0);

			request.SetData("data", dates);
			Game.serverConnection.Enqueue(request);
			request.SetResponseCallback(RequestCallback);

			// A fresh list replaces the sent one, so messages added later form the next batch.
			messages = new List<DEObjectData>();
		}
	}

	private void RequestCallback(DEObjectData data)
	{
		// Walks the keys validatedIap0, validatedIap1 and onward, stopping at the first missing
		// index.
		for(int i=0; data.ContainsKey("validatedIap"+i); i++)
		{
			string iapId = data.GetString("validatedIap"+i);
			if(iapId != null && iapId.Length > 0)
			{
				string localPriceString = GameInAppPurchaseManager.GetProductPrice(iapId);
				localPriceString = localPriceString.Trim();

				// Iterate until you find a digit
				
				string currencyCode = null;
				string priceString = null;
				// Splits the localized price at its first digit, so "$4.99" gives currency "$" and
				// price "4.99". A price with no text before its digits, or no digit at all, is not
				// logged.
				for(int c=0; c<localPriceString.Length; c++)
				{
					if(Char.IsNumber(localPriceString[c]))
					{
						currencyCode = localPriceString.Substring(0, c);
						priceString = localPriceString.Substring(c);
						break;
					}
				}

				if(currencyCode != null && currencyCode.Length > 0 && 
				   priceString != null && priceString.Length > 0)
				{
					double priceValue;
					if(Double.TryParse(priceString, out priceValue))
					{
						DEInAppPurchases.IAPData iapData = DEInAppPurchases.GetData(iapId);
						if(iapData != null)
						{
							// The second amount is the parsed price times 0.7, reported in the
							// same currency.
							Analytics.LogVirtualCurrencyPurchase(
								iapData.productId,
								iapData.runes,
								"Gold",
								"Default",
								priceValue,
								currencyCode,
								priceValue * 0.7f,
								currencyCode);
							
							DEDebug.Log("Tracked purchase of " + iapData.runes + ", Gold, Default, " + priceValue + ", " + currencyCode + ", " + (priceValue * 0.7f) + ", " + currencyCode);
						}
					}
				}
				else
				{
					DEDebug.LogError("parts.Length < 2");
				}
			}
		}
	}

}
