/// <summary>
/// Projectile: DEObject_Projectile_MachineGunShot
/// </summary>
public class DEObject_Projectile_MachineGunShot : DEObject_Projectile
{
    /// <summary>
    /// -1 means not yet measured. Distance and start height are captured on the second update,
    /// after the skipped first one.
    /// </summary>
    float initialDistance = -1f;
    float initialHeight = -1f;
    float aimHeight = 0.25f;
    bool firstUpdate = true;

    public DEObject_Projectile_MachineGunShot()
    {
        shape = new FShape_Rect(UnityEngine.Vector2.one * 0.1f);
        hitPoints = 100f;
    }

    public override string objectTypeId
    {
        get { return "projectile_machinegunshot"; }
    }

    public override string spreadsheetName
    {
        get { return null; }
    }

    public override bool isSavedWithGameState
    {
        get { return false; }
    }

    public override FShape_Rect outerBounds
    {
        get { return shape as FShape_Rect; }
    }

    public override void AlignToGrid()
    {
    }

    public override void Update()
    {
        base.Update();

        if (firstUpdate)
        {
            // skip the first update
            firstUpdate = false;
            return;
        }

        if (initialDistance < 0)
        {
            initialDistance = (target.position2D - position2D).magnitude;
            initialHeight = position3D.z;
        }

        // Moves 0.35 per update toward the target's current position, so the shot follows a moving
        // target.
        float step = 0.35f;
        UnityEngine.Vector2 diff = target.position2D - position2D;
        float dist = diff.magnitude;
        float z;

        if (dist > step)
        {            
            diff = DEMath.MakeLength(diff, step);
            // Height goes from the start height to target height + aimHeight by the share of
            // initial distance covered, using dist before this step. Example: initial 7, dist 3.5
            // gives the midpoint.
            z = initialHeight + (target.position3D.z + aimHeight - initialHeight) * (1 - (dist / initialDistance));
            SetPosition((UnityEngine.Vector3)(position2D + diff) + new UnityEngine.Vector3(0, 0, z));
        }
        else
        {
            // Once within one step, diff (the remaining offset) is passed as the hit direction and
            // the shot removes itself.
            target.TakeHit(damageCaused, diff, owner, true);
            RemoveFromWorld();
        }
    }
}
