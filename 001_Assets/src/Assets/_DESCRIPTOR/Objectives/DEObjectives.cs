/*
 * Holds every objective defined in the objectives spreadsheet, loading rows 0, 1, 2 and so on
 * until the first id with no display_order. The main list is sorted by id, so objectives[i] has id
 * i, and ToData and FromData rely on this to store claimed flags as bit i of a byte array. A
 * second list sorted by display_order serves GetNextObjective.
 * UpdateDisplayObjectiveCompleteNotification checks one objective per call in round-robin order,
 * and it uses PlayerPrefs flags so each completion popup appears only once.
 */
using System.Collections.Generic;
using UnityEngine;

public class DEObjectives
{
	/// <summary>
	/// The sheet is cached across all instances. If loading fails, the error is logged and the
	/// field stays null, so the next access tries again.
	/// </summary>
	static Priralin.Spreadsheet _spreadsheet;
	
	public static Priralin.Spreadsheet spreadsheet
	{
		get
		{
			if (_spreadsheet == null)
			{
				_spreadsheet = SpreadsheetCache.GetByName("Objectives");
				if (_spreadsheet == null)
				{
					DEDebug.LogError("Unable to load objectives spreadsheet!");
				}
			}

			return _spreadsheet;
		}
	}
	
	private List<DEObjective> objectives = new List<DEObjective>();
	private List<DEObjective> _sortedObjectives;
	private List<DEObjective> sortedObjectives
	{
		get
		{
			// The list is rebuilt only when it is missing or its count differs from objectives;
			// changes that keep the count the same do not trigger a rebuild.
			if (_sortedObjectives == null || _sortedObjectives.Count != objectives.Count)
			{
				_sortedObjectives = new List<DEObjective>();
				for (int i = 0; i < objectives.Count; i++)
				{
					_sortedObjectives.Add(objectives[i]);
				}
				_sortedObjectives.Sort((o1, o2) => o1.sortOrder.CompareTo(o2.sortOrder));
			}
			return _sortedObjectives;
		}
	}
	
	public DEObjectives()
	{
		// Loading stops at the first gap: with rows 0, 1, 2 and 4, only ids 0-2 are loaded.
		for (int i = 0; spreadsheet.ContainsKey(i.ToString(), "display_order"); i++)
		{
			objectives.Add(new DEObjective(i, false));
		}
		
		SortObjectives();
	}
	
	DEObjectives(List<DEObjective> objectives)
	{
		this.objectives = objectives;
		SortObjectives();
	}
	
	public int Count
	{
		get { return objectives.Count; }
	}
	
	public List<DEObjective> GetListCopy()
	{
		List<DEObjective> ret = new List<DEObjective>();
		for (int i = 0; i < objectives.Count; i++)
		{
			ret.Add(objectives[i]);
		}
		return ret;
	}
	
	void SortObjectives()
	{
		// Sorting by id keeps list index equal to id for contiguous loads, and the bit positions
		// in ToData depend on that.
		objectives.Sort((DEObjective o1, DEObjective o2) => o1.id.CompareTo(o2.id));
	}
	
	public DEObjective Get(int index)
	{
		return objectives[index];
	}
	
	public DEObjective GetById(int objectiveId)
	{
		for (int i = 0; i < objectives.Count; i++)
		{
			if (objectives[i].id == objectiveId)
				return objectives[i];
		}
		
		return null;
	}

	public static DEObjectives FromData(DEObjectData data)
	{
		byte[] claimedData = data.GetBytes("claimedData");
		// BitArray takes bits low bit first within each byte, so bit i is bit i%8 of byte i/8.
		// Objectives beyond the stored bits start unclaimed; with 2 bytes saved, ids 16 and up are
		// unclaimed.
		var claimed = new System.Collections.BitArray(claimedData);
		
		List<DEObjective> objectives = new List<DEObjective>();
		
		for (int i = 0; spreadsheet.ContainsKey(i.ToString(), "display_order"); i++)
		{
			if (i < claimed.Count)
				objectives.Add(new DEObjective(i, claimed.Get(i)));
			else
				objectives.Add(new DEObjective(i, false));
		}
		
		return new DEObjectives(objectives);
	}

	public DEObjectData ToData()
	{
		var bits = new System.Collections.BitArray(0);

		int i;

		for (i = 0; i < objectives.Count; i++)
		{
			bits.Length += 1;
			bits.Set(i, objectives[i].claimed);
		}

		// The byte count is rounded up, so 10 objectives need 2 bytes and the unused high bits are
		// zero.
		var bytes = new byte[(int) System.Math.Ceiling(bits.Length / 8.0)];

		bits.CopyTo(bytes, 0);

		var data = new DEObjectData();

		data.SetBytes("claimedData", bytes);

		return data;
	}

