/*
 * Defines a machine gun: a 3 by 3 shooting defensive structure with its own type id and
 * spreadsheet row. It also overrides the sound id played when it fires.
 */
using UnityEngine;

public class DEObject_MachineGun : DEObject_ShootingDefensiveStructure
{
    public DEObject_MachineGun()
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
            return "machinegun";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_MachineGun";
        }
    }

    /// <summary>
    /// Replaces the base class's fire sound id for this turret.
    /// </summary>
    protected override string shootAudioId
    {
        get
        {
            return "game_machine_gun_fire"; 
        }
    }
}
