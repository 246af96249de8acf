/*
 * Walks a jailed unit to a random spot inside the world's first prison, then switches to Jailed;
 * with no prison it falls back to Idle. OnStart picks the offset once and sets the move animation,
 * and each Update steps by movementPerCycle toward the prison position plus that offset.
 */
using Priralin;
using UnityEngine;

public class UnitState_JailedMove : UnitState
{
    public const int UnitStateId = StateId.JailedMove;
    private Vector2 targetOffset = Vector2.zero;

    /// <summary>
    /// Queried from the world on every access, so a prison that disappears mid-walk sends the next
    /// Update to Idle.
    /// </summary>
    private DEObject_Prison prison { get {
            return owner.world.RetrieveFirst<DEObject_Prison>();
        } }

    public UnitState_JailedMove( DEObject_Unit owner ) : base( owner ) {
    }

    public override void OnStart( int previousState )
    {
        SelectTargetPosition();
        if( prison != null ) {
            Vector2 vecToTarget = prison.position2D + targetOffset - owner.position2D;
            owner.animPlayer.SetAnim( "move", vecToTarget );
        }
    }

    private void SelectTargetPosition()
    {
        if( prison != null ) {
            //Random position inside the prison, but "physically distinguisable"
            Vector2 size, halfSize;
            Vector2 vecToTarget;
            // Each axis is -1 + 2 × random.next, then shifted by (0.5, 0.5) from level 7 up or by
            // (0, 0.5) below it; draws of 0.5 at level 7 give (0.5, 0.5). The loop redraws until
            // the spot is at least 0.5 away from the unit.
            do {
                size = new Vector2( 2, 2 );
                halfSize = new Vector2( size.x * prison.world.random.next, size.y * prison.world.random.next );
                targetOffset = -size * 0.5f + halfSize
                    + new Vector2( prison.level < 7 ? 0.0f : 0.5f, 0.5f );

                vecToTarget = prison.position2D + targetOffset - owner.position2D;
            }
            while( vecToTarget.magnitude < 0.5f );
        }
    }
    public override void Update()
    {
        base.Update();

        if(  prison != null ) {
            Vector2 vecToTarget = prison.position2D + targetOffset - owner.position2D;

            if( vecToTarget.sqrMagnitude <= owner.spreadsheet.movementPerCycle * 1.1f ) {
                SetState( StateId.Jailed );
                return;
            }

            vecToTarget = DEMath.MakeLength( vecToTarget, owner.spreadsheet.movementPerCycle );
            owner.SetPosition( owner.position2D + vecToTarget );
        }
        else {
            SetState( StateId.Idle );
        }
    }
}
