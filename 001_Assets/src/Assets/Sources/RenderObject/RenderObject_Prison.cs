/// <summary>
/// Keeps the prison's prisoners and housed units drawn at the right depth relative to the building,
/// and adds a separate front layer built from the atlas. Every Update gives each unit's sprite
/// render object a z-offset function while the prison has hit points, and clears that function once
/// the prison is destroyed. The front layer is built only when there are hit points and no layer
/// exists yet. It is dropped when hit points reach zero or the level changes, and the next Update
/// builds it again. Tint is also passed to the front layer, and Recreate discards it so it is
/// rebuilt.
/// </summary>
public class RenderObject_Prison : RenderObject_ResearchFacility
{
    public RenderObject_Prison(DEObject_Prison obj) : base(obj)
    {
    }

    public override void Update()
    {
        base.Update();

        DEObject_Prison pr = deObject as DEObject_Prison;
        // The `pr != null` test sits in both loop conditions, so an object that is not a
        // DEObject_Prison skips both loops without a separate check.
        for (int i = 0; pr != null && i < pr.prisoners.Count; i++)
        {
            SetRenderZOffsetFunc(pr.prisoners[i]);
        }
        for (int i = 0; pr != null && i < pr.housedUnits.Size(); i++)
        {
            SetRenderZOffsetFunc(pr.housedUnits.GetAt(i).obj);
        }

        // If we don't have a frontdraw call create one.
        if (frontDrawCall == null && deObject.hitPoints > 0f)
        {
            frontDrawCall = CreateFrontDrawCall();
            if (frontDrawCall != null)
            {
                // The level is recorded so that a later Update can spot an upgrade and rebuild the
                // front layer with that level's sprites.
                drawCallLevel = deObject.level;
                frontDrawCall.MakeInfoUnique().id = "prison_front";
                // The layer is attached under the structure's draw call and updated once while
                // attached. It is then detached, so afterwards it is held only through the
                // frontDrawCall field.
                GetDrawCall().Add<Priralin.UIControl_DrawCall>(frontDrawCall, true, -1);
                frontDrawCall.Update();
                frontDrawCall.GetGameObject().isStatic = true;
                frontDrawCall.parent.Remove(frontDrawCall, false);
            }
        }
        else if (frontDrawCall != null)
        {
            // If we should no longer have a frontdraw call remove it.
            if (deObject == null || 
                deObject.hitPoints <= 0f || 
                drawCallLevel != deObject.level)
            {
                frontDrawCall.OnRemove();
                frontDrawCall = null;
            }
        }

        // If we have a frontDraw call then update it's position
        if (frontDrawCall != null)
        {
            // The position is refreshed every frame because the detached layer is no longer moved
            // along with a parent.
            frontDrawCall.UpdateGameObjectPosition();
        }
    }

    void SetRenderZOffsetFunc(DEObject_Unit unit)
    {
        if (unit != null)
        {
            DEObject_Prison pr = deObject as DEObject_Prison;
            RenderObject_SpriteAnim ro = unit.renderObject as RenderObject_SpriteAnim;
            if (ro != null)
            {
                if (pr.hitPoints > 0f)
                {
                    ro.SetZOffsetFunc(PrisonerZOffsetFunc);
                }
                else
                {
                    ro.SetZOffsetFunc(null);
                }
            }
        }
    }

    
    /// <summary>
    /// The prison's depth within the structure band, minus the unit's own depth within a narrow
    /// 0.01–0.05 band. Units therefore stay near the prison's depth while keeping their order among
    /// themselves. With no deObject, the unit falls back to the structure band alone.
    /// </summary>
    float PrisonerZOffsetFunc(UnityEngine.Vector3 pos)
    {
	    if (deObject != null)
	    {			
		    return ComputeZOffset(deObject.position3D, RenderZOffsets.STRUCTURES_BACK, RenderZOffsets.STRUCTURES_FRONT) - ComputeZOffset(pos, 0.01f, 0.05f);
	    }
	    return ComputeZOffset(pos, RenderZOffsets.STRUCTURES_BACK, RenderZOffsets.STRUCTURES_FRONT);
    }

    Priralin.UIControl_DrawCall CreateFrontDrawCall()
    {
        Priralin.UIControl_DrawCall drawCall = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("sprite_drawcall");
        Priralin.UITextureAtlas atlas = Priralin.UISystem.GetAtlasFromPath(this.deObject.spreadsheet.atlasPath);

        drawCall.MakeInfoUnique();
        drawCall.info.atlasId = Priralin.UISystem.MakeIdFromResourcePath(this.deObject.spreadsheet.atlasPath);
        drawCall.info.materialPath = this.deObject.spreadsheet.materialPath;
        drawCall.info.size = "1,1";
        drawCall.info.id = this.deObject.objectTypeId;
        drawCall.info.zOffset = -0.06f;

        int index = 0;
        // Collects the sprites named `<frontsprite>_0`, `_1` and so on, stopping at the first
        // missing index. If `_0` is absent, the draw call is returned with no sprites.
        for (;;)
        {
            Priralin.UISprite s = atlas.FindSprite(this.deObject.spreadsheet.GetString("frontsprite", null) + "_" + index);
            if (s == null)
            {
                break;
            }
            drawCall.Add<Priralin.UIControl_Sprite>(CreateAlignedSprite(s), true, -1);
            index++;
        }

        return drawCall;
    }

    public override void ApplyTintColor(UnityEngine.Color tintColor)
    {
        base.ApplyTintColor(tintColor);
        if (frontDrawCall != null)
        {
            // The front layer is outside the base draw call, so the tint has to be applied to its
            // material separately.
            frontDrawCall.uniqueMaterial.color = tintColor;
        }
    }

    public override void Recreate()
    {
        base.Recreate();
        if (frontDrawCall != null)
        {
            // After Recreate the field is null, so the next Update rebuilds the layer if hit
            // points are above zero.
            frontDrawCall.OnRemove();
            frontDrawCall = null;
        }
    }

    Priralin.UIControl_DrawCall frontDrawCall;

    /// <summary>
    /// Holds deObject.level as it was when the front layer was built, and is compared with it each
    /// Update.
    /// </summary>
    int drawCallLevel = -1;
}
