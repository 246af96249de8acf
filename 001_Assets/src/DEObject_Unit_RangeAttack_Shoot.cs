/// <summary>
/// Fires a factory-made projectile at its target, using the spreadsheet projectile type, or
/// "projectile_shot" when none is set.
/// </summary>
public abstract class DEObject_Unit_RangeAttack_Shoot : DEObject_Unit_RangeAttack
{
	protected DEObject_Unit_RangeAttack_Shoot ()
	{
	}

	public override void DoFire()
	{
		string projectileId = spreadsheet.projectileTypeId;
		if (projectileId == null) {
			projectileId = "projectile_shot";
		}
		DEObjectFactory.CreateProjectile(
			projectileId, 
			this, 
			targetObject,
			!friendly);
	}
}
