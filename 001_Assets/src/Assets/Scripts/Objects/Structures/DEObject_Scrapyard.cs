/*
 * A 5×5 unit-producing structure with type id "scrapyard" and spreadsheet "Structure_Scrapyard";
 * all behaviour is inherited.
 */
using UnityEngine;
using Priralin;

public class DEObject_Scrapyard : DEObject_UnitProducer
{
	public DEObject_Scrapyard()
	{
		shape = new FShape_Rect(gridArea);
	}

	public override Vector2 gridArea { get{ return new Vector2(5, 5); } }
	public override string objectTypeId { get{ return "scrapyard"; } }
	public override string spreadsheetName { get{ return "Structure_Scrapyard"; } }
}
