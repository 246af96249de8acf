/*
 * Sprite render object whose barrel image is handled by BarreledDefensiveStructureVisuals without
 * an alpha gradient. The base update runs first, and the projectile origin is taken from the
 * barrel.
 */
using UnityEngine;
using Priralin;

public class RenderObject_DefensiveStructureBarrel : RenderObject_Sprite
{	
	BarreledDefensiveStructureVisuals visuals;
	
	public RenderObject_DefensiveStructureBarrel(DEObject_ShootingDefensiveStructure obj) : 
		base(obj, "transparent_pixel", -.1f)
	{
		visuals = new BarreledDefensiveStructureVisuals(obj, false);
	}

	public override void Update()
	{
		base.Update();

		visuals.Update(this);
	}

	public override Vector3 GetProjectileOrigin()
	{
		return visuals.GetProjectileOrigin();
	}
}
