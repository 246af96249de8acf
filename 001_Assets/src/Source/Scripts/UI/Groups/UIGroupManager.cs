/*
 * Keeps an ordered list of UI groups and updates them in insertion order. It can find or remove
 * the first group of a given type. Shutdown shuts down every group and nulls the list; after that,
 * Update only logs an error and lookups return null.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIGroupManager
{
	List<UIGroup> groups = new List<UIGroup>();

	public T GetFirst<T>() where T : UIGroup
	{
		for(int i = 0; groups != null && i < groups.Count; i++ )
		{
			if(groups[i] is T)
			{
				return groups[i] as T;
			}
		}
		return null;
	}

	public T RemoveFirst<T>() where T : UIGroup
	{
		T ret = GetFirst<T>();
		if(ret != null)
		{
			// The group is shut down before it leaves the list, so its controls are released while
			// it is still tracked.
			ret.Shutdown();
			groups.Remove(ret);
		}
		return null;
	}
	
	public void Add(UIGroup g)
	{
		if(g!=null)
		{
			groups.Add(g);
		}
	}

	public void Update()
	{
		if(groups == null)
		{
			Debug.LogError("This UIGroupManager has been shutdown.");
			return;
		}

		for (int i = 0; i < groups.Count; i++) 
		{
			UIGroup group = groups[i];

			group.Update();
		}
	}

	public void Shutdown()
	{
		for (int i = 0; groups != null && i < groups.Count; i++) 
		{
			groups[i].Shutdown();
		}
		
		groups = null;
	}
}
