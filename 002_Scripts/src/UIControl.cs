/*
 * Base UI control that holds a layout description (info), a rectangle relative to its parent and a
 * list of per-control behaviour handlers. Init installs the info and builds the handlers named in
 * it by reflection, then applies alt setups through a visitor. Realign turns the encoded size
 * strings into dimensions, places the control by alignment and offset, then packs it. Each Update
 * reports the control's interaction priority to the root UI and runs the handlers; handlers that
 * finish are removed only after the loop. Visibility and position changes mark the nearest draw
 * call for rebuild, and screen rects, global position, z offset and interaction priority are all
 * worked out by walking up the parent chain.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using Win81Compatibility;

namespace Priralin {
public class UIControl {

	#region Factory
	
	/// <summary>
	/// Maps handler type names to resolved Types. It is static, so every control shares it, and
	/// only successful lookups are stored, so an unknown name is searched again on each call.
	/// </summary>
	private static Dictionary<string, Type> CreateHandler_cache = new Dictionary<string, Type>();
	
	#endregion


	#region Fields

		/// <summary>
		/// The primary info; info returns it only while no alt setup info is set.
		/// </summary>
		protected UIControlInfo _info;
    protected UIControlInfo _altSetupInfo;
    /// <summary>
    /// Size and offset relative to the parent control, not to the screen; ComputeScreenRect and
    /// globalPosition add the ancestors' offsets.
    /// </summary>
    protected Rect _dimensions = new Rect(0.0f, 0.0f, 0.0f, 0.0f);

		/// <summary>
		/// Set once MakeInfoUnique has wrapped the info, so later calls reuse that wrapper instead
		/// of stacking new ones.
		/// </summary>
		protected bool infoUnique = false;

    public UIControl_Container parent;

    /// <summary>
    /// Created on the first AddHandler; null means the control has no handlers.
    /// </summary>
    protected List<UIControlHandler> handlers;
    /// <summary>
    /// Handlers queued for removal, where null means none are pending. Removal waits until the end
    /// of Update so the handlers list isn't changed while it is being iterated.
    /// </summary>
    protected List<UIControlHandler> handlerRemoveList;
    
		#endregion

    #region Properties

    public string id {
        get {
            // Read through info, so an alt setup's id takes the place of the primary one.
            return info.id;
        }
    }


    public UIControlInfo info {
        get {
            // When an alt setup info is present, it takes priority over the primary info for every
            // property read through info.
            return _altSetupInfo != null ? _altSetupInfo : _info;
        }
    }


    public virtual bool visible {
        get {
            return info.visible;
        }
        // Only an actual change does any work. The info is made unique first, so the write lands
        // on a new wrapper and not on the object it wraps. The draw call is then flagged for
        // rebuild, and OnBecomeVisible fires only on a change from hidden to visible.
        set {
            if (info.visible != value) {
                MakeInfoUnique();
                                
                info.visible = value;
                
                DrawCallChanged();
                
                if (info.visible) {
                    OnBecomeVisible();
                }
            }
        }
    }


    public virtual Rect dimensions {
        get {
            return _dimensions;
        }
        set {            
            _dimensions = value;
        }
    }

        
    public float width {
        get {
            return dimensions.width;
        }
        set {
            // Rect is a value type, so these setters copy it, change one field and assign it back
            // through the virtual dimensions setter, which lets overrides run.
            Rect r = dimensions;
            r.width = value;
            dimensions = r;
        }
    }


    public float height {
        get {
            return dimensions.height;
        }
        set {
            Rect r = dimensions;
            r.height = value;
            dimensions = r;
        }
    }


    public virtual Vector2 position {
        get {
            return new Vector2( dimensions.x, dimensions.y );
        }
        set {
            Rect r = dimensions;
            r.x = value.x;
            r.y = value.y;
            dimensions = r;

            // Moving the control changes where its draw call must render it, so the draw call is
            // flagged for rebuild.
            DrawCallChanged();
        }
    }


    public virtual Vector2 globalPosition {
        get {
            Vector2 globalPosition = Vector2.zero;
            // Sums local positions from this control up to the root. For example, a control at
            // (10,5) in a parent at (100,50) under a root at (0,0) gives (110,55).
            for (UIControl c = this; c != null; c = c.parent)
                globalPosition += c.position;
            return globalPosition;
        }
    }

    #endregion
        

    public T As<T>() where T : UIControl { return this as T; }

    /// <summary>
    /// Wraps the current info in a new UIControlInfo whose baseInfo is the old one and installs it
    /// in whichever slot (alt or primary) is active. This happens only once per control, and the
    /// method returns the info now in effect.
    /// </summary>
    public UIControlInfo MakeInfoUnique() {
      if (!infoUnique) {
        UIControlInfo newInfo = new UIControlInfo();
        // Set the new info as an alt info,
        // and make the base info point to the old info
        newInfo.baseInfo = info;
        SetInfo(newInfo);

        infoUnique = true;
      }

      return info;
    }

    /// <summary>
    /// Replaces the alt setup info when one is set, otherwise the primary info, so during an alt
    /// setup the primary info stays as it was.
    /// </summary>
    public void SetInfo(UIControlInfo i) {
      if (_altSetupInfo != null)
        _altSetupInfo = i;
      else
        _info = i;
    }


    /// <summary>
    /// True only when this control and every ancestor are visible; a single hidden ancestor hides
    /// the whole branch.
    /// </summary>
    public bool BranchVisible() {
        for (UIControl c = this; c != null; c = c.parent) {
            if (!c.visible)
                return false;
        }
        
        return true;
    }

    
    /// <summary>
    /// Does nothing when neither this control nor any ancestor is a draw call.
    /// </summary>
    public void DrawCallChanged() {
        UIControl_DrawCall dc = FindDrawCall();
        if (dc != null)
            dc.SetNeedsRebuild();
    }
            

    public virtual void Update() {
			// Reported before the handlers run, so the root UI sees this control's priority on
			// every Update.
			UpdateInteractionPriority();

        if (handlers != null) {
            
            // Count is read again on each pass, so a handler added during another handler's Update
            // runs in the same pass. Handlers already queued for removal are skipped.
            for (int i = 0; handlers != null && i < handlers.Count; ++i) {
                UIControlHandler h = handlers[i];
                
                if (handlerRemoveList != null && handlerRemoveList.Contains(h))
                    continue;
                
                // A false return from Update ends the handler; it is queued here and removed after
                // the loop.
                if (!h.Update()) {
									AddToHandlerRemoveList(h);
                }
            }   
        }

        if (handlerRemoveList != null) {
					ProcessHandlerRemoveList();
        }
    }


		private void AddToHandlerRemoveList(UIControlHandler h) {
			if (handlerRemoveList == null) {
				handlerRemoveList = new List<UIControlHandler>();
			}
			
			handlerRemoveList.Add( h );
		}


		private void ProcessHandlerRemoveList() {
			if (handlerRemoveList != null) {
				// If RemoveAllHandlers has already dropped the handlers list, queued entries are
				// discarded without another OnRemove, because RemoveAllHandlers already notified
				// those handlers.
				if (handlers != null) {
					for (int i = 0; i < handlerRemoveList.Count; ++i) {
						UIControlHandler h = handlerRemoveList[i];
						// Each queued handler gets OnRemove before it leaves the list.
						h.OnRemove();
						handlers.Remove( h );
					}
				}
				
			  // Set back to null rather than emptied, so null keeps meaning that nothing is
			  // pending.
			  handlerRemoveList = null;
			}
		}


    public UIControlHandler AddHandler(UIControlHandler h) {
            
        if (handlers == null) {
            handlers = new List<UIControlHandler>();
        }
                
        // owner is set before OnAdd, so the handler can already use its control there.
        h.owner = this;
        handlers.Add(h);
        h.OnAdd();
        
        return h;
    }


    /// <summary>
    /// Builds T through its parameterless constructor by reflection and returns null, with the
    /// reason logged, if that fails.
    /// </summary>
    public T AddHandler<T>() where T : UIControlHandler {
        Type t = typeof(T);

        if (t != null) {
            T h = CreateHandler(t) as T;
            if (h != null) {
                return AddHandler(h) as T;
            }
        }

        return null;
    }


    public UIControlHandler AddHandler(UIControlHandler_Delegate.UpdateDelegateFunc updateDelegate,
                                     UIControlHandler_Delegate.ClickDelegateFunc clickDelegate = null,
                                     UIControlHandler_Delegate.DragOutDelegateFunc dragOutDelegate = null) {

        // Create an anonymous delegate handler for the control
        // This handler will forward the Update and OnClick events to the delegate functions
        UIControlHandler_Delegate h = new UIControlHandler_Delegate(updateDelegate, clickDelegate, dragOutDelegate);
        return AddHandler(h);
    }


        /// <summary>
        /// Unlike RemoveHandlersOfType, this notifies every handler at once and drops the whole
        /// list.
        /// </summary>
        public void RemoveAllHandlers() {

            if (handlers != null) {
                for (int i = 0; i < handlers.Count; ++i) {
                    handlers[i].OnRemove();
                }
    
                handlers = null;
            }
        }
        
        
			/// <summary>
			/// Only queues the matching handlers, subclasses of T included. From then on Update and
			/// FindHandler skip them, but they leave the list only at the end of the next Update.
			/// </summary>
			public void RemoveHandlersOfType<T>() where T : UIControlHandler {
				if (handlers != null) {
                
                for (int i = 0; handlers != null && i < handlers.Count; ++i) {
                    if (handlers[i] is T) {
	                    AddToHandlerRemoveList(handlers[i]);
                    }
                }   
            }
			}
        
        
        /// <summary>
        /// Returns the first handler, in insertion order, that is a T, ignoring handlers queued for
        /// removal; returns null if there is none.
        /// </summary>
        public virtual T FindHandler<T>() where T : UIControlHandler {
            
            if (handlers != null) {
                for (int i = 0; handlers != null && i < handlers.Count; ++i) {
					UIControlHandler h = handlers[i];
					
					if (handlerRemoveList != null && handlerRemoveList.Contains(h))
						continue;
					
                    T typed = h as T;
                    if (typed != null)
                        return typed;
                }   
            }
            
            return null;
        }


    public virtual void OnBecomeVisible() {
      
    }


    /// <summary>
    /// Recursively adds each ancestor's offset to this control's x and y while the size stays the
    /// same. With no parent, the local dimensions are returned as screen coordinates.
    /// </summary>
    public Rect ComputeScreenRect() {
        if (parent == null)
            return dimensions;
            
        Rect parentRect = parent.ComputeScreenRect();

        return new Rect(parentRect.x + dimensions.x,
            parentRect.y + dimensions.y,
            dimensions.width, dimensions.height);
    }


    /// <summary>
    /// Gives the same sum as ComputeScreenRect here. Because each level calls its parent's version
    /// of this virtual method, an override also shifts every descendant's result.
    /// </summary>
    public virtual Rect ComputeRenderRect() {
        if (parent == null)
            return dimensions;

        Rect r = parent.ComputeRenderRect();

        return new Rect(r.x + dimensions.x,
                        r.y + dimensions.y,
                        dimensions.width, dimensions.height);
    }


    /// <summary>
    /// Turns an encoded size string into pixels in outSize and returns whether that worked. A plain
    /// number means pixels, 'N%' means N percent of the parent's size and 'N%s' means N percent of
    /// the screen. For the axis, 'w' selects width and 'h' selects height; with neither letter,
    /// defaultsToWidth decides, and 'h' wins when both letters appear.
    /// </summary>
    protected static bool ReadEncodedDimension(string encodedDimension, Rect parentDimension, bool defaultsToWidth, ref float outSize) {

        // Null or empty input returns false and leaves outSize untouched.
        if (encodedDimension == null || encodedDimension.Length == 0)
            return false;

        // '%s' is tested before the plain '%' case because every '%s' string also contains '%'.
        if (encodedDimension.Contains("%s")) {

            string percentageString = encodedDimension.Substring(0, encodedDimension.IndexOf("%s"));
            if (Single.TryParse(percentageString, out outSize)) { //percentage of viewport SMALLER dimension
                // Any 'l' in the string selects the longer screen side in either orientation:
                // '5%sl' on a 1920x1080 screen gives 5 * 19.2 = 96.
                if (encodedDimension.Contains("l")) {
                    //take into account always landscape mode, independent of orientation
                    int landscapeWidth = Screen.width;
                    if (Screen.width < Screen.height)
                        landscapeWidth = Screen.height;
                    outSize = outSize * (landscapeWidth / 100.0f);
                    return true;
                }
                else if (encodedDimension.Contains("%ss")) {
                    //take into account SMALLER than landscape mode, independent of orientation (thus only for 1:N aspect ratio devices)
                    int smallerDim = Screen.width;
                    if (Screen.width > Screen.height)
                        smallerDim = Screen.height;
                    outSize = outSize * (smallerDim / 100.0f);
                    return true;
                }
                else if (encodedDimension.Contains("w") || defaultsToWidth) {
                    if (!encodedDimension.Contains("h")) {
                        outSize = outSize * (Screen.width / 100.0f);
                        return true;
                    }
                }
                
                if (encodedDimension.Contains("h") || !defaultsToWidth) {
                    outSize = outSize * (Screen.height / 100.0f);
                    return true;
                }
            }
        }
        // If this is a percentage, take the size of the parent control into account
        else if (encodedDimension.Contains("%")) {
            // Check if the dimension of the parent is valid
            if (parentDimension.width == -1.0f ||
                parentDimension.height == -1.0f)
                return false;
                    
            // '50%' with defaultsToWidth and a 400-wide parent gives 50 * 4 = 200, while '50%h'
            // would use the parent's height instead.
            string percentageString = encodedDimension.Substring(0, encodedDimension.IndexOf("%"));
            if (Single.TryParse(percentageString, out outSize)) {
                if (encodedDimension.Contains("w") || defaultsToWidth) {
                    if (!encodedDimension.Contains("h")) {
                        outSize = outSize * (parentDimension.width / 100.0f);
                        return true;
                    }
                }
                
                if (encodedDimension.Contains("h") || !defaultsToWidth) {
                    outSize = outSize * (parentDimension.height / 100.0f);
                    return true;
                }
            }
        }
        else if (Single.TryParse(encodedDimension, out outSize)) {
            return true;
        }
        
        return false;
    }


    /// <summary>
    /// Resolves info.width and info.height and their deductions into dimensions, then clamps them
    /// to the min/max limits. defaultToMax fills a missing width or height with 100% of the parent;
    /// with no parent those defaults fail and the current size stays. Percentages read the parent's
    /// current dimensions, so the parent's size must already be resolved for the result to match
    /// it.
    /// </summary>
    protected void SetDimensionsFromInfo(UIControlInfo info, bool defaultToMax = true) {
            
        // Initialize the rect with the current values, so we don't
        // accidentally overwrite a width or height that has already been set if
        // neither of them are specified in the inspector string fields.
        bool dimensionProcessed = false;
        Rect r = dimensions;
        float size = 0.0f;


        // Get dimension of parent to calculate percentage-based dimensions against
        Rect parentDimensions = (parent != null) ? parent.dimensions : new Rect(0, 0, -1, -1);

        // Default width and height to 100% if dimension data is null, so users aren't required to specify it
        string infoWidth = info.width;
        string infoHeight = info.height;

        if (defaultToMax) {
            if (infoWidth == null || infoWidth == string.Empty) {
                infoWidth = "100%";
            }
            if (infoHeight == null || infoHeight == string.Empty)
                infoHeight = "100%";
        }
        
        if (ReadEncodedDimension(infoWidth, parentDimensions, true, ref size)) {
            r.width = size;
            dimensionProcessed = true;
        }
        
        if (ReadEncodedDimension(infoHeight, parentDimensions, false, ref size)) {
            r.height = size;
            dimensionProcessed = true;
        }
        
        // Deductions are subtracted after the main size: height '100%' with heightDeduction '20'
        // in a 300-high parent gives 280.
        if (info.heightDeduction != null && ReadEncodedDimension(info.heightDeduction, parentDimensions, false, ref size)) {
            r.height = r.height - size;
            dimensionProcessed = true;
        }
        
        if (info.widthDeduction != null && ReadEncodedDimension(info.widthDeduction, parentDimensions, true, ref size)) {
            r.width = r.width - size;
            dimensionProcessed = true;
        }

        if (dimensionProcessed)
            dimensions = r;
            
        // The min/max limits apply even when no size string could be resolved.
        dimensions = ConstrainToMinMaxDimensions(dimensions, parentDimensions);
    }


    /// <summary>
    /// Applies the limits in a fixed order: min height, min width, max height, then max width. With
    /// preserveAspect, each limit that changes one side scales the other side by the same ratio,
    /// and a later limit can undo an earlier one. For example, 100x50 with minHeight 100 becomes
    /// 200x100, and a maxWidth of 150 then makes it 150x75.
    /// </summary>
    private Rect ConstrainToMinMaxDimensions(Rect r, Rect parentDimensions) {

        float size = 0.0f;

        if (info.minHeight != null && ReadEncodedDimension(info.minHeight, parentDimensions, false, ref size)) {
            if (info.preserveAspect) {
                float origHeight = r.height;
                r.height = Math.Max(size, r.height);
                if (r.height > origHeight) {
                    float ratio = r.height / origHeight;
                    r.width = r.width * ratio;
                }
            }
            else {
                r.height = Math.Max(size, r.height);
            }
        }
        if (info.minWidth != null && ReadEncodedDimension(info.minWidth, parentDimensions, true, ref size)) {
            if (info.preserveAspect) {
                float origWidth = r.width;
                r.width = Math.Max(size, r.width);
                if (r.width > origWidth) {
                    float ratio = r.width / origWidth;
                    r.height = r.height * ratio;
                }
            }
            else {
                r.width = Math.Max(size, r.width);
            }
        }
        if (info.maxHeight != null && ReadEncodedDimension(info.maxHeight, parentDimensions, false, ref size)) {
            if (info.preserveAspect) {
                float origHeight = r.height;
                r.height = Math.Min(size, r.height);
                if (r.height < origHeight) {
                    float ratio = r.height / origHeight;
                    r.width = r.width * ratio;
                }
            }
            else {
                r.height = Math.Min(size, r.height);
            }
        }
        if (info.maxWidth != null && ReadEncodedDimension(info.maxWidth, parentDimensions, true, ref size)) {
            if (info.preserveAspect) {
                float origWidth = r.width;
                r.width = Math.Min(size, r.width);
                if (r.width < origWidth) {
                    float ratio = r.width / origWidth;
                    r.height = r.height * ratio;
                }
            }
            else {
                r.width = Math.Min(size, r.width);
            }
        }
        
        return r;
    }


    /// <summary>
    /// Places the control inside its parent's size by alignment. Top, center and bottom are
    /// centered horizontally (a 100-wide control in a 400-wide parent gets x 150), and the right
    /// variants are right-aligned; the center and bottom groups are handled the same way
    /// vertically. Any axis not covered, and a control without a parent, stays at 0.
    /// </summary>
    private Vector2 CalcAlignedPosition() {
        Vector2 p = Vector2.zero;

        if (parent != null) {

            UIAlignment al = GetAlignment();

            if (al == UIAlignment.top ||
                al == UIAlignment.center ||
                al == UIAlignment.bottom) {
                p.x = (parent.width - width) / 2.0f;
            }
            else if (al == UIAlignment.centerRight ||
                     al == UIAlignment.topRight ||
                     al == UIAlignment.bottomRight) {
                p.x = parent.width - width;
            }

            if (al == UIAlignment.center ||
                al == UIAlignment.centerLeft ||
                al == UIAlignment.centerRight) {
                p.y = (parent.height - height) / 2.0f;
            }
            else if (al == UIAlignment.bottom ||
                     al == UIAlignment.bottomLeft ||
                     al == UIAlignment.bottomRight) {
                p.y = parent.height - height;
            }
        }

        return p;
    }


    /// <summary>
    /// Parses 'x,y', measuring x on the width axis and y on the height axis; a string without a
    /// comma gives (0,0).
    /// </summary>
    protected Vector2 CalcOffsetFromEncodedString(string s) {
        float x = 0.0f;
        float y = 0.0f;
               
        if (s != null && s.Contains(",")) {
            //get access to parent's dimensions (to calculate percentage-based values)
            Rect parentDimension;
            // Without a parent the reference size is zero, so percentage offsets come out as 0.
            if (parent != null)
                parentDimension = parent.dimensions;
            else
                parentDimension = new Rect(0, 0, 0, 0);
            
            // The return values are ignored, so a part that can't be read leaves 0 in x or y.
            ReadEncodedDimension(s.Substring(0, s.IndexOf(",")), parentDimension, true, ref x);  //** might not have their width or height set yet
            ReadEncodedDimension(s.Substring(s.IndexOf(",") + 1), parentDimension, false, ref y);        
        }
        
        return new Vector2(x, y);
    }
    
    
    /// <summary>
    /// A null or empty offset counts as '0,0'. A null align counts as topLeft, so the aligned path
    /// runs unless align parses to none, and the offset is added to the aligned spot. For example,
    /// center alignment for a 100x100 control in a 400x300 parent with offset '10,-5' gives
    /// (160,95).
    /// </summary>
    public void SetPositionFromInfo(UIControlInfo info) {
        string offset = info.offset;
        if (offset == null || offset == string.Empty)
            offset = "0,0";

        if (GetAlignment() != UIAlignment.none) {
            Vector2 pos = Vector2.zero;
            
            // Align control

            pos = CalcAlignedPosition();
            pos += CalcOffsetFromEncodedString(offset);
            
            position = pos;
        }
        else {
            position = CalcOffsetFromEncodedString(offset);
        }
    }


    //find closest visible ancestor DrawCall
    protected UIControl_DrawCall FindDrawCall() {

        // A control that is itself a draw call is its own draw call; otherwise this returns the
        // nearest draw call ancestor, or null. Visibility is not checked.
        UIControl_DrawCall dc = this as UIControl_DrawCall;
        if (dc != null)
            return dc;

        return FindParent<UIControl_DrawCall>();
    }


    /// <summary>
    /// The search starts at the parent, never at this control. When an id is given, the first
    /// ancestor of type T with that id wins, and other ancestors of type T are passed over.
    /// </summary>
    public T FindParent<T>(string id = null) where T : UIControl {

        for (UIControl c = parent; c != null; c = c.parent) {
            if (c is T) {
                if (id == null || id == c.id) {
                    return c as T;
                }
            }
        }

        return null;
    }


    public virtual void DoPreserveAspect() {
    }


    /// <summary>
    /// Returns without any change when info is null; the aspect hook runs only after the encoded
    /// sizes have been applied.
    /// </summary>
    public virtual void Redimension() {

        if (info == null)
            return;
            
        SetDimensionsFromInfo(info);

        if (info.preserveAspect) {
            DoPreserveAspect();
        }
    }


    public virtual void Reposition() {

        if (info == null) {
            Debug.Log("Control " + GetType().Name + " has null info");
            return;
        }

        SetPositionFromInfo(info);
    }


    public virtual void Pack() {
    }


    /// <summary>
    /// Shifts the control so that the union of its own screen rect and those of its visible
    /// descendants lies inside the screen; hidden controls and their subtrees are skipped. Right
    /// and bottom overflow are checked last, so content wider than the screen is pinned by its
    /// right edge: a union running from x -20 to 2000 on a 1920-wide screen moves by -80.
    /// </summary>
    protected void KeepWithinView() {

        // the whole control: its visible descendants too (a grid that fits its children may reach past the control)
        Rect screenRect = ComputeScreenRect();
        Accept(delegate(UIControl c, int depth) {
            if (!c.visible)
                return VisitResult.DontDescend;
            Rect r = c.ComputeScreenRect();
            screenRect.xMin = Mathf.Min(screenRect.xMin, r.xMin);
            screenRect.yMin = Mathf.Min(screenRect.yMin, r.yMin);
            screenRect.xMax = Mathf.Max(screenRect.xMax, r.xMax);
            screenRect.yMax = Mathf.Max(screenRect.yMax, r.yMax);
            return VisitResult.Continue;
        });
        
        Vector2 offset = Vector2.zero;

        if (screenRect.x < 0) {
            offset.x = -screenRect.x;
        }

        if (screenRect.y < 0) {
            offset.y = -screenRect.y;
        }

        if (screenRect.xMax > Screen.width) {
            offset.x = -(screenRect.xMax - Screen.width);
        }

        if (screenRect.yMax > Screen.height) {
            offset.y = -(screenRect.yMax - Screen.height);
        }

        // The position changes only for a shift longer than about 0.03 pixels (squared length
        // 0.001), which also avoids a needless draw call rebuild through the position setter.
        if (offset.sqrMagnitude > 0.001f) {
            position = position + offset;
        }
    }


		/** Redimension + Reposition + Pack */
    public void Realign() {
        // Size comes first because alignment reads width and height; Pack runs last, on the final
        // size and place.
        Redimension();
        Reposition();
        Pack();
    }

    
    private UIAlignment GetAlignment() {

        if (info.align == null) {
            return UIAlignment.topLeft;
        }

        return UIAlignment.FromString(info.align);
    }
               

    #region Construction

    /// <summary>
    /// Alt setups are processed only after BaseInit has installed the info, because
    /// ProcessAltSetups reads info.altSetup.
    /// </summary>
    public virtual void Init(UIControlInfo info) {
        BaseInit(info);
        ProcessAltSetups();
    }


    /// <summary>
    /// Any existing handlers are notified and dropped before the ones listed in info.allHandlers
    /// are built. Names are trimmed, and names that can't be resolved or built are logged and
    /// skipped.
    /// </summary>
    protected void BaseInit(UIControlInfo info) {
        SetInfo(info);

        RemoveAllHandlers();
        
        // Create handler components. Multiple handlers can be configured in the style via a comma-separated list.
        string handlerList = info.allHandlers;
        if (handlerList != null && handlerList.Length > 0) {
            string[] handlerTypes = handlerList.Split(',');
            
            for (int i = 0; handlerTypes != null && i < handlerTypes.Length; i++) {
                string typeStr = handlerTypes[i].Trim();
                
                UIControlHandler handler = CreateHandler(typeStr);
                if (handler != null) {
                    AddHandler(handler);
                }
            }
        }
        
    }

    
    /// <summary>
    /// Does nothing unless altSetup is non-empty. The visitor calls ProcessAltSetup on each
    /// container it reaches, starting with this control.
    /// </summary>
    public virtual void ProcessAltSetups() {
      if (info.altSetup != null && info.altSetup.Length > 0) {
        Accept(new ProcessAltSetupVisitor());
      }
    }
    
    
    private class ProcessAltSetupVisitor : UIControlVisitor {
      public VisitResult Visit(UIControl c, int depth) {
        UIControl_Container container = c as UIControl_Container;
        if (container != null)
        container.ProcessAltSetup();
        return VisitResult.Continue;
      }
    }
    
    
    /// <summary>
    /// Tries the cache first, then Type.GetType on the bare name, which searches only the calling
    /// assembly and mscorlib. After that it tries the name qualified with each loaded assembly's
    /// name, from the end of the AppDomain's assembly array to the start, and takes the first
    /// match.
    /// </summary>
    private UIControlHandler CreateHandler(string typeName) {
      
      Type handlerType = null;

      if (CreateHandler_cache.ContainsKey(typeName)) {
        handlerType = CreateHandler_cache[typeName];
      } else {
        handlerType = Type.GetType(typeName);

        // Specifying the full name of any types outside of the default namespace
        // in a .xml file will fail silently. Adding the name of the loaded assembly resolves this.
        if (handlerType == null) {
          Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
          for (int i = assemblies.Length - 1; assemblies != null && i >= 0; --i ) {
            string assemblyTypeName = typeName + ',' + assemblies[i].GetName();
            handlerType = Type.GetType(assemblyTypeName);
            if (handlerType != null)
            break;
          }

          if (handlerType == null) {
            Debug.LogError("Could not find type " + typeName);
            return null; // Couldn't find the type in any assembly, give up
          }
        }

        if (handlerType != null)
          CreateHandler_cache.Add(typeName, handlerType);
      }

      return CreateHandler(handlerType);
    }
    
    
    /// <summary>
    /// Builds an instance through the constructor that GetDefaultConstructorInfo returns and
    /// rejects results that are not UIControlHandlers; each failure is logged and gives null.
    /// </summary>
    private UIControlHandler CreateHandler(Type type) {
      
      ConstructorInfo constructor = type.GetDefaultConstructorInfo();
      if (constructor == null) {
        Debug.LogError("Type " + type.Name + " doesn't have a default contructor");
        return null;
      }
      
      object o = constructor.Invoke(null);
      if (o == null) {
        Debug.LogError("Failed to create instance of " + type.Name + ". Does it have a default constructor?");
        return null;
      }
      
      if (!(o is UIControlHandler)) {
        Debug.LogError(type.Name + " does not inherit from UIControlHandler!");
        return null;
      }
      
      return o as UIControlHandler;
    }
            
    
    public virtual void OnAdd() {
        // Tell components they've been added
    }
    
    
    /// <summary>
    /// Forwards the removal to each handler but keeps the list, with the handlers still attached.
    /// </summary>
    public virtual void OnRemove() {
        // Tell components about removal
        if (handlers != null) {
            for (int i = 0; i < handlers.Count; ++i) {
                    handlers[i].OnRemove();
            }
        }
        
        
    }

    #endregion

        
    #region To String
        
    /// <summary>
    /// Static, so every control shares the same indent depth; ToString puts that many tabs in front
    /// of its text.
    /// </summary>
    protected static int __toStringTabs = 0;
    
    public override string ToString() {
                
        // When the full type name contains the prefix, its first prefix-length characters are
        // dropped: 'Priralin.UIControl_Label' becomes 'Label'.
        string typeStr = GetType().ToString();
        string removeThis = "Priralin.UIControl_";
        if (typeStr.Contains(removeThis)) {
            typeStr = typeStr.Substring(removeThis.Length);
        }

        string log = null;
        if (this.id != null) {
            log = string.Format("{0} ({1})\n", (id != null ? id : "none"), typeStr);            
        }
        else {
					log = typeStr + "\n";
        }
                
            
        for (int i = 0; i < __toStringTabs; i++)
            log = "\t" + log;
    
        return log;
    }
    
    #endregion
    
    
    #region Visitor

    /// <summary>
    /// Wraps an anonymous method in a visitor and starts the visit at depth 0.
    /// </summary>
    public VisitResult Accept(UIControlVisitorDel.VisitDelegate del) {
        UIControlVisitorDel visitor = new UIControlVisitorDel(del);
        return Accept(visitor);
    }
    
    
    public VisitResult Accept(UIControlVisitor visitor) {
        return Accept(visitor, 0);
    }

    
    /// <summary>
    /// The base visits only this control and returns the visitor's result; because the method is
    /// virtual, overrides decide whether and how children are reached.
    /// </summary>
    public virtual VisitResult Accept(UIControlVisitor visitor, int depth) {
        return visitor.Visit(this, depth);
    }

    #endregion


    #region GameObject Hierarchy Management
    
    //this control is drawable when current width/height/x/y would create a valid GUI rect
    //(use a function instead of GUI.RectIsValid, in case gui api changes in future releases)
    public virtual bool IsDrawable() {
        // Only an exact zero width or height makes the control undrawable.
        if ((width == 0) || (height == 0))
            return false;
        
        return true;
    }


    // Returns the gameObject of the nearest-ancestor DrawCall, or the UISystemRoot.root if there is no existing DrawCall gameObject
    protected GameObject FindBestParentGameObject() {

        // Only ancestors are searched, so a draw call never parents its game object to itself.
        UIControl_DrawCall dc = this.FindParent<UIControl_DrawCall>();
        
        if (dc != null) {
            return dc.GetGameObject();
        }
        
        if (UISystemRoot.root != null) {
            return UISystemRoot.root;
        }
        
        Debug.LogError("Could not find UISystemRoot.root. UI system will not render correctly.");
        return null;
    }


    //position relative to the nearest-ancestor DrawCall parent's position (which is what has a game object live-parent)
    protected Vector2 ComputeGameObjectPosition() {
        
        // Adds the offsets of ancestors up to, but not including, the nearest draw call. For
        // example, (5,5) in a container at (10,0) inside a draw call gives (15,5); with no draw
        // call ancestor, every ancestor is added.
        Vector2 totalPos = position;
        
        UIControl c = parent;
        while (c != null && (!(c is UIControl_DrawCall))) {
            totalPos += c.position;
            c = c.parent;
        }

        return totalPos;
    }


    public void RemoveFromTree() {
        if (parent != null)
            parent.Remove(this, true);
    }

    #endregion


    #region Hierachical Z-offset
    
    /// <summary>
    /// Offsets are negated and, while inheritZOffset is set, summed up the chain. For example,
    /// zOffset 2 with inheritance, under a parent with zOffset 3 and no inheritance, gives -2 + -3
    /// = -5. A control without inheritZOffset, or without a parent, returns only its own offset.
    /// </summary>
    protected float CalcZOffset() {
        
        if (parent != null) {
            if (info.inheritZOffset) {
                float multipliedLevel = -info.zOffset; // Negated so GameObject hierarchy ordering is preserved
                float parentLevel = parent.CalcZOffset();
                return multipliedLevel + parentLevel;
            }
        }

        return -info.zOffset;   // Negated so GameObject hierarchy ordering is preserved
    }

    #endregion


		#region Interaction priority

		protected UIControl GetTopmostParent() {
			UIControl c = this;
			while (c.parent != null)
				c = c.parent;
			return c;
		}


		/// <summary>
		/// Only positive priorities are reported, and only when the root control is a UI.
		/// </summary>
		protected void UpdateInteractionPriority() {
			
			if (info.interactionPriority <= 0)
				return;

			UI ui = GetTopmostParent() as UI;
			if (ui != null)
				ui.UpdateCurrentInteractionPriority(info.interactionPriority);
		}


		/// <summary>
		/// Compares the highest priority on this control's chain with the root UI's current
		/// priority; without a UI root, interaction is always allowed.
		/// </summary>
		public bool CanInteract() {
			UI ui = GetTopmostParent() as UI;
			if (ui != null)
				return CalcInteractionPriority() >= ui.currentInteractionPriority;

			return true;
		}


		/// <summary>
		/// Takes the highest priority among this control and its ancestors, never less than 0: 0 on
		/// the control, 5 on the parent and 2 on the root gives 5.
		/// </summary>
		public int CalcInteractionPriority() {

			int calcPriority = 0;

			UIControl c = this;
			while (c != null) {
				if (c.info.interactionPriority > calcPriority)
					calcPriority = c.info.interactionPriority;
				c = c.parent;
			}

			return calcPriority;
		}

		#endregion

	}
}
