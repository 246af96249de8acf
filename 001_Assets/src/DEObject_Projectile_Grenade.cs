/// <summary>
/// Projectile: DEObject_Projectile_Grenade
/// </summary>
public class DEObject_Projectile_Grenade : DEObject_Projectile
{
    /// <summary>
    /// Flight time in seconds. realTime = timer / 2 rises from 0 to 1, and the grenade explodes on
    /// the first update where it reaches 1.
    /// </summary>
    const float timeToTarget = 2f;

    /// <summary>
    /// Only z of initialPosition feeds the height. The xy parts of both fields give the ground
    /// path.
    /// </summary>
    public UnityEngine.Vector3 initialPosition;
    public UnityEngine.Vector3 targetPosition;

    private float timer;

    public DEObject_Projectile_Grenade()
    {
        shape = new FShape_Rect(UnityEngine.Vector2.one * 0.1f);
        hitPoints = 100f;
        level = 1;

        timer = 0;
    }

    public override string objectTypeId
    {
        get { return "projectile_grenade"; }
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

        timer += DE.gameFrameLength;

        float realTime = timer / timeToTarget;
        float z = initialPosition.z;
        // Height is a bounce curve plus launch height times (0.7 − realTime), clamped. Example: z
        // = 1 at realTime 0.35 adds 0.35, and from 0.7 on it adds nothing.
        SetPosition((UnityEngine.Vector3)position2D + new UnityEngine.Vector3(0, 0, DE.BounceFunction(realTime, 0.7f, 5, 0.85f, 0.5f, 0.3f) + z * DE.Clamp01(0.7f - realTime)));

        if (realTime >= 1f)
        {
            // Blast radius is 1.5. Attacking-faction grenades use FRAction.Damage, others
            // FRAction.HarmFriendlies.
            DEExplosion.Create(world, position3D, damageCaused, 1.5f, "Effects/GrenadeExplode", "game_grenade_explode",
               true,
                (isFromAttackingFaction) ? FRAction.Damage : FRAction.HarmFriendlies,
                owner,
                true,
                false,
                true
            );

            RemoveFromWorld();
        }
        else
        {
            // Ground position moves linearly from start to target. Example: at realTime 0.5 it is
            // midway.
            UnityEngine.Vector2 newPos = initialPosition + (targetPosition - initialPosition) * realTime;
            SetPosition(newPos);
        }
    }
}
