/*
 * Hides each trap until a hostile unit comes near, then fires it once and leaves it spent until it
 * is rearmed. Each frame in battle mode, an armed trap that is not upgrading runs one of two
 * steps. While hidden, it scans for enemies within the spreadsheet attackRange, but only on some
 * frames. Once one is found, it turns visible and, after more than 0.25 seconds of game time,
 * drops its hitpoints to zero and calls Activate. A "rearm" message pays the rearm cost and
 * restores full hitpoints.
 */
using UnityEngine;
using Priralin;
using System.Collections.Generic;

/// <summary>
/// Defines a data entity representing a trap which stays hidden until an enemy unit comes within
/// its attack range, then activates shortly afterwards and has to be rearmed.
/// </summary>
public abstract class DEObject_Trap : DEObject_Structure
{
    public bool visible; // visible == unit is close to trap and the trap is about to come alive
    /// <summary>
    /// Seconds of game time since the trap turned visible, reset to 0 when it does.
    /// </summary>
    private float visibleTimer;

    // traps only check for nearby enemies once every few frames
    const int cyclesPerUpdate = 15;
    /// <summary>
    /// Frames left to skip before the next scan; -1 means it is not yet seeded from the id.
    /// </summary>
    int loadBalance = -1;

    public DEObject_Trap()
    {
        // A single-tile shape, matching gridArea, so the trap fills one cell.
        this.shape = new FShape_Rect(Vector2.one);
    }

    public override bool allowBuildMultiple { get { return true; } }
    public override bool canCoExistWithConnection { get { return true; } }
    public override Vector2 gridArea { get { return Vector2.one; } }
    public override bool isNavigable { get { return true; } }
    public override bool isTargetable { get { return false; } }

    public override void Update()
    {
        base.Update();

        // A spent trap (hitPoints <= 0) stops here, so it never rescans or refires until it is
        // rearmed.
        if (upgrading || this.hitPoints <= 0 || !world.battleMode)
        {
            return;
        }

        if (!visible)
        {
            Update_Hidden();
        }
        else
        {
            Update_Visible();
        }
    }

    private void Update_Hidden()
    {
        if (loadBalance < 0)
        {
            // Staggers traps by id so their scans fall on different frames, e.g. id 37 gives 7
            // skipped frames before the first scan.
            loadBalance = id % cyclesPerUpdate;
        }

        if (loadBalance > 0)
        {
            loadBalance--;
            return;
        }
        else
        {
            // After a scan the counter restarts at 15, so the next 15 calls only count down and
            // the 16th call scans again.
            loadBalance = cyclesPerUpdate;
        }

        // See which enemy units are within attack range        
        List<DEObject_Unit> enemies = world.GetObjectsInArea<DEObject_Unit>(new FShape_Circle(this.position2D, spreadsheet.attackRange), false);
        
        // Friendly and untargetable units are passed over; the first hostile, targetable unit
        // reveals the trap and ends the loop.
        for (int i = 0; enemies != null && i < enemies.Count; i++)
        {
            if (enemies[i].friendly || !enemies[i].isTargetable)
            {
                continue;
            }
            
            visible = true; // i.e. the trap is now about to activate
            visibleTimer = 0;
            OnBecameVisible();
            break;
        }
    }

    private void Update_Visible()
    {
        visibleTimer += DE.gameFrameLength;

        // The trap fires on the first frame after the total passes 0.25 seconds.
        if (visibleTimer > 0.25f)
        {
            // Zero hitpoints marks the trap as spent; CalcCostToRearm then returns a nonzero cost
            // and the "rearm" message is accepted.
            this.hitPoints = 0; // no longer usable
            Activate();
            world.battleSummary.SetStructureHitpoints(this);
        }
    }

    /// <summary>
    /// Left empty so base code such as the move handler does not rearm a spent trap for free.
    /// </summary>
    public override void RestoreHitpoints()
    {
    }

    /// <summary>
    /// Left empty so traps never regain hitpoints over time; only rearming restores them.
    /// </summary>
    public override void StartRecoveringHitpoints()
    {
    }

    protected virtual void OnBecameVisible()
    {
    }

    public virtual void Activate()
    {
    }

    protected int CalcDamageBonus()
    {
        return 0;
    }

    protected int CalcDamagePerAttack()
    {
        return spreadsheet.damagePerAttack + this.CalcDamageBonus();
    }

    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
    {
        // Each next-level value is read by raising level for a moment and lowering it again; the
        // two steps must stay paired or the trap would keep the higher level.
        if (forUpgrade)
        {
            int before = spreadsheet.damagePerAttack;
            level++;
            int after = spreadsheet.damagePerAttack;
            level--;

            addContentLine(UIText.Get("damage"), UpgradeDeltaDelegate(before, after), false);

            before = CalcDamageBonus();
            level++;
            after = CalcDamageBonus();
            level--;

            if (after > 0)
            {
                addContentLine(UIText.Get("damage_bonus"), UpgradeDeltaDelegate(before, after), false);

                before = CalcDamagePerAttack();
                level++;
                after = CalcDamagePerAttack();
                level--;
                addContentLine(UIText.Get("damage_total"), UpgradeDeltaDelegate(before, after), false);
            }

            addContentLine(null, null, true);

            before = (int)spreadsheet.attackRange;
            level++;
            after = (int)spreadsheet.attackRange;
            level--;

            addContentLine(UIText.Get("attack_range"), UpgradeDeltaDelegate(before, after), false);
        }
        else
        {
            addContentLine(
                UIText.Get("damage"),
                () => { return spreadsheet.damagePerAttack.ToString(); },
                false
            );

            if (CalcDamageBonus() > 0)
            {
                addContentLine(
                    UIText.Get("damage_bonus"),
                    () => { return "#FFFF00FF+" + CalcDamageBonus(); },
                    false
                );

                addContentLine(
                    UIText.Get("damage_total"),
                    () => { return "#55FF55FF+" + CalcDamagePerAttack(); },
                    false
                );

            }

            addContentLine(null, null, true);

            addContentLine(
                UIText.Get("attack_range"),
                () => { return spreadsheet.attackRange.ToString(); },
                false
            );

        }
    }

    /// <summary>
    /// Returns zero if armed, else it returns the cost to rearm
    /// </summary>
    /// <returns></returns>
    public int CalcCostToRearm()
    {
        if (this.hitPoints <= 0)
        {
            return spreadsheet.costToRearm;
        }
        else
        {
            return 0;
        }
    }

    public override bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "rearm")
        {
            // Rearming is only allowed once the trap is spent.
            if (this.hitPoints > 0)
            {
                DEDebug.LogError("Cannot rearm trap as it's not unarmed. Id=" + this.id);
                return false;
            }

            // If the currency cannot be deducted, hitpoints stay at zero and the trap stays spent.
            if (world.DeductCurrency(DECurrencyType.Currency0, CalcCostToRearm()))
            {
                this.hitPoints = CalcMaxHitPoints();
                AudioManager.Play("ui_trap_rearm", position2D);
                RenderObjectManager.CreatePrefabEffect("Effects/TrapRearm", position2D, 1.0f);
                return true;
            }
            else
            {
                DEDebug.LogError("Unable to deduct currency to re-arm trap!");
                return false;
            }
        }

        return base.ProcessMessage(message);
    }
}
