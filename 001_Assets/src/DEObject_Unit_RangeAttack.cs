/*
 * Base for ranged characters: DoFire does nothing until a subclass overrides it, and the info grid
 * gains an attack range line. The upgrade view reads the next level's range by raising level by
 * one and then restoring it.
 */
using Priralin;

public abstract class DEObject_Unit_RangeAttack : DEObject_Unit_Character
{
	protected DEObject_Unit_RangeAttack ()
	{
	}

	public virtual void DoFire()
	{
		
	}

	public override void PopulateInfoGrid (DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		base.PopulateInfoGrid (addContentLine, forUpgrade);
		if (forUpgrade) {
			float prevRange= spreadsheet.attackRange;
			level += 1;
			float nextRange = spreadsheet.attackRange;
			level -= 1;
			// The range line is left out only when both ranges are zero or less.
			if (prevRange > 0 || nextRange > 0) {
				addContentLine (UIText.Get ("attack_range"),
					UpgradeDeltaDelegate (prevRange, nextRange));
			}
		} else {
			addContentLine(UIText.Get("attack_range"), 
				delegate() {
					return spreadsheet.attackRange.ToString();
				});	
		}
		addContentLine (null, null, true);
	}
}
