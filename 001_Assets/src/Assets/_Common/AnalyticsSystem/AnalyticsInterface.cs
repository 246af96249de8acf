using UnityEngine;

// Abstract interface to be implemented by platform-specific analytics implementations
public class AnalyticsInterface
{
	public AnalyticsInterface()
	{
	}
	
	// Start a new analytics tracking session
	virtual public void StartSession()
	{
	}
	
	// End the current analytics tracking session
	virtual public void StopSession()
	{
	}

	// Ensure all analytics data has been uploaded. 
	virtual public void Flush()
	{
	}
	
	//! DEPRECATED: use the specific Create* event functions from now on
	//! LogEvent is not very useful and provides on meaningful way to categocize events
	virtual public void LogEvent( string eventLabel, string eventCategory, string eventAction, long value )
	{
		
	}
	
	// Log timing event
	virtual public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
	{
	}
	
	// Set the user's id
	virtual public void SetUserId(string userId)
	{
	}
	
	// Track the amount of game currency spent
	virtual public void TrackVirtualCurrencySpent(
		string          featureType,
		string          featureSubType,
		double          virtualCurrencyAmount,
		string          virtualCurrencyName,
		int             quantity,
		bool            isFreeAction
	)
	{
	}
	
	// Track when a user has completed the tutorial
	virtual public void TrackCompletedTutorial()
	{
		LogEvent("completedTutorial", "completedTutorial", "completedTutorial", 1);
	}
	
	// Track when a user has moved to a new screen
	virtual public void LogScreen(string title)
	{
		LogEvent("screenVisited", title,null,1);
	}
	
	// Track when a user levels up
	virtual public void TrackLevelUp(int level)
	{
		LogEvent("levelUp", " ", "levelUp", level);
	}
	
	// Track a new user signup
	virtual public void TrackNewUser()
	{
		LogEvent("newUser", "newUser", "newUser", 1);
	}
	
	// Track a purchase of soft currency
	virtual public void LogVirtualCurrencyPurchase(
		string packageName, 
		int virtualCurrencyAmount,
		string virtualCurrencyName,
		string paymentType,
		double revenue, 
		string revenueCurrency, 
		double payout, 
		string payoutCurrency)
	{
		LogEvent("revenueGenerated", revenueCurrency, revenue.ToString(), 1);
	}

	virtual public void TrackFunnelEvent(string funnelName, string funnelStep, string description)
	{
		LogEvent(funnelName, " ", funnelStep, 1);
	}

	virtual public void CompletedObjective(int objectiveId)
	{
		DEDebug.Log("Analytics: Objective completed: " + objectiveId);
		TrackFunnelEvent("objectives", "objective_" + objectiveId, "completed");
	}

	// Track when an objective is claimed
	virtual public void ClaimedObjective(int objectiveId)
	{
		DEDebug.Log("Analytics: Objective claimed: " + objectiveId);
		TrackFunnelEvent("objectives", "objective_" + objectiveId, "claimed");
	}
}
