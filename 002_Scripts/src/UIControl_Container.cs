using UnityEngine;
using System.Collections.Generic;

namespace Priralin {
public class UIControl_Container : UIControl {

	protected List<UIControl> children = new List<UIControl>();

	private bool forceUpdateChildren = false;


	#region Construction

	// Children come first: the handlers' OnAdd looks them up
	public override void Init(UIControlInfo info) {
		SetInfo(info);

		// Null child infos are skipped.
		int count = info.combinedChildrenCount;
		for (int i = 0; i < count; i++) {
			UIControlInfo childInfo = info.GetCombinedChild(i);
			if (childInfo != null)
				Add(UISystem.CreateControl(childInfo), false);
		}

		BaseInit(info);
		ProcessAltSetups();
	}


	// Switches to the alternative info registered for this control's id under the first active setup
	// (the setups of this control and its ancestors), or back to the normal info.
	public void ProcessAltSetup() {
		List<string> setups = null;
		// Setups are gathered from this control upward, so its own setups are tried before its
		// ancestors'.
		for (UIControl_Container c = this; c != null; c = c.parent)
			c._info.GetAltSetups(ref setups);

		// Cleared first, so when no setup has an alt for this id the control falls back to the
		// normal info.
		_altSetupInfo = null;
		for (int i = 0; setups != null && i < setups.Count; i++) {
			UIControlInfo alt = UISystem.FindAltSetup(setups[i], _info.id);
			if (alt != null) {
				// _info itself is never replaced, so calling this again re-evaluates from the
				// normal info.
				_altSetupInfo = alt.SpecialCopy();
				_altSetupInfo.baseInfo = _info;
				break;
			}
		}
	}


	public override void OnRemove() {
		base.OnRemove();
		for (int i = 0; i < children.Count; i++)
			children[i].OnRemove();
	}

	#endregion


	#region Children

	public T Add<T>(T c, bool realign = true, int index = -1) where T : UIControl {
		if (c == null)
			return null;

		// A negative or too large index appends the child.
		if (index < 0 || index > children.Count)
			index = children.Count;
		children.Insert(index, c);

		// OnAdd runs with parent already set.
		c.parent = this;
		c.OnAdd();

		if (realign)
			RealignAddedChild(c);

		DrawCallChanged();
		return c;
	}


	protected virtual void RealignAddedChild(UIControl c) {
		c.Realign();
	}


	// removeCompletely = false keeps the child's GameObjects (e.g. a DrawCall that stays rendered as a static object)
	public void Remove(UIControl c, bool removeCompletely = true) {
		// A control that is not a child is ignored, with no DrawCallChanged.
		if (!children.Remove(c))
			return;

		if (removeCompletely)
			c.OnRemove();
		// The parent is cleared after OnRemove. Accept and Update then skip this child if it is
		// removed during their loop.
		c.parent = null;

		DrawCallChanged();
	}


	public void RemoveAll() {
		// Removing from the end avoids shifting the list.
		while (children.Count > 0)
			Remove(children[children.Count - 1], true);
	}


	public int ChildCount() {
		return children.Count;
	}


	public UIControl GetChildByIndex(int index) {
		return children[index];
	}

	#endregion


	#region Search

	// This control first (as a button's own handlers look up their button), then direct children before any grandchild
	public T FindControl<T>(string id = null, bool recursive = true) where T : UIControl {
		if (this is T && (id == null || this.id == id))
			return this as T;

		for (int i = 0; i < children.Count; i++) {
			T t = children[i] as T;
			if (t != null && (id == null || t.id == id))
				return t;
		}

		if (recursive) {
			for (int i = 0; i < children.Count; i++) {
				UIControl_Container c = children[i] as UIControl_Container;
				T t = (c != null) ? c.FindControl<T>(id, true) : null;
				if (t != null)
					return t;
			}
		}

		return null;
	}


	public T FindControl<T>(bool recursive) where T : UIControl {
		return FindControl<T>(null, recursive);
	}


	// This control and its descendants (only its children when not recursive)
	public List<T> FindControls<T>(string id = null, bool recursive = true) where T : UIControl {
		List<T> found = new List<T>();
		Accept(delegate(UIControl c, int depth) {
			T t = c as T;
			if (t != null && (id == null || c.id == id))
				found.Add(t);
			// Not recursive: children get DontDescend, so grandchildren are never visited.
			return (recursive || depth == 0) ? VisitResult.Continue : VisitResult.DontDescend;
		});
		return found;
	}


	public List<T> FindHandlers<T>(bool recursive = true) where T : UIControlHandler {
		List<T> found = new List<T>();
		Accept(delegate(UIControl c, int depth) {
			UIControl_Container container = c as UIControl_Container;
			if (container != null) {
				for (int i = 0; container.handlers != null && i < container.handlers.Count; i++) {
					T h = container.handlers[i] as T;
					if (h != null)
						found.Add(h);
				}
			}
			else {
				T h = c.FindHandler<T>();
				if (h != null)
					found.Add(h);
			}
			return (recursive || depth == 0) ? VisitResult.Continue : VisitResult.DontDescend;
		});
		return found;
	}


	// Own handlers first, then the descendants'
	public override T FindHandler<T>() {
		T h = base.FindHandler<T>();
		for (int i = 0; h == null && i < children.Count; i++)
			h = children[i].FindHandler<T>();
		return h;
	}


	public bool Collide(Vector2 screenPos) {
		return ComputeScreenRect().Contains(screenPos);
	}

	#endregion


	#region Subtree operations

	public void SetTextInChildLabels(string text) {
		Accept(delegate(UIControl c, int depth) {
			UIControl_Label label = c as UIControl_Label;
			if (label != null)
				label.text = text;
			return VisitResult.Continue;
		});
	}


	public void SetTextIdInChildLabels(string textId) {
		SetTextInChildLabels(UIText.Get(textId));
	}


	public void RemoveHandlersOfTypeRecursively<T>() where T : UIControlHandler {
		Accept(delegate(UIControl c, int depth) {
			c.RemoveHandlersOfType<T>();
			return VisitResult.Continue;
		});
	}


	public override VisitResult Accept(UIControlVisitor visitor, int depth) {
		VisitResult result = visitor.Visit(this, depth);
		if (result != VisitResult.Continue)
			return (result == VisitResult.Abort) ? VisitResult.Abort : VisitResult.Continue;

		// Visitors may remove controls from the tree
		UIControl[] visiting = children.ToArray();
		for (int i = 0; i < visiting.Length; i++) {
			// Children added during the walk are not visited this time.
			if (visiting[i].parent == this && visiting[i].Accept(visitor, depth + 1) == VisitResult.Abort)
				return VisitResult.Abort;
		}

		return VisitResult.Continue;
	}

	#endregion


	#region Update and layout

	public void ForceUpdateChildrenThisFrame() {
		forceUpdateChildren = true;
	}


	public override void Update() {
		base.Update();

		if (info.updateChildren || forceUpdateChildren) {
			// The forced update lasts a single update.
			forceUpdateChildren = false;

			// Children may remove themselves or others while updating
			UIControl[] updating = children.ToArray();
			for (int i = 0; i < updating.Length; i++) {
				if (updating[i].parent == this)
					updating[i].Update();
			}
		}
	}


	public override void Pack() {
		for (int i = 0; i < children.Count; i++)
			children[i].Realign();

		// This runs after the children have realigned.
		if (info.keepWithinView)
			KeepWithinView();
	}


	// Adds the quads this control draws into its DrawCall's mesh
	protected internal virtual void AddQuads(UIControl_DrawCall drawCall) {
	}

	#endregion
}
}
