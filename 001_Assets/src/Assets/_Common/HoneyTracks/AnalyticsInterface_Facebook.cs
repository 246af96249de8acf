using System.Collections.Generic;
using UnityEngine;

// Implementation of analytics interface for the Facebook platform
public class AnalyticsInterface_Facebook : AnalyticsInterface
{
	public AnalyticsInterface_Facebook() { }
	
	/// <summary>
	/// The config is not read, so creation always succeeds.
	/// </summary>
	public static AnalyticsInterface_Facebook Create( Priralin.ConfigFileContents config )  {	
		return new AnalyticsInterface_Facebook();		
	}

	override public void CompletedObjective(int objectiveId)
	{
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		
		eventParams["objective_id"] = "objective_" + objectiveId;
		// The objective id is sent twice: as the event value and as a string label. For example, 7
		// becomes value 7f and "objective_7".
		FB.AppEvents.LogEvent( FBAppEventName.UnlockedAchievement, (float)objectiveId, eventParams );
	}
	
	override public void TrackCompletedTutorial()
	{       
		FB.AppEvents.LogEvent( FBAppEventName.CompletedTutorial, 1f, null );
	}

	override public void TrackLevelUp(int level)
	{
		FB.AppEvents.LogEvent( FBAppEventName.AchievedLevel, (float)level, null );
	}

	override public void LogVirtualCurrencyPurchase(
		string packageName, 
		int virtualCurrencyAmount,
		string virtualCurrencyName,
		string paymentType,
		double revenue,
		string revenueCurrency,
		double payout,
		string payoutCurrency)
	{
		// Purchases are not reported here on iOS
		if(Application.platform == RuntimePlatform.IPhonePlayer)
			return;

		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		eventParams["mygame_packagename"] = packageName;
		
		// Only the revenue, its currency and the package name reach Facebook. Revenue is narrowed
		// from double to float.
		FB.AppEvents.LogPurchase( (float)revenue, revenueCurrency, eventParams );
	}

	override public void TrackVirtualCurrencySpent(
		string          featureType,
		string          featureSubType,
		double          virtualCurrencyAmount,
		string          virtualCurrencyName,
		int             quantity,
		bool            isFreeAction
	)
	{
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		eventParams["featureType"] = featureType;
		eventParams["featureSubType"] = featureSubType;
		// Quantity, currency name and the free-action flag are not sent. The amount is narrowed
		// from double to float.
		FB.AppEvents.LogEvent( FBAppEventName.SpentCredits, (float)virtualCurrencyAmount, eventParams );
	}
}
