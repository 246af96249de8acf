/*
 * Draws a projectile sprite rotated once to face its target, and recycles instances through a
 * static stack shared by all shots. Update applies the rotation only after the draw call's game
 * object exists. Shutdown pushes the instance onto the pool, hides its game object and deregisters
 * it. GetFromPool either constructs a new shot or pops a pooled one, rebinds it to the new
 * projectile, then reactivates, realigns and repositions it.
 */
using System.Collections.Generic; // Stack 

public class RenderObject_Projectile_Shot : RenderObject_SpriteAnim_SimpleAnim
{
    bool alignedDrawCall = false;

    public RenderObject_Projectile_Shot(DEObject_Projectile obj) : base(obj, "Atlases/buildings2Atlas", "bullet", "fly", "Atlases/buildings2Material", false, 10.0f, 0f)
    {        
    }

    private static Stack<RenderObject_Projectile_Shot> shotsPool = new Stack<RenderObject_Projectile_Shot>();
        
    // Rotate the drawCall once it's been created (if you do before you end up with it being offset incorrectly from a rotation of the parent object).
    public override void Update() 
    {
        base.Update();
        if (alignedDrawCall == false && drawCall != null && drawCall.GetGameObject() != null)
        {
            AlignDrawCall();
        }
    }

    void AlignDrawCall()
    {
        DEObject targetObj = (deObject as DEObject_Projectile).target;
        // With no target the flag stays false, so Update retries the alignment on every frame
        // until a target appears.
        if (targetObj != null)
        {
            UnityEngine.Vector2 target = Map.MapToUI(targetObj.position3D);
            UnityEngine.Vector2 my = Map.MapToUI(deObject.position3D);

            UnityEngine.Vector2 delta = target - my;
            // Atan2 takes y first; a target straight up in UI space, delta (0, 1), gives π/2,
            // which becomes a 90-degree Z rotation.
            float rot = UnityEngine.Mathf.Atan2(delta.y, delta.x);
            
            drawCall.GetGameObject().transform.localRotation = UnityEngine.Quaternion.Euler(0.0f, 0.0f, rot * UnityEngine.Mathf.Rad2Deg);
            alignedDrawCall = true;
        }
    }

    public override void Shutdown()
    {
        shotsPool.Push(this);

        Priralin.UIControl_DrawCall dc = GetDrawCall();
        if (dc != null)
        {
            UnityEngine.GameObject go = dc.GetGameObject();
            if (go != null)
            {
                go.SetActive(false);
            }                    
        }
        RenderObjectManager.Remove(this);
    }

    public static RenderObject_Projectile_Shot GetFromPool(DEObject_Projectile_Shot o)
    {
        if (shotsPool.Count == 0)
        {
            return new RenderObject_Projectile_Shot(o);
        }
        RenderObject_Projectile_Shot s = shotsPool.Pop();
        s.SetDEObject(o);
        // A pooled shot whose game object does not exist yet has nothing to reactivate, so this
        // step is skipped.
        if (s.drawCall != null && s.drawCall.GetGameObject() != null)
        {
            s.drawCall.GetGameObject().SetActive(true);
            s.AlignDrawCall();
            s.UpdatePosition();
        }
        return s;
    }
}
