/*
 * Forms the base node of a render tree built over a DEObject. Each node can hold child nodes and
 * handlers, and both lists are created on first use. Update runs every child and then every
 * handler, and drops handlers whose Update returns false. Reposition, ApplyTintColor, Recreate and
 * SetSelected only recurse so subclasses can add work. Shutdown tears down the subtree and
 * unregisters the node from RenderObjectManager. The static ComputeZOffset methods turn a map
 * position into a depth between a far and a near offset.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public class RenderObject
{

	protected DEObject deObject;
	protected RenderObject parent;
	protected List<RenderObject> children;
	protected List<RenderObject> removeList;
	protected List<RenderObjectHandler> handlers;

	public int _listIndex = -1; // internal use only by the render object manager

	public RenderObject(DEObject o)
	{
		this.deObject = o;
	}

	public DEObject GetDEObject()
	{
		return deObject;
	}

	public void SetDEObject(DEObject deObject)
	{
		this.deObject = deObject;
	}

	/// <summary>
	/// A child that already has a parent is logged but is still taken over and added here.
	/// </summary>
	public void AddChild(RenderObject child)
	{
		if (child.parent != null)
		{
			DEDebug.LogError("Object already has a parent!");
		}
		child.parent = this;

		if (children == null)
		{
			children = new List<RenderObject> ();
		}
		
		children.Add(child);
	}

	public void AddHandler(RenderObjectHandler handler)
	{
		// A handler belongs to one node at a time. RemoveHandler clears owner so the handler can
		// be added elsewhere.
		if (handler.owner != null)
		{
			DEDebug.LogError("handler already has an owner!");
			return;
		}
		
		if (handlers == null)
		{
			handlers = new List<RenderObjectHandler>();
		}
		
		handlers.Add(handler);
		handler.owner = this;
	}

	public bool RemoveHandler(RenderObjectHandler handler)
	{
		if (handlers != null && handler != null)
		{
			if (handlers.Remove(handler))
			{
				handler.owner = null;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Searches in insertion order, and subclasses of T also match.
	/// </summary>
	public T FindFirstHandler<T>() where T : RenderObjectHandler
	{
		for (int i=0; handlers != null && i < handlers.Count; i++) 
		{
			if (handlers[i] is T)
			{
				return handlers[i] as T;
			}
		}
		return null;
	}

	public T RemoveFirstHandlerOfType<T>() where T : RenderObjectHandler
	{
		T first = FindFirstHandler<T>();
		if (first != null)
		{
			RemoveHandler(first);
			return first;
		}
		return null;
	}

	public void RemoveChild(RenderObject obj)
	{
		if (children != null && obj != null)
		{
			// The parent link is cleared even if obj is not in this list.
			obj.parent = null;
			children.Remove(obj);
		}
	}

	/// <summary>
	/// With no child of type T, RemoveChild receives null and does nothing, so the result is null.
	/// </summary>
	public T RemoveFirst<T>() where T : RenderObject
	{
		T o = GetFirstChild<T>();
		RemoveChild(o);
		return o;
	}


	public T GetFirstChild<T>() where T : RenderObject
	{
		if (children != null)
		{
			for (int i=0; i < children.Count; i++)
			{
				T child = children[i] as T;
				if (child != null)
				{
					return child;
				}
			}
		}
		return null;
	}

	// Do not call this method within a specific RenderObject's Shutdown method.
	// It will call all the shutdown methods on this object's children, and the 
	// child shutdown method could modify the list you are currently iterating 
	// through causing havoc. Don't do it.
	public virtual void Shutdown()
	{
		if (children != null)
		{
			for (int i=0; i < children.Count; i++)
			{
				children[i].Shutdown();
			}
		}

		parent = null;
		children = null;
		deObject = null;

		RenderObjectManager.Remove(this);
	}

	/// <summary>
	/// A child's Shutdown clears only its own links, so this loop removes it from the list.
	/// Stepping i back keeps the next child from being skipped.
	/// </summary>
	public void ShutdownAndRemoveChildrenOfType<T>() where T : RenderObject
	{
		if (children != null)
		{
			for (int i=0; i < children.Count; i++)
			{
				if (children[i] is T)
				{
					children[i].Shutdown();
					children.RemoveAt(i);
					i--;
				}
			}
		}
	}


	public virtual void RemoveFromTree()
	{
		if (parent != null)
		{
			parent.RemoveChild(this);
		}
	}


	public virtual void Update()
	{
		UpdateChildrenAndHandlers();
	}

	public void UpdateChildrenAndHandlers()
	{
		if (children != null)
		{
			// children is checked again on each pass because a child's Update may lead to this
			// node's Shutdown, which sets it to null.
			for (int i=0; children != null && i < children.Count; i++)
			{
				if (children[i] != null)
				{
					children[i].Update();
				}
			}
		}

		if (handlers != null)
		{
			// Handlers that return false are collected and removed after the loop, so the list is
			// not changed while it is being walked.
			List<RenderObjectHandler> removes = null;
			
			for (int i=0; i < handlers.Count; i++) 
			{
				if (!handlers[i].Update()) 
				{
					if (removes == null)
					{
						removes = new List<RenderObjectHandler>();
					}
					removes.Add(handlers[i]);
				}
			}
			
			for (int i = 0; removes != null && i < removes.Count; i++) 
			{
				handlers.Remove(removes[i]);
			}
		}
	}



	public virtual void Reposition()
	{
		if (children != null)
		{
			for (int i=0; i < children.Count; i++)
			{
				children[i].Reposition();
			}
		}
	}

	public virtual void ApplyTintColor(Color tintColor)
	{
		if (children != null)
		{
			for (int i=0; i < children.Count; i++)
			{
				children[i].ApplyTintColor(tintColor);
			}
		}
	}

	// redo the emissions, alpha and tints
	// the release valve for when other objects
	// have been changed an no longer match their
	// state
	public virtual void Recreate()
	{
		if (children != null)
		{
			for (int i=0; i < children.Count; i++)
			{
				children[i].Recreate();
			}
		}
	}

	public virtual void SetSelected(bool b)
	{
		if (children != null)
		{
			for (int i=0; i < children.Count; i++)
			{
				children[i].SetSelected(b);
			}
		}
	}

	public void EnableArrows(bool b)
	{
		// Arrows are added only when requested, none exist yet, the object allows repositioning,
		// and one of the two town screens is current. Any call that adds nothing removes every
		// arrow child, including a true call when arrows are already present.
		if (b && GetFirstChild<RenderObject_SelectionArrows>() == null &&
			deObject != null && deObject.spreadsheet.allowRepositioning) 
		{
			// These screens inherit that boolean for some reason
			if (Game.currentScreen is GameScreen_Town_Home || 
				Game.currentScreen is GameScreen_Town_CityPlanner) 
			{
				AddChild(new RenderObject_SelectionArrows(deObject));
				return;
			}
		}

		// The first arrow child is fetched again on each pass because RemoveChild changes the
		// list.
		for (RenderObject_SelectionArrows ro = GetFirstChild<RenderObject_SelectionArrows>();
		     ro != null;
		     ro = GetFirstChild<RenderObject_SelectionArrows>())
		{
			ro.Shutdown();
			RemoveChild(ro);
		}
	}

	public virtual UIControl_DrawCall GetDrawCall()
	{
		// The base node has nothing to draw.
		return null;
	}

	public static float ComputeZOffset(Vector2 position, float farZOffset = RenderZOffsets.STRUCTURES_BACK, float nearZOffset = RenderZOffsets.STRUCTURES_FRONT)
	{
		// metric = (50 - x + y) / 100, and the result is far - metric * (far - near). Example: x
		// 50, y 0 gives far, and x 0, y 50 gives near.
		float originalPositionZOffset = farZOffset - nearZOffset;
		
		float metric = 50f - position.x + position.y;
		metric /= 100f;

		return farZOffset - (metric * originalPositionZOffset);
	}

	public static float ComputeZOffset(Vector3 position, float farZOffset = RenderZOffsets.STRUCTURES_BACK, float nearZOffset = RenderZOffsets.STRUCTURES_FRONT)
	{
		float originalPositionZOffset = farZOffset - nearZOffset;

		// This is a very awkward place for a 3D adjustment, but it will do for now
		float metric = 50f - position.x + (3*position.z) + position.y;
		metric /= 100f;
		
		return farZOffset - (metric * originalPositionZOffset);
	}

	public virtual Vector3 GetProjectileOrigin()
	{
		// Subclasses with barrels override this to fire from the sprite's muzzle point.
		return deObject.position3D;
	}

	public virtual void UpdateSelected ()
	{
	}
	
	public virtual UIControl_DrawCall CreateGhostedVersion(Vector2 direction)
	{
		return null;
	}
}
