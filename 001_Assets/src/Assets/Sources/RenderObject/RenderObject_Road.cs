/*
 * Draws each road tile as a sprite whose shape depends on which of its four neighbouring tiles
 * also hold roads. All unselected roads share one static draw call under the map root, and kerb
 * sprites go into a container kept as that draw call's last child. When a road moves, is selected,
 * or switches between alive and destroyed, it rebuilds its own sprite. It also marks neighbouring
 * roads, which rebuild after a short countdown of Updates. While selected, a road draws into its
 * own transparent draw call until the countdown expires. Reset drops the shared draw call.
 */
using System.Collections.Generic; // List

public class RenderObject_Road : RenderObject
{
    /// <summary>
    /// Each value except Invalid maps to one sprite id in ComputeSpriteId. ComputeRoadType never
    /// returns Invalid.
    /// </summary>
    enum RoadType
    {
        Invalid,
        BJ,        
        TSE,        
        TSW,        
        TNE,        
        TNW,        
        CS,        
        CW,        
        CN,        
        CE,        
        WE,         
        WES,        
        WEN,        
        NS,        
        NSS,        
        NSN
    }

    /// <summary>
    /// Starts at (0,0), so a road placed anywhere else rebuilds on its first Update.
    /// </summary>
    UnityEngine.Vector2 prevPos;
    /// <summary>
    /// Counts down the Updates left before a deferred rebuild. MarkAsNeedsUpdate sets it to 2. If
    /// the mark is set during this road's own Update, the same Update takes it to 1 and the rebuild
    /// happens on the next Update.
    /// </summary>
    int updateCounter = 0;

    Priralin.UIControl_Sprite uiSprite = null;
    List<Priralin.UIControl_Sprite> kerbs = null;
    Priralin.UIControl_DrawCall selectedDrawCall;    
    /// <summary>
    /// Static, so every unselected road adds its sprites to the same draw call.
    /// </summary>
    static Priralin.UIControl_DrawCall _roadsDrawcall;        
    
    /// <summary>
    /// North, east, south and west are diagonal grid steps. NorthEast, southEast, southWest and
    /// northWest each change only one coordinate by 1, and these are the four neighbours the shape
    /// logic tests.
    /// </summary>
    readonly UnityEngine.Vector2 northOffset = new UnityEngine.Vector2(1, -1);
    readonly UnityEngine.Vector2 northEastOffset = new UnityEngine.Vector2(1, 0);
    readonly UnityEngine.Vector2 eastOffset = new UnityEngine.Vector2(1, 1);
    readonly UnityEngine.Vector2 southEastOffset = new UnityEngine.Vector2(0, 1);
    readonly UnityEngine.Vector2 southOffset = new UnityEngine.Vector2(-1, 1);
    readonly UnityEngine.Vector2 southWestOffset = new UnityEngine.Vector2(-1, 0);
    readonly UnityEngine.Vector2 westOffset = new UnityEngine.Vector2(-1, -1);
    readonly UnityEngine.Vector2 northWestOffset = new UnityEngine.Vector2(0, -1);

    /// <summary>
    /// Starts at 1, so a road that already has zero hit points counts as a change on its first
    /// Update.
    /// </summary>
    float previousHitpoints = 1f;

    public RenderObject_Road(DEObject_Road obj) : base(obj)
    {
        AddChild(new RenderObject_Floor(obj));
    }

    /// <summary>
    /// Returns the private selection draw call if one exists. Otherwise it returns the shared draw
    /// call, creating it on first use.
    /// </summary>
    Priralin.UIControl_DrawCall roadsDrawcall
    {
	    get
	    {
		    if (selectedDrawCall == null)
		    {
			    if (_roadsDrawcall == null)
			    {
				    _roadsDrawcall = CreateAndAddToMapRoadDrawCall();
			    }
			    return _roadsDrawcall;
		    }
		    return selectedDrawCall;
	    }
    }

    Priralin.UIControl_DrawCall CreateAndAddToMapRoadDrawCall()
    {
        Priralin.UIControl_DrawCall drawCall = CreateRoadDrawCall();
        if (drawCall != null)
        {
            // Added at index 0 of the map root.
            Map.mapRoot.Add<Priralin.UIControl_DrawCall>(drawCall, true, 0);
            return drawCall;
        }
        return null;
    }

