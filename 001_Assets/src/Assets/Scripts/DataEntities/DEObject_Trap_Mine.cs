/*
 * Mine trap. When the base trap logic activates it, it sets off an explosion at its position using
 * CalcDamagePerAttack and shakes the camera. It plays a sound when it first spots an enemy.
 */
using UnityEngine;


/// <summary>
/// Defines the mine trap
/// </summary>
public class DEObject_Trap_Mine : DEObject_Trap
{
    public DEObject_Trap_Mine()
    {
    }

	public override string objectTypeId { get { return "trap_mine"; } }
	public override string spreadsheetName { get { return "Structure_TrapMine"; } }

    public override void Activate()
    {        
        base.Activate();

        DEExplosion.Create(world, position3D, CalcDamagePerAttack(), 2.5f, "Effects/MineExplosion", "game_mine_explode", true, DEExplosion.FLAG_DAMAGE_ATTACKING_UNITS, this, false, true, true);
        
        RenderObjectManager.CameraShakeEffect();
    }

    protected override void OnBecameVisible()
    {
        AudioManager.Play("game_mine_becamevisible", this);
    }
}
