/*
 * Keeps a list of battle summaries and serialises it as a DEObjectData whose keys are the indexes
 * 0, 1, 2 and so on, each holding one summary.
 */
using System;
using System.Collections.Generic;

public class DEBattleSummaryList {
	List<DEBattleSummary> list = new List<DEBattleSummary>();
	
	public int count { get {return list.Count; } }
	
	public void Add(DEBattleSummary summary) {
		if(summary!=null)
			list.Add(summary);
	}
	
	public DEBattleSummary GetAt(int index) {
		// An index at or past the end logs and returns null; a negative index throws from the
		// list.
		if (index >= list.Count) {
			DEDebug.LogError("Invalid index!");
			return null;
		}
		return list[index];
	}
	
	/// <summary>
	/// Expects ids sorted in descending order. The item goes before the first smaller id, so
	/// inserting 6 into 9, 5, 2 gives 9, 6, 5, 2, and an equal id met first returns false.
	/// </summary>
	public bool InsertOrdered(DEBattleSummary item) {
		for (int i=0; i<list.Count; ++i) {
			if (item.id == list[i].id) {
				return false;
			}
			if (item.id > list[i].id) {
				list.Insert(i,item);
				return true;
			}
		}
		list.Add(item);
		return true;
	}
	
	public DEObjectData ToData() {
		DEObjectData resultData = new DEObjectData();
		
		for(int i=0;i<this.count;i++) {
			resultData.SetData(i.ToString(),this.GetAt(i).ToData());
		}
		
		return resultData;
	}
	
	public void MakeLightWeight() {
		for(int i=0;i<this.count;i++) {
			this.GetAt(i).MakeLightWeight();
		}
	}
	
	public override string ToString() {
		return ToData().ToString();
	}
	
	public static DEBattleSummaryList FromData(DEObjectData data) {
		if(data==null)
			return null;
		
		int i = 0;
		DEBattleSummaryList result = new DEBattleSummaryList();
		
		// Reads consecutive indexes until the first gap. An entry that restores to null is skipped
		// by Add, so later entries shift down.
		while(data.ContainsKey(i.ToString())) {
			result.Add(DEBattleSummary.FromData(data.GetData(i.ToString())));
			
			i++;
		}
		
		return result;
	}
	
	public static DEBattleSummaryList FromString(string s) {
		if(s==null || s.Length<2)
			return null;
		
		DEObjectData data = DEObjectData.FromString(s);
		return DEBattleSummaryList.FromData(data);
	}
}
