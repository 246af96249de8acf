/// <summary>
/// Renders the attack range as a circle while the structure is selected or being moved.
/// </summary>
public class RenderObject_StructureRange : RenderObject
{
    /// <summary>
    /// Returns the radius to draw; Update calls it every tick to detect range changes.
    /// </summary>
    public delegate float RangeFunc();
    protected Priralin.UIControl_DrawCall drawCall = null;
    RangeFunc rangeFunc = null;
    /// <summary>
    /// Range used when the current circle was built; a different value makes Update rebuild the
    /// circle.
    /// </summary>
    float lastRange;
    UnityEngine.Color color;

    protected virtual string controlName
    {
        get
        {
            return "groundCircle";
        }
    }

    protected virtual float range
    {
        get
        {
            return rangeFunc();
        }
    }

    protected virtual UnityEngine.Color tintColor
    {
        get
        {
            return color;
        }
    }

    public RenderObject_StructureRange(DEObject owner, RangeFunc rangeFunc, UnityEngine.Color color) : base (owner) {
        Init(owner, rangeFunc, color);
    }

    public RenderObject_StructureRange(DEObject owner, RangeFunc rangeFunc = null) : base (owner) {
        Init(owner, rangeFunc, UnityEngine.Color.white);
    }

    /// <summary>
    /// Shared by both constructors. With no range function, the owner's spreadsheet attack range is
    /// read on each call, so later changes are picked up.
    /// </summary>
    void Init(DEObject owner, RangeFunc rangeFunc, UnityEngine.Color color) {
        this.color = color;
        this.rangeFunc = rangeFunc;

        if (this.rangeFunc == null)
        {
            this.rangeFunc = () => { return deObject.spreadsheet.attackRange; };
        }
    }

    /// <summary>
    /// Does nothing if a circle already exists. The fade-in and scale-in handlers are added and the
    /// control is attached only when it was created and the map root exists; otherwise drawCall
    /// stays set but off the map.
    /// </summary>
    protected void CreateDrawCall() {
        if (drawCall == null) {
            drawCall = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>(controlName);
            if (drawCall != null && Map.mapRoot != null)
            {
                drawCall.AddHandler(new UIHandler_AlphaFadeIn());
                drawCall.AddHandler(new UIHandler_ScaleIn());
                
                Map.mapRoot.Add(drawCall);
                UpdatePosition();
            }
        }
    }

    public void UpdatePosition() {
        if (drawCall != null)
        {
            var sprite = drawCall.FindControl<Priralin.UIControl_Sprite>(true).GetSprite();
            drawCall.FindControl<Priralin.UIControl_Sprite>(true).MakeInfoUnique().SetColor(tintColor);


            // Size is original size × (range / 2) × 0.725; for example, a 256-pixel sprite with
            // range 10 becomes 256 × 5 × 0.725 = 928 pixels.
            var scaleDown = 0.725f;

            float paddingForGroundTexture = 2f;

            UnityEngine.Vector2 spriteSize = new UnityEngine.Vector2(
               sprite.originalWidth * (range / paddingForGroundTexture) * scaleDown,
               sprite.originalHeight * (range / paddingForGroundTexture) * scaleDown
                );


            drawCall.info.size = spriteSize.x + "," + spriteSize.y;
            drawCall.info.zOffset = RenderZOffsets.FLOOR_INDICATORS;

            // The owner's 2D map position is converted to UI space and written to both the layout
            // info and the control's position.
            var offset = Map.MapToUI(deObject.position2D);
            drawCall.info.offset = offset.x + "," + offset.y;

            drawCall.position = new UnityEngine.Vector2(offset.x, offset.y);

            drawCall.Realign();
        }
    }

    void DestroyDrawCall() {
        if (drawCall != null) {
            // Hands the control to fade-out and scale-up handlers and drops the reference, so a
            // new circle can be created while the old one animates away.
            drawCall.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
            drawCall.AddHandler(new UIHandler_ScaleUp());
            drawCall = null;
        }
    }

    public override void Shutdown() {
        DestroyDrawCall();
        base.Shutdown();
    }

    public override void Update() {
        base.Update();


        // The circle shows while the structure is selected or being moved.
        var isAttackSelected = false;
        if (Input_StructureMovement.GetSelectedStructures().Contains(deObject as DEObject_Structure) || 
            Input_StructureMovement.GetMovingStructures().Contains(deObject as DEObject_Structure))
        {
            isAttackSelected = true;
        }

        if (UnityEngine.PlayerPrefs.GetInt("DebugRender.Ranges", 0) == 1) {
            DebugRender.DrawCircle(deObject.position2D, range, UnityEngine.Color.red, 150);
        }

        // A changed range destroys the circle; because drawCall is then null, the branch below
        // recreates it at the new size in the same tick if the structure is still selected.
        if (drawCall != null && lastRange != rangeFunc()) {
            DestroyDrawCall();
        }

        if (isAttackSelected && drawCall == null)
        {
            CreateDrawCall();
            UpdatePosition();
            // Recorded after creation so the check above can compare against it.
            lastRange = rangeFunc();
        } else if (!isAttackSelected && drawCall != null) {
            DestroyDrawCall();
        }
    }

    public override void Reposition() {
        UpdatePosition();
        base.Reposition();
    }
}

/// <summary>
/// Draws the minimum attack range in red. The null range function makes the base default to the
/// maximum attack range, which Update uses for its change check, while the drawn size comes from
/// the overridden range.
/// </summary>
public class RenderObject_StructureRange_Min : RenderObject_StructureRange
{   
    public RenderObject_StructureRange_Min(DEObject obj) : base (obj, null) {
    }

    protected override float range
    {
        get
        {
            return deObject.spreadsheet.attackRangeMin;
        }
    }

    protected override UnityEngine.Color tintColor
    {
        get
        {
            return UnityEngine.Color.red;
        }
    }
}
