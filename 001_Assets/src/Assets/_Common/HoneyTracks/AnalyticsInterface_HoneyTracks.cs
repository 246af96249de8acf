using UnityEngine;

// Implementation of analytics interface for the HoneyTracks service
public class AnalyticsInterface_HoneyTracks : AnalyticsInterface
{
	public AnalyticsInterface_HoneyTracks()
	{
	}
	
	override public void StartSession()
	{
		HoneyTracksManagerBase.Default().TrackLogin();		

		// The platform enum name, such as "Android", is recorded as the user's static
		// classification on every session start.
		HoneyTracksManagerBase.Default().TrackUserCustomStaticClassification(Application.platform.ToString());
	}
	
	override public void TrackLevelUp(int level)
	{
		HoneyTracksManagerBase.Default().TrackLevelup(level);
	}
	
	override public void StopSession()
	{
		HoneyTracksManagerBase.Default().TrackLogout();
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
		HoneyTracksManagerBase.Default().TrackVirtualCurrencyPurchase(virtualCurrencyAmount, 
		                                                              virtualCurrencyName, 
		                                                              paymentType, 
		                                                              revenue, 
		                                                              revenueCurrency, 
		                                                              payout, 
		                                                              payoutCurrency);
	}
	
	override public void TrackFunnelEvent(string funnelName, string funnelStep, string description)
	{
		// The description is not forwarded, and each funnel step counts as 1.
		HoneyTracksManagerBase.Default().TrackFeatureUsage(funnelName, funnelStep, null, null, 1);
	}
	
	override public void LogEvent( string eventLabel, string eventCategory, string eventAction, long value )
	{
		// The value is narrowed from long to int, so values outside the int range are not kept.
		HoneyTracksManagerBase.Default().TrackFeatureUsage(eventLabel, eventCategory, eventAction, (int)value);
	}
	
	override public void TrackNewUser()
	{
		HoneyTracksManagerBase.Default().TrackSignup();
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
		DEDebug.Log ( "TrackVirtualCurrencySpent " + featureType + " " + featureSubType + " " + virtualCurrencyAmount + " " + virtualCurrencyName );
		HoneyTracks.GameCurrency gameCurrency = new HoneyTracks.GameCurrency();
		// The amount is stored as its default string form. For example, 25.0 becomes "25".
		gameCurrency.Add ( virtualCurrencyName, virtualCurrencyAmount.ToString() );
		// False is always passed in place of isFreeAction. The amount is sent both directly and
		// inside gameCurrency.
		HoneyTracksManagerBase.Default().TrackVirtualGoodsFeaturePurchase(featureType, featureSubType, virtualCurrencyAmount, virtualCurrencyName, gameCurrency, quantity, false);
	}

	public static AnalyticsInterface_HoneyTracks Create()
	{		
		GameObject obj = GameObject.Find ( "HoneyTracksManager" );
		if (obj == null) 
		{
			Debug.LogError("Unable to find HoneyTracksManager!");
			return null;
		}
		
		// The manager component is enabled only here. If no object named "HoneyTracksManager"
		// exists, nothing is enabled and callers get null.
		obj.GetComponent<HoneyTracksManager>().enabled = true;
		return new AnalyticsInterface_HoneyTracks();
	}
}
