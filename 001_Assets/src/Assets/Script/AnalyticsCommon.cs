using UnityEngine;
using System.Collections.Generic;

public static class Analytics
{
	private static List<AnalyticsInterface> allInterfaces = new List<AnalyticsInterface>();
	
	public static void Init(Priralin.ConfigFileContents config)
	{
		AnalyticsInterface_HoneyTracks honeyTracksInstance = AnalyticsInterface_HoneyTracks.Create();
		if(honeyTracksInstance != null){
			allInterfaces.Add(honeyTracksInstance);
		}
		
		AnalyticsInterface_Facebook facebookInstance = AnalyticsInterface_Facebook.Create(config);
		if(facebookInstance != null){
			allInterfaces.Add(facebookInstance);
		}
    }
	
	static private bool CheckInitialised()
	{
		if(allInterfaces.Count > 0){
			return true;
		}else{
			DEDebug.LogError("Analytics.Init was not called!");
			return false;
		}
	}
	
	public static void StartSession()
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.StartSession();
			}
		}
	}
	
	/// <summary>
	/// Forces each analytics interface to process its queued events.
	/// </summary>
	
	public static void Flush()
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.Flush();
			}
		}
	}
	
	public static void Shutdown()
	{
		if(CheckInitialised()){
			// Flush before attempting a shutdown!
			Flush();
			
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.StopSession();
			}
		}
	}
	
	/// <summary>
	/// To log a screen, as if a new screen/window/view was loaded, eg Main Menu Screen
	/// </summary>
	/// <param name='title'>
	/// Title.
	/// </param>
	public static void LogScreen(string title)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.LogScreen(title);
			}
		}
	}
	
	/// <summary>
	/// Event logging.
	/// </summary>
	/// <param name='eventLabel'>
	/// Event label.
	/// </param>
	/// <param name='eventCategory'>
	/// Event category.
	/// </param>
	/// <param name='eventAction'>
	/// Event action.
	/// </param>
	public static void LogEvent(string eventLabel, string eventCategory, string eventAction, long value = 1)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.LogEvent(eventLabel,eventCategory,eventAction, value);
			}
		}
	}
	
	/// <summary>
	/// Reports the current frame rate as a bucketed score event, eg "score_10".
	/// </summary>
	/// <param name='eventLabel'>
	/// Event label. E.g. time.
	/// </param>
	/// <param name='eventCategory'>
	/// Event category. eg ingame
	/// </param>
	public static void LogFPSScore(string eventLabel, string eventCategory)
	{
		int score = (int)((FPSCounter.fps + 1f)/6f);
		
		LogEvent(eventLabel, eventCategory, "score_" + score, score);
	}
	
	
	/// <summary>
	/// SetUserId is a NiceToHave and not neccessary to use.
	/// </summary>
	/// <param name='userId'>
	/// User id.
	/// </param>
	public static void SetUserId(string userId)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.SetUserId(userId);
			}
		}
	}
	
	/// <summary>
	/// LogTiming reports the total time, the category of time and a given label of the same time.
	/// </summary>
	/// <param name='timingCategory'>
	/// Timing category.
	/// Eg 'Game' to groupthe different categories togheter
	/// </param>
	/// <param name='timingInterval'>
	/// Timing interval.
	/// Eg. total time spent on _Current level_
	/// </param>
	/// <param name='timingName'>
	/// Timing name.
	/// Eg. _Current Level_
	/// </param>
	/// <param name='timingLabel'>
	/// Timing label.
	/// Eg Anrkchoyle Keep
	/// </param>
	public static void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.LogTiming(timingCategory,timingInterval,timingName,timingLabel);
			}
		}
	}
	
	/// <summary>
	/// Simplified version of a level up, when the user raises a level.
	/// </summary>
	/// <param name='level'>
	/// Raised level number.
	/// </param>
	public static void TrackLevelUp(int level)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.TrackLevelUp(level);
			}
		}
	}
	
	/// <summary>
	/// Tracks a In app purchases.
	/// </summary>
	/// <param name='packageName'>
	/// Package name of the bought package.
	/// </param>
	/// <param name='virtualCurrencyAmount'>
	/// Amount of virtual currency gained
	/// </param>
	/// <param name='virtualCurrencyName'>
	/// Virtual currency name. Eg. Money/Gold
	/// </param>
	/// <param name='paymentType'>
	/// Payment type. Eg Google InApp purchase
	/// </param>
	/// <param name='revenue'>
	/// Revenue gained
	/// </param>
	/// <param name='revenueCurrency'>
	/// Revenue currency name. Eg $ or USD
	/// </param>
	/// <param name='payout'>
	/// Payout. How much Google gets, 30%
	/// </param>
	/// <param name='payoutCurrency'>
	/// Payout currency name. Eg $ or USD
	/// </param>
	public static void LogVirtualCurrencyPurchase(
		string packageName, int virtualCurrencyAmount, string virtualCurrencyName, string paymentType,
		double revenue, string revenueCurrency,
		double payout, string payoutCurrency)
	{

		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.LogVirtualCurrencyPurchase(packageName, virtualCurrencyAmount, virtualCurrencyName, paymentType, revenue, revenueCurrency, payout, payoutCurrency);
			}
		}
	}
	
	/// <summary>
	/// Honeytracks only.
	/// </summary>
	/// <param name='funnelName'>
	/// Funnel name. Eg. BUY_FLURRY_SCIENTIST
	/// </param>
	/// <param name='funnelStep'>
	/// Funnel step. Eg BUY_FRENZY
	/// </param>
	/// <param name='description'>
	/// Description. Eg. Do u have cash?
	/// </param>
	public static void TrackFunnelEvent(string funnelName, string funnelStep, string description)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.TrackFunnelEvent(funnelName, funnelStep, description);
			}
		}
	}
	
	/// <summary>
	/// Honeytracks Only.
	/// </summary>
	/// <param name='featureType'>
	/// Feature type. Eg. Wood resource
	/// </param>
	/// <param name='featureSubType'>
	/// Feature sub type. Eg Wood Building
	/// </param>
	/// <param name='virtualCurrencyAmount'>
	/// Virtual currency amount. Eg the amount spent
	/// </param>
	/// <param name='virtualCurrencyName'>
	/// Virtual currency name. Money/Gold
	/// </param>
	/// <param name='quantity'>
	/// Quantity. Eg. amount of items bought
	/// </param>
	/// <param name='isFreeAction'>
	/// Is free action. default is false.
	/// </param>
	public static void TrackVirtualCurrencySpent(string featureType, string featureSubType, double virtualCurrencyAmount, string virtualCurrencyName = "Gold", int quantity = 1, bool isFreeAction = false)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.TrackVirtualCurrencySpent(featureType,featureSubType,virtualCurrencyAmount,virtualCurrencyName,quantity,isFreeAction);
			}
		}
	}
	
	/// <summary>
	/// Track new user.
	/// </summary>
	public static void TrackNewUser()
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.TrackNewUser();
			}
		}
	}
	
	/// <summary>
	/// Track the Tutorial completed.
	/// </summary>
	public static void TrackCompletedTutorial()
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.TrackCompletedTutorial();
			}
		}
	}
	
	/// <summary>
	/// Completed the objective.
	/// </summary>
	/// <param name='objectiveId'>
	/// Objective identifier.
	/// </param>
	public static void CompletedObjective(int objectiveId)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.CompletedObjective(objectiveId);
			}
		}
	}
	
	/// <summary>
	/// Claimed reward for the objective.
	/// </summary>
	/// <param name='objectiveId'>
	/// Objective identifier.
	/// </param>
	public static void ClaimedObjective(int objectiveId)
	{
		if(CheckInitialised()){
			foreach (AnalyticsInterface interfaceInstance in allInterfaces){
				interfaceInstance.ClaimedObjective(objectiveId);
			}
		}
	}
}
