/*
 * Heals the medic's target as a variant of the attack state. OnStart drops to Idle_WithDelay for a
 * target that is dead or at full health; otherwise it faces the target and plays its heal sound.
 * Update leaves for Dead, or for Idle when the target is out of range, or when at frame 0 the
 * target is gone or healed. It heals once each time a frame tagged "do" becomes current.
 */
using Priralin;
using UnityEngine;

public class UnitState_Medic_Heal : UnitState_Attack
{
	private UISprite lastFrame;
	
	public UnitState_Medic_Heal( DEObject_Unit owner ) : base( owner ) {
	}
	
	public override void OnStart( int previousState )
	{
		base.OnStart( previousState );

		if(  owner.targetObject != null ) {
			if(  owner.targetObject.IsHealthFull() || owner.targetObject.hitPoints <= 0 ) {
				SetState( StateId.Idle_WithDelay );
				return;
			}
		}

		lastFrame = null;
		owner.animPlayer.SetAnim( "attack", owner.targetObject.position2D - owner.position2D );
		
		AudioManager.Play( "healed_" + owner.targetObject.objectTypeId, owner.targetObject );
	}
	
	public override void Update()
	{
		if( owner.hitPoints <= 0 ) {
			SetState( StateId.Dead );
			return;
		}

		if( owner.animPlayer.GetCurrentFrameNumber() == 0 ) {
			if(  owner.targetObject == null || owner.targetObject.hitPoints <= 0 || owner.targetObject.IsHealthFull() ) {
				SetState( StateId.Idle );
				return;
			}
		}
		
		float range = owner.ComputeAttackRange() + 0.1f;
		Vector2 pos = owner.targetObject.shape.ClosestPoint( owner.position2D ) - owner.position2D;
		if( pos.sqrMagnitude > range * range ) {
			SetState( StateId.Idle );//No longer within attack range
			return;
		}


		UISprite currentFrame = owner.animPlayer.GetCurrentFrame();
		// Comparing with lastFrame makes each tagged frame heal only once, even if that frame
		// stays current across several updates.
		if( currentFrame != lastFrame ) {
			string tags = owner.animPlayer.GetCurrentFrame().tags;
			if( tags != null && tags.Contains( "do" ) ) {
                int value = owner.spreadsheet.healingPerCycle;
                owner.targetObject.Heal(value, owner.targetObject.position2D - owner.position2D, owner);
            }
		}

		lastFrame = currentFrame;
		owner.animPlayer.UpdateFacing( pos );
        
    }
}