	public int CountClaimable(DEGameState gs)
	{
		int count = 0;
		for (int i = 0; i < objectives.Count; i++)
		{
			count += objectives[i].IsClaimable(gs) ? 1 : 0;
		}
		return count;
	}

	public bool ClaimById(DEGameState gs, int id)
	{
		for (int i = 0; i < objectives.Count; i++)
		{
			if (objectives[i].id == id && objectives[i].IsClaimable(gs))
			{
				return objectives[i].Claim(gs);
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns the first objective in display order that is enabled, unclaimed and not yet
	/// completable, or null if none remains.
	/// </summary>
	public DEObjective GetNextObjective(DEGameState gs)
	{
		for (int i = 0; i < sortedObjectives.Count; i++)
		{
			if (!sortedObjectives[i].claimed && !sortedObjectives[i].IsClaimable(gs) && !sortedObjectives[i].disabled)
				return sortedObjectives[i];
		}

		return null;
	}

	/// <summary>
	/// This cursor persists between calls so that successive calls walk through the objectives in
	/// turn.
	/// </summary>
	int lastUpdatedIndex;

	public void UpdateDisplayObjectiveCompleteNotification(DEGameState gs)
	{
		// Starting updateCount at 1 makes each call examine exactly one objective and then advance
		// the cursor.
		int updateCount = 1;
		while (updateCount > 0)
		{
			updateCount--;
			int index = this.lastUpdatedIndex;


			// The popup is shown only for an unclaimed, enabled, completable objective that has
			// not been notified before, and only when no quick notification popup is already open.
			if (objectives[index].claimed == false &&
				objectives[index].disabled == false &&
				objectives[index].IsClaimable(gs) &&
				PlayerPrefs.GetInt("notifiedObjectiveComplete" + index, 0) != 1 &&
				Game.uiDrawCall.FindControl<Priralin.UIControl_Container>("quickNotificationPopUp", true) == null)
			{
				AudioManager.Play("objective_complete");

				// The popup shows a coloured title line, using the achievement wording when the
				// objective is an achievement, followed by the objective's title and description.
				Priralin.UIControl_Container quickNotificationPopUP = PopupWindows.DisplayQuickNotificationPopUp(
						"#FFFF00FF" + Priralin.UIText.Get(!objectives[index].isAchievement ? "objective_completed_title" : "achievement_completed_titile") + ": #00FFFFFF" + objectives[index].localizedTitle + "#FFFFFFFF" + "\n" + objectives[index].localizedDescription
					);
				Priralin.UIControl_DrawCall exclamationMarkDraw = quickNotificationPopUP.FindControl<Priralin.UIControl_DrawCall>("tag_exclamation", true);

				// For achievements, the icon becomes the objective's own sprite, and 100% progress
				// is reported to the social platform under "objective_<id>" when signed in.
				if (objectives[index].isAchievement)
				{
						if (exclamationMarkDraw != null)
						{
							exclamationMarkDraw.MakeInfoUnique().materialPath = "Atlases/unitConcepts1Material";
							exclamationMarkDraw.MakeInfoUnique().atlasId = "Concepts1Atlas";
							exclamationMarkDraw.FindControl<Priralin.UIControl_Sprite>(true).MakeInfoUnique().spriteId = "objective_" + objectives[index].id;

							exclamationMarkDraw.Realign();
								
						}

						if (Game.authenticatedWithSocialPlatform)
						{
							string achievmentPostfix = "";

							string achievementIdForObjectivePostfix = "objective_" + objectives[index].id + achievmentPostfix;
							Social.ReportProgress(achievementIdForObjectivePostfix, 100.0, result => {
								Debug.Log("Reported achievement progress: " + result);
							});
						}
				}
				else
				{
						exclamationMarkDraw.FindControl<Priralin.UIControl_Sprite>(true).MakeInfoUnique().spriteId = "tag_exclamation";
						exclamationMarkDraw.Realign();
				}

				// The flag is keyed by list index, which equals the id; ResetPlayerPrefsKeys
				// clears these same keys.
				PlayerPrefs.SetInt("notifiedObjectiveComplete" + index, 1);

				// Analytics receives the display order, not the id.
				Analytics.CompletedObjective(objectives[index].sortOrder);
			}

			this.lastUpdatedIndex++;
			if (this.lastUpdatedIndex >= this.objectives.Count)
			{
                this.lastUpdatedIndex = 0;
			}
		}
    }

	public void ResetPlayerPrefsKeys()
	{
		for (int i = 0; i < this.objectives.Count; i++)
		{
			PlayerPrefs.SetInt("notifiedObjectiveComplete" + i, 0);
		}
	}
}
