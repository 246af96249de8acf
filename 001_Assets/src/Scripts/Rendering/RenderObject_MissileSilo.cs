/*
 * Outside battle mode, a missile silo gets a progress bar, a time display and a red range ring.
 * The ring's radius is the attack range of the first housed unit, or 0 with none.
 */
using UnityEngine;

public class RenderObject_MissileSilo : RenderObject_DefensiveStructure
{
	public RenderObject_MissileSilo(DEObject_MissileSilo obj) : base(obj)
	{
		if (!obj.world.battleMode)
		{
			this.AddChild(new RenderObject_ProgressBar_MissileSilo(obj));
			this.AddChild(new RenderObject_TimeDisplay_MissileSilo(obj));
			this.AddChild(new RenderObject_StructureRange(obj, delegate
			{
				if (obj != null && obj.housedUnits.Size() > 0 && obj.housedUnits.GetAt(0) != null)
				{
					// The unit object is created on demand so its spreadsheet can supply the
					// range, and it is stored so later calls reuse it.
					if (obj.housedUnits.GetAt(0).obj == null)
					{
						obj.housedUnits.GetAt(0).obj = obj.housedUnits.GetAt(0).InstantiateAsUnit();
					}
					return obj.housedUnits.GetAt(0).obj.spreadsheet.attackRange;
				}
				return 0f;
			}, Color.red));
		}
	}
}
