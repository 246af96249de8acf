/*
 * Defines a guard tower: a shooting defensive structure with a 3 by 3 footprint, named by its type
 * id and its spreadsheet row.
 */
using UnityEngine;

public class DEObject_GuardTower : DEObject_ShootingDefensiveStructure
{
    public DEObject_GuardTower()
    {
        shape = new FShape_Rect(new Vector2(3, 3));
    }

    public override Vector2 gridArea
    {
        get
        {
            return new Vector2(3, 3);
        }
    }

    public override string objectTypeId
    {
        get
        {
            return "guardtower";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_GuardTower";
        }
    }
}
