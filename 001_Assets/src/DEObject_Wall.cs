/*
 * Defines a one-tile wall structure that may be built many times and whose power equals its level.
 */
using UnityEngine;

public class DEObject_Wall : DEObject_Structure
{
	public DEObject_Wall()
	{
		// The rectangle takes its fixed one-by-one size from gridArea.
		shape = new FShape_Rect(gridArea);
	}

	//META{"gridArea":[1.0,1.0]}
	public override Vector2 gridArea
	{
		get { return Vector2.one; }
	}

	//META{"objectTypeId":"wall"}
	public override string objectTypeId
	{
		get { return "wall"; }
	}

	//META{"spreadsheetName":"Structure_Wall"}
	public override string spreadsheetName
	{
		get { return "Structure_Wall"; }
	}

	//META{"allowBuildMultiple":true}
	public override bool allowBuildMultiple
	{
		get { return true; }
	}

	public override int ComputePower()
	{
		return this.level;
	}


}
