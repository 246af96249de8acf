/*
 * Defines a law office: a unit producer with a 3 by 3 footprint that reports itself as not
 * targetable, named by its type id and its spreadsheet row.
 */
using UnityEngine;

public class DEObject_LawOffice : DEObject_UnitProducer
{
    public DEObject_LawOffice()
    {
        // The shape is built from gridArea, so the shape and the footprint cannot differ in size.
        shape = new FShape_Rect(gridArea);
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get
        {
            return "lawOffice";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_LawOffice";
        }
    }

    public override bool isTargetable
    {
        get
        {
            return false;
        }
    }
}