    Priralin.UIControl_DrawCall CreateRoadDrawCall()
    {
        Priralin.UIControl_DrawCall newRoadDrawCall = new Priralin.UIControl_DrawCall();
        newRoadDrawCall.SetInfo(new Priralin.UIControlInfo());
	    newRoadDrawCall.info.atlasId = Priralin.UISystem.MakeIdFromResourcePath(this.deObject.spreadsheet.atlasPath);
	    newRoadDrawCall.info.materialPath = this.deObject.spreadsheet.GetString("forceMaterial", this.deObject.spreadsheet.materialPath, false);
        newRoadDrawCall.info.id = "roads";
        newRoadDrawCall.info.size = "1,1";
        newRoadDrawCall.info.offset = "0,0";
        newRoadDrawCall.info.align = "top left";
        // Automatic child updates are off, which is why CreateRender and DestroyRender call
        // ForceUpdateChildrenThisFrame after changing children.
        newRoadDrawCall.info.sortChildren = false;
        newRoadDrawCall.info.updateChildren = false;

        Priralin.UIControl_Container kerbsContainer = new Priralin.UIControl_Container();
        kerbsContainer.SetInfo(new Priralin.UIControlInfo());
        kerbsContainer.info.id = "kerbsContainer";
        kerbsContainer.info.size = "1,1";
        kerbsContainer.info.align = "top left";

        // The kerbs container is added last. CreateRender inserts road sprites at ChildCount()-1
        // so the container stays last, and AddKerb finds it by that position.
        newRoadDrawCall.Add<Priralin.UIControl_Container>(kerbsContainer, true, -1);

        return newRoadDrawCall;
    }

    public static void Reset()
    {
        if (_roadsDrawcall != null)
        {
            _roadsDrawcall.RemoveFromTree();
            _roadsDrawcall = null;
        }
    }

    /// <summary>
    /// Positions outside the grid or the buildable bounds count as road, so edge tiles take shapes
    /// as though the road carried on.
    /// </summary>
    private bool HasRoadAtPosition(UnityEngine.Vector2 p)
    {
        int gridIndex = Map.PositionToTileIndex(p);
        if (gridIndex < 0 || gridIndex >= this.deObject.world.navigationGrid.Length || !Map.IsWithinBuildableBounds(p))
        {
            return true;
        }
        DEObject_Road road = this.deObject.world.navigationGrid[gridIndex] as DEObject_Road;
        return road != null;
    }

    /// <summary>
    /// The order of tests matters: four neighbours gives a junction, three give a T, and two
    /// adjacent neighbours give a corner. Opposite pairs (southWest with northEast, or northWest
    /// with southEast) fall through to the straight cases below.
    /// </summary>
    private RoadType ComputeRoadType()
    {
        bool mnw = HasRoadAtPosition(this.deObject.position2D + northWestOffset);
        bool mne = HasRoadAtPosition(this.deObject.position2D + northEastOffset);
        bool msw = HasRoadAtPosition(this.deObject.position2D + southWestOffset);
        bool mse = HasRoadAtPosition(this.deObject.position2D + southEastOffset);

        RoadType roadType;
        if (mnw && mne && msw && mse)
        {
            roadType = RoadType.BJ;
        }
        else if (mnw && mne && msw)
        {
            roadType = RoadType.TSE;
        }
        else if (mnw && mne && mse)
        {
            roadType = RoadType.TSW;
        }
        else if (mse && msw && mne)
        {
            roadType = RoadType.TNW;
        }
        else if (mse && msw && mnw)
        {
            roadType = RoadType.TNE;
        }
        else if (mse && msw)
        {
            roadType = RoadType.CS;
        }
        else if (msw && mnw)
        {
            roadType = RoadType.CW;
        }
        else if (mnw && mne)
        {
            roadType = RoadType.CN;
        }
        else if (mse && mne)
        {
            roadType = RoadType.CE;
        }
        else if (msw || mne)
        {
            if (HasRoadAtPosition(this.deObject.position2D + northEastOffset) && HasRoadAtPosition(this.deObject.position2D + northEastOffset + northWestOffset) && HasRoadAtPosition(this.deObject.position2D + northEastOffset + southEastOffset))
            {
                roadType = RoadType.WEN;
            }
            else if (HasRoadAtPosition(this.deObject.position2D + southWestOffset) && HasRoadAtPosition(this.deObject.position2D + southWestOffset + northWestOffset) && HasRoadAtPosition(this.deObject.position2D + southWestOffset + southEastOffset))
            {
                roadType = RoadType.WES;
            }
            else
            {
                roadType = RoadType.WE;
            }
        }
        else if (HasRoadAtPosition(this.deObject.position2D + northWestOffset) && HasRoadAtPosition(this.deObject.position2D + northWestOffset + northEastOffset) && HasRoadAtPosition(this.deObject.position2D + northWestOffset + southWestOffset))
        {
            roadType = RoadType.NSN;
        }
        else if (HasRoadAtPosition(this.deObject.position2D + southEastOffset) && HasRoadAtPosition(this.deObject.position2D + southEastOffset + northEastOffset) && HasRoadAtPosition(this.deObject.position2D + southEastOffset + southWestOffset))
        {
            roadType = RoadType.NSS;
        }
        else
        {
            roadType = RoadType.NS;
        }

        return roadType;
    }

