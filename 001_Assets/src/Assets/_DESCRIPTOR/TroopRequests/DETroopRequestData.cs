/// <summary>
/// Tracks one troop request as totals requested and donated, and converts them to and from
/// DEObjectData under three integer keys. Every field starts at -1 until Create or FromData fills
/// it.
/// </summary>
public class DETroopRequestData
{
	public int troopRequestId = -1;
	public int totalTroopsRequested = -1;
	public int totalTroopsDonated = -1;
	
	public DETroopRequestData()
	{
	}
	
	public int housingSpaceLeft
	{
		get
		{
			// Donations beyond the request are clamped at zero: 20 requested and 25 donated gives
			// 0.
			return DE.Max(totalTroopsRequested - totalTroopsDonated, 0);
		}
	}
	
	public float percentageComplete
	{
		get
		{
			// A non-positive request, including the default -1, counts as fully complete, which
			// also avoids dividing by zero.
			if (totalTroopsRequested <= 0)
			{
				return 1f;
			}
			else
			{
				// 8 donated out of 20 gives 0.4, and overdonation is capped at 1.
				return DE.Clamp01((float)totalTroopsDonated / (float)totalTroopsRequested);
			}
		}
	}
	
	public static DETroopRequestData Create(int troopRequestId, int totalTroopsRequested, int totalTroopsDonated)
	{
		DETroopRequestData data = new DETroopRequestData();
		
		data.troopRequestId = troopRequestId;
		data.totalTroopsRequested = totalTroopsRequested;
		data.totalTroopsDonated = totalTroopsDonated;
		
		return data;
	}
	
	public static DETroopRequestData FromData(DEObjectData data)
	{
		// A null input is logged and yields null instead of an object with default fields.
		if (data == null)
		{
			DEDebug.LogError("DETroopRequestData.FromData - data is null");
			return null;
		}
		
		DETroopRequestData result = new DETroopRequestData();

		result.troopRequestId      = data.GetInt("troopRequestId");
		result.totalTroopsRequested = data.GetInt("totalTroopsRequested");
		result.totalTroopsDonated   = data.GetInt("totalTroopsDonated");
		
		return result;
	}
	
	public DEObjectData ToData()
	{
		DEObjectData result = new DEObjectData();

		result.SetInt("troopRequestId", troopRequestId);
		result.SetInt("totalTroopsRequested", totalTroopsRequested);
		result.SetInt("totalTroopsDonated", totalTroopsDonated);

		return result;
	}
}
