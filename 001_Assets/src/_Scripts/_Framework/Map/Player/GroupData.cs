/*
 * Holds a group's id, name, info text, approval flag and ranked member summaries, converting them
 * to and from DEObjectData with the member list nested under "playerSummaryList". FromData also
 * orders members by points, and SubmitChangeGroupDataRequest sends new info and approval settings
 * to the server as a "group_change_info" action.
 */
using UnityEngine;

public class GroupData
{
	public int id = -1;
	public string name;
	public DataItemList<PlayerSummary> playerSummaryList = new DataItemList<PlayerSummary>();
	public string groupInfo;
	public bool approvalNeeded;

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("id", id);
		data.SetString("name", name);
		data.SetString("groupInfo", groupInfo);
		data.SetBool("approvalNeeded", approvalNeeded);
		data.SetData("playerSummaryList", playerSummaryList.ToData());
		return data;
	}
	
	public override string ToString()
	{
		return ToData().ToString();
	}
	
	public static GroupData FromData(DEObjectData data)
	{
		// Empty data counts as no group, so callers get null rather than a default object.
		if (data == null || data.isEmpty)
		{
			return null;
		}
		
		GroupData output = new GroupData();
		output.playerSummaryList = DataItemList<PlayerSummary>.FromData(data.GetData("playerSummaryList"));
		output.name = data.GetString("name");
		output.id = data.GetInt("id");
		output.groupInfo = data.GetString("groupInfo", string.Empty);
		output.approvalNeeded = data.GetBool("approvalNeeded", false);

		// Sorts members by totalPoints, highest first: for x=10 and y=30 the comparer gives 20,
		// placing y ahead.
		output.playerSummaryList.list.Sort(
			(PlayerSummary x, PlayerSummary y) => 
			{ 
				return y.totalPoints - x.totalPoints; 
			}
		);
		
		return output;
	}

	public bool HasMember(int worldId)
	{
		for (int i = 0; i < playerSummaryList.list.Count; i++)
		{
			PlayerSummary ps = playerSummaryList.list[i];
			if (ps.id == worldId)
			{
				return true;
			}
		}

		return false;
	}

	public static void SubmitChangeGroupDataRequest(string groupInfo, bool approvalNeededState)
	{
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "group_change_info");
		request.SetBool("approvalNeeded", approvalNeededState);
		request.SetString("info", groupInfo);
		// Runs on response to show the confirmation message and play a sound.
		request.SetResponseCallback((DEObjectData response)=>
		                {
			UserMessages.ReportId("group_info_changed");
			AudioManager.Play("game_training_complete");
		});
		Game.serverConnection.Enqueue(request);
	}
}
