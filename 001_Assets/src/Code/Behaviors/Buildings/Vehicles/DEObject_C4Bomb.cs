/*
 * A short-lived bomb that counts its timer down by one game frame per Update, explodes once, then
 * removes itself on a later Update. It is neither targetable nor saved with game state. When it
 * detonates, it returns its owner unit to Idle unless that unit is dying.
 */
using UnityEngine;

public class DEObject_C4Bomb : DEObject
{
	public bool exploded = false;
	public DEObject_Unit_DemExp owner = null;
	public int damageCaused = 1;
	public float timer = 2f;
	public bool isFromAttackingFaction = true;
	
	public DEObject_C4Bomb() {
		shape = new FShape_Rect(Vector2.one * 0.1f);
		hitPoints = 100;
		timer = 2f;
		level = 1;
	}
	
	public override string objectTypeId {
		get {
			return "c4bomb";
		}
	}
	
	public override string spreadsheetName {
		get {
			return null;
		}
	}
	
	public override bool isSavedWithGameState {
		get {
			return false;
		}
	}	
	
	public override bool isTargetable {
		get {
			return false;
		}
	}

	public override FShape_Rect outerBounds {
		get {
			return shape as FShape_Rect;
		}
	}

	public override void AlignToGrid()
	{
	}

	public override void Update()
	{
		base.Update();
		timer -= DE.gameFrameLength;
		if(timer <= 0) {
			if(!exploded) {
				// Attacking-faction bombs add Damage to ShrinkRadius; other bombs add
				// HarmFriendlies instead.
				DEExplosion.Create(world, (Vector3)position2D, damageCaused, 1.5f, "Effects/C4BombExplode", "game_c4_bomb_explode", true, FRAction.ShrinkRadius | (isFromAttackingFaction ? FRAction.Damage : FRAction.HarmFriendlies), owner, true, true, true);
				RenderObjectManager.CameraShakeEffect();
				exploded = true;
				// A new 0.1 second countdown delays RemoveFromWorld until after the explosion has
				// been created.
				timer = 0.1f;
				if(owner != null && owner.stateMachine.currentStateId != UnitStateMachine.Die) {
					owner.stateMachine.SetState(UnitStateMachine.Idle);
				}
			} else {
				RemoveFromWorld();
			}
		}
	}
}