    /// <summary>
    /// Invalid is logged and, like any unmatched value, falls back to the plain "road_L_1" sprite.
    /// </summary>
    public string ComputeSpriteId()
    {
       RoadType roadType = ComputeRoadType();

        switch (roadType)
        {
            case RoadType.BJ:   return "road_J_L_1";
            case RoadType.TSE:  return "road_TSE_L_1";
            case RoadType.TSW:  return "road_TSW_L_1";
            case RoadType.TNW:  return "road_TNW_L_1";
            case RoadType.TNE:  return "road_TNE_L_1";
            case RoadType.CS:   return "road_CS_L_1";
            case RoadType.CW:   return "road_CW_L_1";
            case RoadType.CN:   return "road_CN_L_1";
            case RoadType.CE:   return "road_CE_L_1";
            case RoadType.WE:   return "road_WE_L_1";
            case RoadType.WES:  return "road_WES_L_1";
            case RoadType.WEN:  return "road_WEN_L_1";
            case RoadType.NSS:  return "road_NSS_L_1";
            case RoadType.NSN:  return "road_NSN_L_1";
            case RoadType.NS:   return "road_L_1";
            case RoadType.Invalid:
                DEDebug.LogError("Road type is invalid");
                break;
        }

        return "road_L_1";
    }

    void CreateRender()
    {
        // The atlas comes from the structure, so roads of different levels can use different
        // atlases.
        Priralin.UITextureAtlas atlas = (deObject as DEObject_Structure).GetTextureAtlas();
        string spriteId = ComputeSpriteId();
        Priralin.UISprite s = atlas.FindSprite(spriteId);

        if (s != null)
        {
            uiSprite = new Priralin.UIControl_Sprite();
            uiSprite.SetInfo(new Priralin.UIControlInfo());
            uiSprite.info.size = "1,1";
            uiSprite.info.id = "road";
            uiSprite.info.spriteId = spriteId;
            // The final size is the sprite's original pixel size.
            uiSprite.info.size = s.originalWidth + "," + s.originalHeight + "";

            UnityEngine.Vector2 offset = Map.MapToUI(deObject.position2D);
            // Sprite offsets are relative to the draw call. For a selection draw call placed at
            // the road itself, this subtraction cancels the map position.
            offset -= roadsDrawcall.position;
            offset.x += -s.GetXOffset();
            offset.y += -s.GetYOffset();

            uiSprite.info.offset = "" + offset.x + "," + offset.y;
            
            // Inserted just before the kerbs container so the container stays the last child.
            roadsDrawcall.Add<Priralin.UIControl_Sprite>(uiSprite, true, roadsDrawcall.ChildCount() - 1);            
            roadsDrawcall.ForceUpdateChildrenThisFrame();
        }
        else
        {
            DEDebug.LogError("unable to find road sprite: " + spriteId);
        }
    }

    /// <summary>
    /// Each kerb is added when two specific neighbours hold road and a third does not. The four
    /// tests are independent, so a tile can get several kerbs.
    /// </summary>
    private void AddKerbsIfNecessary()
    {
        if (HasRoadAtPosition(deObject.position2D + northOffset) &&
            HasRoadAtPosition(deObject.position2D + northEastOffset) &&
            HasRoadAtPosition(deObject.position2D + northWestOffset) == false)
        {
            AddKerb("road_KE_L_1");
        }

        if (HasRoadAtPosition(deObject.position2D + northEastOffset) &&
            HasRoadAtPosition(deObject.position2D + eastOffset) &&
            HasRoadAtPosition(deObject.position2D + southEastOffset) == false)
        {
            AddKerb("road_KN_L_1");
        }

        if (HasRoadAtPosition(deObject.position2D + eastOffset) &&
            HasRoadAtPosition(deObject.position2D + southEastOffset) &&
            HasRoadAtPosition(deObject.position2D + northEastOffset) == false)
        {
            AddKerb("road_KS_L_1");
        }

        if (HasRoadAtPosition(deObject.position2D + northWestOffset) &&
            HasRoadAtPosition(deObject.position2D + northOffset) &&
            HasRoadAtPosition(deObject.position2D + northEastOffset) == false)
        {
            AddKerb("road_KW_L_1");
        }
    }

