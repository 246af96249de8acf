/*
 * Buffers outgoing message data in an optional command queue, which is pumped each frame and
 * flushed on pause or deactivation. Subclasses create the queue; while it is null, messages are
 * rejected and flushing is skipped.
 */
using UnityEngine;

public class GameScreen_Town_Editor : GameScreen_Town
{
	protected DECommandQueue messageQueue;
	
	public override void OnDeactivate ()
	{
		if (messageQueue != null)
		{
			messageQueue.Flush();
			messageQueue = null;
		}
		
		base.OnDeactivate();
	}
	
	public override void OnApplicationPause (bool start)
	{
		// Flush messages
		if (start && (messageQueue != null))
		{
			messageQueue.Flush();
		}
		
		base.OnApplicationPause(start);
	}
	
	public override void Update ()
	{
		base.Update ();
		
		if (messageQueue != null)
		{
			messageQueue.Update();
		}
	}
	
	protected bool AddMessageToQueue(DEObjectData message)
	{
		if ((message != null) && (messageQueue != null))
		{
			if (message.GetString("objectTypeId") == "unit")
			{
				Debug.LogWarning("Units not supported in server this way.");
				return false;
			}
			messageQueue.Add(message);			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns false for every structure here; subclasses may override it to enforce object limits.
	/// </summary>
	public virtual bool CanBuildMoreOf(DEObject_Structure structure)
	{
		// Base Game doesn't care about objectlimits - singleplayer does
		return false;
	}
}
