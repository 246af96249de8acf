/*
 * Describes one player for group and ranking views and converts it to and from DEObjectData,
 * plugging into DataItemList through the static FromData. It also maps a group rank to a text id
 * and localized text, and computes how long the snitching cooldown has left.
 */
using UnityEngine;
using Priralin;

public class PlayerSummary : DataConvertible
{
	/// <summary>
	/// Several names share values: Member, _Min and MafiaMember are 0, Leader and _Max are 3, and
	/// Invalid and NotInGroup are 4, so ranks from _Min to _Max run 0 to 3.
	/// </summary>
	public enum GroupStatus
	{
		_Min,
		Member = _Min,
		Senior,
		CoLeader,
		Leader,
		_Max = Leader,
		Invalid,
		NotInGroup = Invalid,
		MafiaMember = Member,
	}

	public int id;
	public int totalPoints;
	public int power;
	public string playerName;
	public int groupId;
	public string groupName;
	public GroupStatus groupStatus;
	public int troopsDonated;
	public int troopsReceived;
	public System.DateTime lastCaughtSnitching = System.DateTime.MinValue;
	public int protectorId = -1;
	
	public System.TimeSpan caughtSnitchingCoolDownTime
	{
		get
		{
			// Time left is last catch plus the interval minus server time, e.g. caught 30 minutes
			// ago with a two hour interval gives 1h30m; it goes negative once the interval has
			// passed.
			return lastCaughtSnitching.Add(DE.snitchTimeInterval).Subtract(DE.serverNow);
		}
	}
	
	public string TextIdForGroupStatus()
	{
		return TextIdForGroupStatus(groupStatus);
	}

	public string TextForGroupStatus()
	{
		return TextForGroupStatus(groupStatus);
	}

	public static string TextIdForGroupStatus(GroupStatus groupStatus)
	{
		switch (groupStatus)
		{
		case GroupStatus.Member:
			return "status_member";
		case GroupStatus.Senior:
			return "status_senior";
		case GroupStatus.CoLeader:
			return "status_coleader";
		case GroupStatus.Leader:
			return "status_leader";
		case GroupStatus.Invalid:
			return "status_invalid";
		}
		
		// Reached only for values outside 0 to 4, such as an unknown number cast from saved data.
		DEDebug.LogError("Unable to retrieve text id for group status=" + groupStatus);
		return "invalid";
	}

	public static string TextForGroupStatus(GroupStatus groupStatus)
	{
		return UIText.Get(TextIdForGroupStatus(groupStatus));
	}
	
	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("id", id);
		data.SetInt("totalPoints", totalPoints);
		
		data.SetString("playerName", playerName);
		data.SetString("groupName", groupName);
		data.SetInt("groupId", groupId);
		data.SetInt("groupStatus", (int)groupStatus);
		data.SetInt("troopsDonated", troopsDonated);
		data.SetInt("troopsReceived", troopsReceived);

		data.SetInt("protectorId", protectorId);

		data.SetInt("power", power);
		
		// MinValue means never caught, so the key is left out; FromData reads a missing key back
		// as MinValue.
		if (lastCaughtSnitching != System.DateTime.MinValue)
		{
			data.SetDate("lastCaughtSnitching", lastCaughtSnitching);
		}
		
		return data;
	}
	
	public static PlayerSummary FromData(DEObjectData data)
	{
		PlayerSummary playerSummary = null;
		if (data != null)
		{
			playerSummary = new PlayerSummary();
			playerSummary.id = data.GetInt("id");
			playerSummary.totalPoints = data.GetInt("totalPoints");
			playerSummary.playerName = data.GetString("playerName");

			playerSummary.groupId = data.GetInt("groupId", -1);
			playerSummary.groupName = data.GetString("groupName", null);
			playerSummary.groupStatus = (GroupStatus)data.GetInt("groupStatus", (int)GroupStatus.Member);
			playerSummary.troopsDonated = data.GetInt("troopsDonated", 0);
			playerSummary.troopsReceived = data.GetInt("troopsReceived", 0);
			playerSummary.lastCaughtSnitching = data.GetDate("lastCaughtSnitching", System.DateTime.MinValue);
			playerSummary.protectorId = data.GetInt("protectorId", -1);

			playerSummary.power = data.GetInt("power", 0);
		}

		return playerSummary;
	}
}
