/// <summary>
/// Range defense structure: DEObject_Mortar
/// </summary>
public class DEObject_Mortar : DEObject_RangeDefenseStructure
{
    /// <summary>
    /// Counted in updates, not seconds: fireTimer rises by one per Update, so shots are at least
    /// 180 updates apart.
    /// </summary>
    const int attackIntervalFrames = 180;

    public DEObject target;

    int fireTimer;
    int findTargetLoadBalancer = 0;

    public bool shotThisFrame; // set to true when DoFire was executed in current update       

    public DEObject_Mortar()
    {
        shape = new FShape_Rect(new UnityEngine.Vector2(3, 3));     
    }

    public override UnityEngine.Vector2 gridArea { get { return new UnityEngine.Vector2(3, 3); } }

    public override string objectTypeId
    {
        get { return "mortar"; }
    }

    public override string spreadsheetName
    {
        get { return "Structure_Mortar"; }
    }

    void DoFire()
    {
        DEObject_Projectile_Mortar newShot = new DEObject_Projectile_Mortar();
        newShot.owner = this;        
        newShot.initialPosition = position2D;
        newShot.targetPosition = target.position2D;
        newShot.SetPosition(position2D);
        newShot.damageCaused = CalcDamagePerAttack();
        // The second call replaces the first and lifts the shell 0.8 above the mortar's 3D
        // position.
        newShot.SetPosition(position3D + new UnityEngine.Vector3(0, 0, 0.8f));
        world.AddObject(newShot);

        AudioManager.Play("game_mortar_fire", this);
        RenderObjectManager.CreatePrefabEffect("Effects/MortarLaunch", position2D, 0.5f);

        shotThisFrame = true;
    }

    public override void Update()
    {
        base.Update();

        // Cleared on every update, so it is true only during the update in which DoFire ran.
        shotThisFrame = false;

        // While upgrading, destroyed or (under DE.isGC) cut off from the network, the target is
        // dropped and fireTimer does not advance.
        if (upgrading || hitPoints <= 0 || (DE.isGC && !IsConnectedToNetwork()))
        {
            target = null;
        }
        else
        {
            fireTimer++;
            if (fireTimer < attackIntervalFrames)
            {
                return;
            }

            // Ranges are compared squared to avoid a square root. A target exactly on either limit
            // is kept here, but the search below rejects it.
            float attackRange = spreadsheet.attackRange;
            float attackRangeMin = spreadsheet.attackRangeMin;
            float magAdjusted = (target != null) ? (target.position2D - position2D).sqrMagnitude : 0;

            if (target == null ||
                magAdjusted > attackRange * attackRange ||
                magAdjusted < attackRangeMin * attackRangeMin ||
                target.hitPoints <= 0)
            {
                target = null;
            }

            if (target == null)
            {
                findTargetLoadBalancer++;
                // Once the timer has expired, the search runs on only every 10th update without a
                // target, so firing can wait up to 9 more updates.
                if (findTargetLoadBalancer >= 10)
                {                   
                    target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, (DEObject o) =>
                    {
                        var u = o as DEObject_Unit;
                        if (u != null && u.friendly == false && u.hitPoints > 0 && u.isTargetable)
                        {
                            var magSqr = (o.position2D - position2D).sqrMagnitude;
                            return (attackRangeMin * attackRangeMin < magSqr) && (magSqr < attackRange * attackRange);
                        }
                        return false;
                    });
                    findTargetLoadBalancer = 0;
                }
            }
        }

        // Fires in the same update a target is found. The timer restarts only after an actual
        // shot.
        if (target != null)
        {
            DoFire();
            fireTimer = 0;
        }
    }
}
