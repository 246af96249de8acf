/*
 * Defines the cannon defensive structure: a 3 by 3 footprint, its type id, spreadsheet name and
 * firing sound, with shooting inherited from its base class.
 */
using UnityEngine;

public class DEObject_Cannon : DEObject_ShootingDefensiveStructure
{
	public DEObject_Cannon()
	{
		shape = new FShape_Rect(new Vector2(3,3));
	}
	
	public override Vector2 gridArea {
		get {
			return new Vector2(3,3);
		}
	}

	public override string objectTypeId {
		get {
			return "cannon";
		}
	}

	public override string spreadsheetName {
		get {
			return "Structure_Cannon";
		}
	}
	
	protected override string shootAudioId {
		get {
			return "game_cannon_fire";
		}
	}
}