    private void AddKerb(string spriteId)
    {
        Priralin.UITextureAtlas atlas = (deObject as DEObject_Structure).GetTextureAtlas();
        Priralin.UISprite s = atlas.FindSprite(spriteId);

        // A missing sprite is logged and no kerb is added, leaving the kerbs list unchanged.
        if (s == null)
        {
            DEDebug.LogError("spriteId=" + spriteId + " was not found in atlas " + atlas.texturePath);
            return;
        }

        Priralin.UIControl_Sprite newKerbSprite = Priralin.UISystem.CreateControl<Priralin.UIControl_Sprite>("spriteTemplate");

        newKerbSprite.MakeInfoUnique();
        newKerbSprite.info.preserveSpriteDimensions = true;
        newKerbSprite.info.align = "top left";
        newKerbSprite.info.spriteId = spriteId;

        UnityEngine.Vector2 offset = Map.MapToUI(deObject.position2D);
        offset -= roadsDrawcall.position;
        offset.x += -s.GetXOffset();
        offset.y += -s.GetYOffset();

        newKerbSprite.info.offset = "" + offset.x + "," + offset.y;

        // The kerbs container is expected to be the last child, as set up in CreateRoadDrawCall
        // and kept by CreateRender.
        Priralin.UIControl_Container kerbsContainer = roadsDrawcall.GetChildByIndex(roadsDrawcall.ChildCount() - 1) as Priralin.UIControl_Container;
        kerbsContainer.Add<Priralin.UIControl_Sprite>(newKerbSprite, true);

        if (kerbs == null)
        {
            kerbs = new List<Priralin.UIControl_Sprite>();
        }
        kerbs.Add(newKerbSprite);
    }

    /// <summary>
    /// Removes every kerb and then the road sprite.
    /// </summary>
    private void DestroyRender()
    {
        if (kerbs != null)
        {
            for (int i = 0; i < kerbs.Count; i++)
            {
                kerbs[i].RemoveFromTree();
            }
        }
        kerbs = null;

        if (uiSprite != null)
        {
            // The parent is read before RemoveFromTree, so the forced child update goes to the
            // draw call the sprite has just left.
            Priralin.UIControl_Container parent = uiSprite.parent;

            uiSprite.RemoveFromTree();
            uiSprite = null;

            parent.ForceUpdateChildrenThisFrame();
        }
    }

    /// <summary>
    /// Always tears down first so sprites are never doubled. A road with zero or negative hit
    /// points ends up with nothing drawn.
    /// </summary>
    public void UpdateSprite()
    {
        DestroyRender();
        
        if (deObject.hitPoints > 0)
        {
            CreateRender();
            AddKerbsIfNecessary();
        }
    }

    void MarkAsNeedsUpdate()
    {
        updateCounter = 2;
    }

    public override void Shutdown()
    {
        base.Shutdown();
        DestroyRender();
    }

    /// <summary>
    /// A moved road rebuilds itself and marks neighbours at both its new and old positions. Roads
    /// that gained or lost it as a neighbour then reshape.
    /// </summary>
    public override void Update() 
    {
        if (prevPos != deObject.position2D)
        {
            UpdateSprite();
            MarkNeighboringSpritesAsNeedingUpdate();
            MarkNeighboringSpritesAsNeedingUpdate(prevPos);
            prevPos = deObject.position2D;
        }

        if (updateCounter > 0)
        {
            if (selectedDrawCall == null)
            {
                updateCounter--;
                if (updateCounter <= 0)
                {
                    UpdateSprite();
                }
            }
            else
            {
                // When selected, the countdown expiring removes the private draw call and rebuilds
                // into the shared one. UpdateSelected resets the counter to 2 on each call, so the
                // selection draw call lasts only while that keeps being called.
                updateCounter--;
                if (updateCounter <= 0)
                {
                    selectedDrawCall.RemoveFromTree();
                    selectedDrawCall = null;
                    UpdateSprite();
                }
            }
        }
        // Sorta terrible hack, this makes it so we can destroy the road.
        // If we gets updated due to a neighbor destroyed at the start of the level, we wouldn't kill ourselves (because our health doesn't change)
        if ((previousHitpoints > 0f && deObject.hitPoints <= 0f) ||
            (previousHitpoints <= 0f && deObject.hitPoints > 0f))
        {
            // The destruction effect only plays after more than 10 world updates, so roads
            // destroyed at the start show no effect. base.Update runs only on these transitions.
            if (deObject.hitPoints <= 0 && deObject.world.updateCount > 10)
            {
                RenderObject_Structure.DoStructureDestroyedEffect(deObject);
            }

            UpdateSprite();
            base.Update();
        }
        // Stored each Update so the transition test above fires once per change and not every
        // frame.
        previousHitpoints = deObject.hitPoints;
    }
    
