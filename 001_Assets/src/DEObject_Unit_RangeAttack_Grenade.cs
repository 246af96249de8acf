/*
 * Throws grenades at the target and cycles each throw through nine fixed offsets of 0.25, so
 * successive grenades land around the target rather than on one point.
 */
using UnityEngine;

public abstract class DEObject_Unit_RangeAttack_Grenade : DEObject_Unit_RangeAttack
{
	///This must match the number of cases in nextPositionVariation, below.
	private const int totalPositionVariations = 9;
	private int variationIndex = 0;

	protected DEObject_Unit_RangeAttack_Grenade()
	{
	}

	private Vector2 nextPositionVariation
	{
		get {
			// The index moves forward before it is read, so the first throw uses case 1, (0.25,
			// 0.25), and case 0 comes ninth.
			variationIndex++;
			variationIndex = variationIndex % totalPositionVariations;
			float p = 0.25f;
			///This number must match totalPositionVariations above!
			switch(variationIndex) {
			case 0:
				return new Vector2(p, 0.0f);
			case 1:
				return new Vector2(p, p);
			case 2:
				return new Vector2(p, -p);
			case 3:
				return new Vector2(-p, 0.0f);
			case 4:
				return new Vector2(-p, p);
			case 5:
				return new Vector2(-p, -p);
			case 6:
				return new Vector2(0.0f, 0.0f);
			case 7:
				return new Vector2(0.0f, p);
			case 8:
			default:
				return new Vector2(0.0f, -p);
			}
		}
	}

	public override void DoFire ()
	{
		///Launch a grenade.
		DEObject_Projectile_Grenade p = new DEObject_Projectile_Grenade();
		p.owner = this;
		// Launched from 0.25 above the thrower on z; the damage is copied at fire time, and the
		// attacking-faction flag is the reverse of friendly.
		p.initialPosition = position3D + new Vector3(0f, 0f, 0.25f);
		p.targetPosition = targetObject.position2D + nextPositionVariation;
		p.damageCaused = spreadsheet.damagePerAttack;
		p.isFromAttackingFaction = !friendly;
		world.AddObject(p);
	}
}
