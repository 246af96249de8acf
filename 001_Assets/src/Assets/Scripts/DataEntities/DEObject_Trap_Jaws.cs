/*
 * Runs the jaws trap: a sound plays when it becomes visible, and activation runs the base trap
 * logic, then hits each non-friendly unit inside a circle sized by the spreadsheet attack range.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Defines the jaws trap
/// </summary>
public class DEObject_Trap_Jaws : DEObject_Trap
{
    public DEObject_Trap_Jaws()
    {
    }

	public override string objectTypeId { get { return "trap_jaws"; } }
	public override string spreadsheetName { get { return "Structure_TrapJaws"; } }

    protected override void OnBecameVisible()
    {
        AudioManager.Play("game_jaws_becamevisible", this);
    }

    public override void Activate()
    {
        base.Activate();

        AudioManager.Play("game_jaws_close", this);

        // See which enemy units are within attack range        
        List<DEObject_Unit> enemies = world.GetObjectsInArea<DEObject_Unit>(new FShape_Circle(this.position2D, spreadsheet.attackRange), false);
        // A null list from the area query counts as no units; each enemy hit gets the trap-to-unit
        // offset as its direction.
        for (int i = 0; enemies != null && i < enemies.Count; i++)
        {
            if (enemies[i].friendly)
            {
                continue;
            }

            // Damage them            
            enemies[i].TakeHit(
                CalcDamagePerAttack(),
                (enemies[i].position2D - this.position2D),
                this,
                false
            );
        }

    }
}
