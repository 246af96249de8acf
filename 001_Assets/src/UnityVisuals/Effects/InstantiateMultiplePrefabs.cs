/*
 * Spawns one copy of a prefab for each entry in offsets, parented to this object, each once its
 * optional start time has passed, then removes this component. Start sizes the started flags to
 * match offsets. Each frame, Update checks every unstarted entry and calls StartEffect, which
 * places the instance and marks it started. Spawned objects stay as children after the component
 * is gone.
 */
using System;
using UnityEngine;

public class InstantiateMultiplePrefabs : MonoBehaviour
{
	public GameObject prefab;
	public Vector3[] offsets;
	public float[] startTimes;
	/// <summary>
	/// One flag per offset, sized in Start, so Update depends on Start having run with the same
	/// offsets array.
	/// </summary>
	private bool[] started;
	/// <summary>
	/// Seconds since the first Update. It grows after the checks, so a start time of 0 fires on the
	/// first frame.
	/// </summary>
	private float timer;
	public bool useVariations;
	
	// Use this for initialization
	public void Start()
	{
		timer = 0;
		if(offsets != null)
		{
			started = new bool[offsets.Length];
		}
	}
	
	// Update is called once per frame
	public void Update()
	{
		// Stays true only when every entry has already started, or when offsets or prefab is null
		// and the loop never runs. In both cases the component removes itself this frame.
		bool abort = true;
		for(int i=0; offsets != null && prefab != null && i<offsets.Length; i++)
		{
			if(!started[i])
			{
				abort = false;
				
				// Entries beyond the end of startTimes spawn immediately, as do all entries when
				// startTimes is null.
				if(startTimes != null && i < startTimes.Length)
				{
					if(timer >= startTimes[i])
					{
						StartEffect(i);
					}
				}
				else
				{
					StartEffect(i);
				}
			}
		}
		
		timer += Time.deltaTime;
		
		if(abort)
		{
			// Removes only this component, one frame after the last spawn, because the frame that
			// spawned it still saw an unstarted entry.
			Destroy(this);
		}
	}
	
	private void StartEffect(int index)
	{
		GameObject ps = null;
		if(useVariations)
		{
			// With variations, a prefab named "Spark_3" yields "Spark", and a random prefab is
			// picked from "Effects/Spark".
			int lastIndex = prefab.name.LastIndexOf('_');
			if(lastIndex == -1)
			{
				DEDebug.LogError("Invalid prefab name for useVariations. It needs to end with _N, where N is an integer");
				// Returns without marking the entry started, so the same error repeats on every
				// frame.
				return;
			}
			string recipe = prefab.name.Substring(0,lastIndex);
			ps = Priralin.UIControl_Prefab.InstantiateRandomPrefab("Effects/"+recipe);
		}
		else
		{
			ps = Instantiate(prefab) as GameObject;
		}
		
		ps.transform.parent = gameObject.transform;
		ps.transform.localPosition = offsets[index];
		// The local transform is reset so each instance sits exactly at its offset from this
		// object.
		ps.transform.localScale = Vector3.one;
		ps.transform.localRotation = Quaternion.identity;
		
		started[index] = true;
	}
}
