/*
 * Defensive structure render object that adds a barrel through BarreledDefensiveStructureVisuals
 * with an alpha gradient, updated after the base, and fires from the barrel's point.
 */
using UnityEngine;
using Priralin;

public class RenderObject_DefensiveStructure_WithBarrel : RenderObject_DefensiveStructure
{	
	BarreledDefensiveStructureVisuals visuals;
	
	public RenderObject_DefensiveStructure_WithBarrel(DEObject_ShootingDefensiveStructure obj) : 
		base(obj)
	{
		visuals = new BarreledDefensiveStructureVisuals(obj, true);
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
