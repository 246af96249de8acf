/*
 * Knocks a unit back after a hit. Each Update advances a timer, slides the unit along its last hit
 * direction and sets its Z to the value saved in OnStart plus a bounce height from
 * DE.BounceFunction. It returns to Idle once the timer passes 0.5, or goes to Dead once hit points
 * reach zero.
 */
using UnityEngine;

public class UnitState_Knockback : UnitState
{
    public const int UnitStateId = StateId.Knockback;
    private const float totalKnockbackTime = 0.5f;

    private float timer;
    private float initialZ;

    public UnitState_Knockback( DEObject_Unit owner ) : base( owner )
    {
    }

    public override void OnStart( int previousState )
    {
        timer = 0;
        initialZ = owner.position3D.z;

        owner.animPlayer.SetAnim( "idle" );
    }

    public override void Update()
    {
        if( owner.hitPoints <= 0 ) {
            SetState( StateId.Dead );
            return;
        }

        timer += DE.gameFrameLength;
        UpdateMoveBack();

        float z = DE.BounceFunction( timer, 0.25f, 0.7f, 0.4f, 0.4f, 0 );

        Vector2 p = owner.position2D;
        owner.SetPosition( new Vector3( p.x, p.y, initialZ + z ) );
        if( timer > totalKnockbackTime ) {
            SetState( StateId.Idle );
            return;
        }
    }

    /// <summary>
    /// Slides 1.5 × gameFrameLength per update along the normalized hit direction, but only when
    /// both the current spot and the next spot are walkable; a near-zero hit direction means no
    /// slide.
    /// </summary>
    private void UpdateMoveBack()
    {
        if( owner.lastHitDirection.sqrMagnitude < 0.001f ) {
            return;
        }

        if( !owner.world.IsWalkable( owner.position2D ) ) {
            return;//Don't move if we're currently on a non-walkable spot
        }

        Vector2 v = owner.lastHitDirection.normalized;
        v = v * 1.5f * DE.gameFrameLength;

        Vector2 newPos = owner.position2D + v;
        if( owner.world.IsWalkable( newPos ) ) {
            owner.SetPosition( newPos );
        }
    }
}
