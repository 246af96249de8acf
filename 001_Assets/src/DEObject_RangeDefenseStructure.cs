/// <summary>
/// Range Defense Structure Base Class ( Archer Tower, Mortar, etc )
/// </summary>
public abstract class DEObject_RangeDefenseStructure : DEObject_Structure
{
    protected DEObject_RangeDefenseStructure()
	{
	}

    public override bool isDefensive { get { return true; } }

    /// <summary>
    /// Both bonus methods return zero, so CalcDamagePerAttack equals spreadsheet.damagePerAttack
    /// and the info grid's bonus lines are never added.
    /// </summary>
    protected int CalcDamageBonus()
    {
        return 0;
    }

    protected float CalcDamagePerSecondBonus()
    {
        return 0;
    }

    protected int CalcDamagePerAttack()
    {
        return spreadsheet.damagePerAttack + CalcDamageBonus();
    }

    /// <summary>
    /// For the upgrade view, each next-level value is read by raising level, reading spreadsheet
    /// and lowering level again. Each line then gets a before/after pair. Every increment must be
    /// undone, or the structure keeps the wrong level.
    /// </summary>
    public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade);

        if (forUpgrade)
        {
            var before = spreadsheet.damagePerSecond;
            level++;
            var after = spreadsheet.damagePerSecond;
            level--;
            addContentLine(Priralin.UIText.Get("damage_per_second"), UpgradeDeltaDelegate(before, after));

            before = CalcDamagePerSecondBonus();
            level++;
            after = CalcDamagePerSecondBonus();
            level--;
            if (after > 0)
            {
                addContentLine(Priralin.UIText.Get("damage_bonus"), UpgradeDeltaDelegate(before, after));
                before = spreadsheet.damagePerSecond;
                level++;                
                after = spreadsheet.damagePerSecond;
                level--;
                addContentLine(Priralin.UIText.Get("damage_total"), UpgradeDeltaDelegate(before, after));
            }

            addContentLine(null, null, true);
            // The upgrade view truncates attack range to an int, while the normal view shows the
            // raw float.
            before = (int)spreadsheet.attackRange;
            level++;
            after = (int)spreadsheet.attackRange;
            level--;
            addContentLine(Priralin.UIText.Get("attack_range"), UpgradeDeltaDelegate(before, after));
        }
        else
        {
            // Each lambda re-reads spreadsheet whenever the line is drawn, so the text follows
            // later changes.
            addContentLine(Priralin.UIText.Get("damage_per_second"), () => spreadsheet.damagePerSecond.ToString("0.00"));
            if (CalcDamagePerSecondBonus() > 0)
            {
                addContentLine(Priralin.UIText.Get("damage_bonus"), () => "#FFFF00FF+" + CalcDamagePerSecondBonus().ToString("0.00"));
                addContentLine(Priralin.UIText.Get("damage_total"), () => "#55FF55FF+" + spreadsheet.damagePerSecond.ToString("0.00"));
            }
            
            addContentLine(null, null, true);
            addContentLine(Priralin.UIText.Get("attack_range"), () => spreadsheet.attackRange.ToString());
        }
    }
}
