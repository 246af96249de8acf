/// <summary>
/// Base for populatable structures that hold resources; DepleteToPercentage does nothing unless a
/// subclass overrides it.
/// </summary>
public abstract class DEObject_ResourceHolder : DEObject_PopulatableStructure
{
	public virtual void DepleteToPercentage(float percentage)
	{
	}
}
