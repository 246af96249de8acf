/*
 * Draws a shooting defensive structure with a range ring and a barrel child. The barrel is rebuilt
 * whenever the structure's level changes, and projectiles start from the barrel when one exists.
 */
using UnityEngine;

public class RenderObject_GuardTower : RenderObject_Structure
{
	/// <summary>
	/// This is the level the current barrel was built for; -1 means no barrel has been built yet.
	/// </summary>
	private int currentLevel = -1;

	public RenderObject_GuardTower(DEObject_ShootingDefensiveStructure obj) : base(obj)
	{
		this.AddChild(new RenderObject_StructureRange(obj, null));
	}

	public override void Update()
	{
		base.Update();
		if (this.deObject != null && this.currentLevel != this.deObject.level)
		{
			// The old barrel is removed first so only one remains, since GetProjectileOrigin reads
			// the first barrel child.
			this.RemoveFirst<RenderObject_DefensiveStructureBarrel>();
			this.AddChild(new RenderObject_DefensiveStructureBarrel(this.deObject as DEObject_ShootingDefensiveStructure));
			this.currentLevel = this.deObject.level;
		}
	}

	public override Vector3 GetProjectileOrigin()
	{
		RenderObject_DefensiveStructureBarrel firstChild = this.GetFirstChild<RenderObject_DefensiveStructureBarrel>();
		if (firstChild != null)
		{
			return firstChild.GetProjectileOrigin();
		}
		return base.GetProjectileOrigin();
	}
}
