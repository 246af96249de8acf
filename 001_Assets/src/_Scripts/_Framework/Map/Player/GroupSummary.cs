/*
 * Small group record for lists, written to and read from DEObjectData under the keys "id",
 * "totalPoints", "name" and "leaderName"; FromData returns null for null data so DataItemList can
 * skip it.
 */
using UnityEngine;
using Priralin;

public class GroupSummary : DataConvertible
{
	public int id;
	public int totalPoints;
	public string name;
	public string leaderName;

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("id", id);
		data.SetInt("totalPoints", totalPoints);
		data.SetString("leaderName", leaderName);
		data.SetString("name", name);
		return data;
	}

	public static GroupSummary FromData(DEObjectData data)
	{
		GroupSummary groupSummary = null;
		if (data != null)
		{
			groupSummary = new GroupSummary();
			groupSummary.id = data.GetInt("id");
			groupSummary.totalPoints = data.GetInt("totalPoints");
			groupSummary.name = data.GetString("name");
			groupSummary.leaderName = data.GetString("leaderName");
		}
		
		return groupSummary;
	}
}
