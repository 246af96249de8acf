/// <summary>
/// Carries server-tunable feature switches and numbers, read from and written to a DEObjectData
/// under keys that match the field names. FromData falls back to a built-in default for each
/// missing key, and ToData writes every field back. KeepValuesSafe is separate and must be called
/// to clamp the snitch, watch-back and timeout values into range, because FromData does not call
/// it.
/// </summary>
public class DEGameSettings
{
	public bool maintenanceMode;

	public bool enableSnitching;
	public bool enableParty;

	public bool enableRatingRequestWindow;
	public bool enableIncentivizedTwitterAndFBLikes;
	
	public int maxPlayersPerGroup;
	
	public int snitchTimeIntervalHours;
	public float snitchProbabilityOfBeingCaught;
	public float snitchComissionPercent;
	
	public float watchBackUnitsToSendMultiplier;
	public int clientTimeoutAndReloadMessageMinutes;

	public bool enableIndividualRaids;
	public int individualRaidMinCost, individualRaidMaxCost;
	public int goldSecret_GoldAmount;
	public int badBlueCostMultiplier;
	
	public bool enableMoreGames;
	
	/// <summary>
	/// Defaults turn maintenance mode and more-games off and the other feature flags on; for
	/// example, a missing maxPlayersPerGroup becomes 20.
	/// </summary>
	public static DEGameSettings FromData(DEObjectData data)
	{
		var settings = new DEGameSettings();
		
		settings.maintenanceMode = data.GetBool("maintenanceMode", false);

		settings.enableSnitching = data.GetBool("enableSnitching", true);
		settings.enableParty = data.GetBool("enableParty", true);

		settings.enableRatingRequestWindow = data.GetBool("enableRatingRequestWindow", true);
		settings.enableIncentivizedTwitterAndFBLikes = data.GetBool("enableIncentivizedTwitterAndFBLikes", true);

		settings.maxPlayersPerGroup = data.GetInt("maxPlayersPerGroup", 20);
		
		settings.snitchTimeIntervalHours = data.GetInt("snitchTimeIntervalHours", 12);
		// This is treated as a 0 to 1 probability, but only KeepValuesSafe forces it into that
		// range.
		settings.snitchProbabilityOfBeingCaught = data.GetFloat("snitchProbabilityOfBeingCaught", 0.5f);
		// The commission is a fraction, with 0.2 meaning 20 percent, and KeepValuesSafe caps it at
		// 0.5.
		settings.snitchComissionPercent = data.GetFloat("snitchComissionPercent", 0.2f);

		// The int literal 2 is converted to the float default.
		settings.watchBackUnitsToSendMultiplier = data.GetFloat("watchBackUnitsToSendMultiplier", 2);
		
		settings.enableIndividualRaids = data.GetBool("enableIndividualRaids", true);
		settings.individualRaidMinCost = data.GetInt("individualRaidMinCost", 1);
		settings.individualRaidMaxCost = data.GetInt("individualRaidMaxCost", 200);
		
		// Read in minutes with a default of 120; KeepValuesSafe limits it to between 5 and 1000.
		settings.clientTimeoutAndReloadMessageMinutes = data.GetInt("clientTimeoutAndReloadMessageMinutes", 120);
		
		settings.goldSecret_GoldAmount = data.GetInt("goldSecret_GoldAmount", 200);
		settings.badBlueCostMultiplier = data.GetInt("badBlueCostMultiplier", 25);
		
		settings.enableMoreGames = data.GetBool("enableMoreGames", false);
		
		return settings;
	}
	
	public DEObjectData ToData()
	{
		// Writes exactly the keys FromData reads, so the result can be passed back through
		// FromData.
		DEObjectData data = new DEObjectData();
		
		data.SetBool("maintenanceMode", maintenanceMode);
		
		data.SetBool("enableSnitching", enableSnitching);
		data.SetBool("enableParty", enableParty);
		
		data.SetBool("enableRatingRequestWindow", enableRatingRequestWindow);
		data.SetBool("enableIncentivizedTwitterAndFBLikes", enableIncentivizedTwitterAndFBLikes);
		
		data.SetInt("maxPlayersPerGroup", maxPlayersPerGroup);
		
		data.SetInt("snitchTimeIntervalHours", snitchTimeIntervalHours);
		data.SetFloat("snitchProbabilityOfBeingCaught", snitchProbabilityOfBeingCaught);
		data.SetFloat("snitchComissionPercent", snitchComissionPercent);
		
		data.SetFloat("watchBackUnitsToSendMultiplier", watchBackUnitsToSendMultiplier);
		
		data.SetBool("enableIndividualRaids", enableIndividualRaids);
		data.SetInt("individualRaidMinCost", individualRaidMinCost);
		data.SetInt("individualRaidMaxCost", individualRaidMaxCost);
		
		data.SetInt("clientTimeoutAndReloadMessageMinutes", clientTimeoutAndReloadMessageMinutes);

		data.SetInt("goldSecret_GoldAmount", goldSecret_GoldAmount);
		data.SetInt("badBlueCostMultiplier", badBlueCostMultiplier);
		
		data.SetBool("enableMoreGames", enableMoreGames);
		
		return data;
	}

	public void KeepValuesSafe()
	{
		// Only these four fields are clamped: a multiplier of 20 becomes 15, and a timeout of 2
		// minutes becomes 5. Raid costs, gold amount and the other fields keep whatever was
		// loaded.
		snitchProbabilityOfBeingCaught = DE.Clamp(snitchProbabilityOfBeingCaught, 0, 1);
		snitchComissionPercent = DE.Clamp(snitchComissionPercent, 0, 0.5f);
		watchBackUnitsToSendMultiplier = DE.Clamp(watchBackUnitsToSendMultiplier, 1, 15);
		clientTimeoutAndReloadMessageMinutes = DE.Clamp(clientTimeoutAndReloadMessageMinutes, 5, 1000);
	}
}
