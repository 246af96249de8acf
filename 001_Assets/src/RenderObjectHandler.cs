using UnityEngine;

/// <summary>
/// Per-frame behavior attached to a RenderObject. deObject is null while owner is null.
/// </summary>
public class RenderObjectHandler 
{

	public RenderObject owner;

	protected DEObject deObject
	{
		get { return owner == null ? null : owner.GetDEObject(); }
	}

	public virtual bool Update()
	{
		// return true to keep me alive
		return true;
	}
}