    public void MarkNeighboringSpritesAsNeedingUpdate()
    {
        MarkNeighboringSpritesAsNeedingUpdate(deObject.position2D);
    }

    /// <summary>
    /// Always marks this road itself. The eight surrounding tiles are marked only once the world
    /// has run more than 2 updates.
    /// </summary>
    public void MarkNeighboringSpritesAsNeedingUpdate(UnityEngine.Vector2 pos)
    {
        MarkAsNeedsUpdate();

        if (deObject.world.updateCount > 2)
        {
            MarkRoadAtAsNeedingUpdate(pos + southWestOffset);
            MarkRoadAtAsNeedingUpdate(pos + southEastOffset);
            MarkRoadAtAsNeedingUpdate(pos + northWestOffset);
            MarkRoadAtAsNeedingUpdate(pos + northEastOffset);
            MarkRoadAtAsNeedingUpdate(pos + northOffset);
            MarkRoadAtAsNeedingUpdate(pos + eastOffset);
            MarkRoadAtAsNeedingUpdate(pos + westOffset);
            MarkRoadAtAsNeedingUpdate(pos + southOffset);
        }
    }

    void MarkRoadAtAsNeedingUpdate(UnityEngine.Vector2 pos)
    {
        // Skips tiles that are out of range, outside the buildable bounds, not roads, or roads
        // without a render object.
        if (deObject == null)
        {
            return;
        }

        int tileId = Map.PositionToTileIndex(pos);
        if (tileId < 0 || tileId >= deObject.world.navigationGrid.Length || !Map.IsWithinBuildableBounds(pos))
        {
            return;
        }

        DEObject_Road road = this.deObject.world.navigationGrid[tileId] as DEObject_Road;
        if (road == null || road.renderObject == null)
        {
            return;
        }

        RenderObject_Road rnd_road = road.renderObject as RenderObject_Road;
        rnd_road.MarkAsNeedsUpdate();
    }

    public override void Recreate()
    {
        base.Recreate();
        UpdateSprite();
    }

    /// <summary>
    /// On first call, creates a private draw call at the road's map position with the UITransparent
    /// shader and rebuilds the sprite into it. Every call resets the countdown to 2.
    /// </summary>
    public override void UpdateSelected()
    {
        if (selectedDrawCall == null)
        {
            selectedDrawCall = CreateAndAddToMapRoadDrawCall();
            selectedDrawCall.position = Map.MapToUI(this.deObject.position2D);            
            selectedDrawCall.MakeInfoUnique().id = "selectedRoad";
            selectedDrawCall.uniqueMaterial.shader = UnityEngine.Shader.Find("UITransparent");
            UpdateSprite();
        }
        updateCounter = 2;
    }

    public override void ApplyTintColor(UnityEngine.Color tintColor)
    {
        base.ApplyTintColor(tintColor);
        if (selectedDrawCall != null)
        {
            selectedDrawCall.sharedMaterial.color = tintColor;
        }
    }

    /// <summary>
    /// While selected, callers get the private draw call in place of the base one.
    /// </summary>
    public override Priralin.UIControl_DrawCall GetDrawCall()
    {
        if (selectedDrawCall != null)
        {
            return selectedDrawCall;
        }
        return base.GetDrawCall();
    }

    public override Priralin.UIControl_DrawCall CreateGhostedVersion(UnityEngine.Vector2 direction)
    {
        int level = this.deObject.level;
        if (Game.currentScreenId == GameScreenId.Town_Home)
        {
            // Home screen has no road upgrades
            this.deObject.level = 1;
        }

        Priralin.UITextureAtlas atlas = (this.deObject as DEObject_Structure).GetTextureAtlas();
        // A horizontal direction (nonzero x) gives the WE sprite, and anything else gives the
        // plain road sprite. Alpha is 0.25.
        Priralin.UIControl_Sprite ghostSprite = RenderObject_Structure.CreateAlignedSprite(atlas.FindSprite(!(UnityEngine.Mathf.Abs(direction.x) > 0f) ? "road_L_1" : "road_WE_L_1"));
        ghostSprite.MakeInfoUnique().SetColor(new UnityEngine.Color(1f, 1f, 1f, 0.25f));
        // Unlike CreateAndAddToMapRoadDrawCall, this draw call is not added to the map root.
        Priralin.UIControl_DrawCall ghostDrawCall = this.CreateRoadDrawCall();
        ghostDrawCall.Add(ghostSprite, true, -1);
        deObject.level = level;
        return ghostDrawCall;
    }
}
