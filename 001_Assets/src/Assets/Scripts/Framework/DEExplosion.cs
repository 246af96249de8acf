/*
 * Applies an explosion's damage to each structure and unit in the world, then plays its sound and
 * spawns its visual effect once. The two shorter overloads forward to the full one with all three
 * target flags set, so only the full overload can exclude a group of targets. Each target is
 * reached through its shape's closest point, so a large structure is hit when its edge lies inside
 * the radius.
 */
using UnityEngine;

public class DEExplosion
{
	//Flags
	public const int FLAG_DAMAGE_DEFENDING_UNITS = 1;
	public const int FLAG_DAMAGE_ATTACKING_UNITS = 2;
	public const int FLAG_DAMAGE_DEFENDING_BUILDINGS = 4;
	
	public static void Create(DEGameState world, Vector3 explosionPosition, float damage, float explosionRadius, string prefabEffect, string audioEffect, bool damageAttackingUnits, DEObject attacker, bool knockback)
	{
		Create(world, explosionPosition, damage, explosionRadius, prefabEffect, audioEffect, damageAttackingUnits, FLAG_DAMAGE_DEFENDING_UNITS|FLAG_DAMAGE_ATTACKING_UNITS|FLAG_DAMAGE_DEFENDING_BUILDINGS, attacker, true, knockback, true);
	}
	
	public static void Create(DEGameState world, Vector3 explosionPosition, float damage, float explosionRadius, string prefabEffect, string audioEffect, bool damageAttackingUnits, DEObject attacker, bool decayWithDistance, bool knockback)
	{
		Create(world, explosionPosition, damage, explosionRadius, prefabEffect, audioEffect, damageAttackingUnits, FLAG_DAMAGE_DEFENDING_UNITS | FLAG_DAMAGE_ATTACKING_UNITS | FLAG_DAMAGE_DEFENDING_BUILDINGS, attacker, decayWithDistance, knockback, true);
	}

	public static void Create(DEGameState world, Vector3 explosionPosition, float damage, float explosionRadius, string prefabEffect, string audioEffect, bool damageAttackingUnits, int flags, DEObject attacker, bool decayWithDistance, bool knockback = true, bool allowTargetExplosionEffect = true)
	{
		// Units are split by their friendly flag: friendly ones count as defending units and the
		// others as attacking units.
		for (int i = 0; i < world.ObjectCount(); ++i)
		{
			DEObject o = world.GetObjectByIndex(i) as DEObject;
			
			if (o == null)
				continue;

			if (o is DEObject_Structure == false && o is DEObject_Unit == false)
				continue; 

			if (o is DEObject_Structure && ((flags & FLAG_DAMAGE_DEFENDING_BUILDINGS) == 0))
				continue;

			if (o is DEObject_Unit)
			{
				DEObject_Unit u = o as DEObject_Unit;

				if (u.friendly && ((flags & FLAG_DAMAGE_DEFENDING_UNITS) == 0))
					continue;

				if (!u.friendly && ((flags & FLAG_DAMAGE_ATTACKING_UNITS) == 0))
					continue;
			}

			// The offset from the explosion to the object's centre is passed to TakeHit as the hit
			// direction.
			Vector3 effectPosition = o.position3D - explosionPosition;
			float diffMagnitudeSquared = (o.shape.ClosestPoint((Vector2)explosionPosition) - (Vector2)explosionPosition).sqrMagnitude;
			
			if (diffMagnitudeSquared > explosionRadius * explosionRadius)
				continue;

			// Damage is full out to half the radius and scaled by 1 - d²/r² beyond it. For
			// example, with r=4 and a closest point 3 away, d²=9 gives a multiplier of
			// 1-9/16=0.4375, so 100 damage becomes 43.75.
			if (decayWithDistance && diffMagnitudeSquared > explosionRadius * explosionRadius * 0.25f)
			{
				float multiplier = DE.Clamp01(1f - diffMagnitudeSquared / (explosionRadius * explosionRadius));
				o.TakeHit(damage * multiplier, (Vector2)effectPosition, attacker, false);

				if (!allowTargetExplosionEffect)
					DisableExplodeEffectIfNecessary(o);
			}
			else
			{
				o.TakeHit(damage, (Vector2)effectPosition, attacker, false);

				if (!allowTargetExplosionEffect)
					DisableExplodeEffectIfNecessary(o);
			}

			if (knockback && o is DEObject_Unit)
				(o as DEObject_Unit).SetState(StateId.Knockback);

			// A character unit that this hit kills has a one-in-four chance of being removed at
			// once and shown as exploded limbs.
			if (o.hitPoints <= 0 && Random.value <= 0.25f && o is DEObject_Unit_Character)
			{
				(o as DEObject_Unit).RegisterKilledUnit();
				o.RemoveFromWorld();
				CreateExplodedLimbsEffect(o);
			}
		}

		if (audioEffect != null && audioEffect.Length > 0)
			AudioManager.Play(audioEffect, (Vector2)explosionPosition);
		
		if (prefabEffect != null && prefabEffect.Length > 0)
			RenderObjectManager.CreatePrefabEffect(prefabEffect, explosionPosition, 1f);
	}

	/// <summary>
	/// Only a destroyed structure has its own destroyed effect turned off; units and surviving
	/// objects are left as they are.
	/// </summary>
	private static void DisableExplodeEffectIfNecessary(DEObject o)
	{
		if (o.hitPoints <= 0)
		{
			RenderObject_Structure structureRenderObj = o.renderObject as RenderObject_Structure;

			if (structureRenderObj != null)
				structureRenderObj.allowStructureDestroyedEffect = false;
		}
	}

	public static void CreateExplodedLimbsEffect(DEObject target)
	{
		RenderObjectManager.Create3DEffect("Effects/Exploded_Character_Body", target.position3D);
		AudioManager.Play("detached_limbs", target);
	}
}
