/// <summary>
/// Anything a DEGameState holds and updates each frame. The world sets itself on AddObject and clears itself on removal.
/// </summary>
public abstract class DEObjectBase
{
	public DEGameState world;
	public bool _markedAsRemoved;

	public virtual void Update()
	{
	}

	public virtual void Shutdown()
	{
	}
}
