/*
 * A 3x3 unit-storage building that can host parties and cannot be targeted. Outside battle, or
 * when the attacker forces defending units out, each Update restores its housed units. It also
 * answers housing questions for the whole world. It sums used and total space over every house,
 * and it decides whether this house should take a unit of a given size. When this house has too
 * little room, it falls back to the house with the most free space.
 */
using UnityEngine;
using Priralin;

public class DEObject_House : DEObject_UnitStorage
{
    public DEObject_House()
    {
        shape = new FShape_Rect(new Vector2(3, 3));
    }

    public override bool isTargetable
    {
        get
        {
            return false; // houses can't be targeted (attacked)
        }
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get
        {
            return "house";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_House";
        }
    }

    public override bool canThrowParty
    {
        get
        {
            return true;
        }
    }

    public override string partyPrefabName
    {
        get
        {
            return "Party_House";
        }
    }

    public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade);

        if (!forUpgrade)
        {
            int usedHousingSpace;
            int maxHousingSpace;
            // The totals are computed once, when the grid is populated. The delegate captures
            // these locals, so the row does not change until the grid is rebuilt.
            CalcGlobalHousingSpace(out usedHousingSpace, out maxHousingSpace);
            addContentLine(UIText.Get("housing_space_world"), ()=>{
                return usedHousingSpace+" / "+maxHousingSpace;
            }, false);
        }
    }

    public override void Update()
    {
        base.Update();

        if (!world.battleMode || (world.attacker != null && world.attacker.forceLeaveDefendingUnits))
        {
            RestoreUnits();
        }
    }
        
    public void CalcGlobalHousingSpace(out int used, out int total)
    {
        used = 0;
        total = 0;

        DEObject_House[] houses = world.GetObjects<DEObject_House>(null);
        // A null array and null entries are skipped, so both totals stay at 0 when there are no
        // houses.
        for (int i = 0; houses != null && i < houses.Length; i++)
        {
            DEObject_House house = houses[i];
            if (house != null)
            {
                used+= house.usedHousingSpace;
                total+= house.CalcHousingSpace();
            }
        }
    }

    public override Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit)
    {
        // Housed units idle closer together while a party is going on.
        float houseUnitsSpreadOut = isThereAPartyGoingOn ? 2.0f : 7.5f;
        Vector2 relativeIdlePos;
        do
        {
            Vector2 pos = new Vector2(world.random.next, world.random.next);
            // Maps each random component onto -spread..+spread around the house. A component of 0
            // gives -spread and 1 gives +spread, so with spread 7.5 a value of 0.5 gives 0.
            relativeIdlePos = -Vector2.one*houseUnitsSpreadOut + pos*houseUnitsSpreadOut*2;
        }
        // Draws again until the offset lands on a walkable point inside the buildable bounds.
        while(!world.IsWalkable(position2D+relativeIdlePos) ||
            !Map.IsWithinBuildableBounds(position2D + relativeIdlePos));

        return relativeIdlePos;
    }

    private static int CalcWorldHousingSpaceLeft(DEGameState gameState)
    {
        if (gameState != null)
        {
            // Subtracts the world's used housing space from its maximum. Returns 0 when there is
            // no game state.
            int worldMaxHousingspace = gameState.CalcHousingSpace(true, true);
            int usedWorldHousingSpace = gameState.CalcHousingSpace(false, true);
            return worldMaxHousingspace - usedWorldHousingSpace;
        }
        return 0;
    }

    public bool CanHouseUnitUsingWorldHousingSpace(int housingSpaceRequired)
    {
        // The first check is that the whole world must have room for the unit.
        int worldHousingSpaceLeft = CalcWorldHousingSpaceLeft(world);
        if (worldHousingSpaceLeft < housingSpaceRequired)
        {
            return false;
        }
        else
        {
            int housingSpaceLeft = GetHousingSpaceLeft();
            // This house can fit the unit on its own.
            if (housingSpaceLeft >= housingSpaceRequired)
            {
                return true;
            }
            else
            {
                if (housingSpaceLeft <= 0 || worldHousingSpaceLeft < housingSpaceRequired)
                {
                    return false;
                }
                else
                {
                    DEObject_House houseWithLeastHousingSpace = null;
                    // Finds the house with the largest GetHousingSpaceLeft. Because the comparison
                    // is strict, the earliest such house is kept when there is a tie.
                    for (int i = 0; i < world.ObjectCount(); i++)
                    {
                        DEObject_House house = world.GetObjectByIndex(i) as DEObject_House;
                        if (house != null)
                        {
                            if (houseWithLeastHousingSpace == null || houseWithLeastHousingSpace.GetHousingSpaceLeft() < house.GetHousingSpaceLeft())
                            {
                                houseWithLeastHousingSpace = house;
                            }
                        }
                    }

                    // Only that house accepts the unit. For example, a unit needs 5, this house
                    // has 3 left and another has 2. This house has the most left, so it returns
                    // true even though the unit does not fit in it.
                    if (houseWithLeastHousingSpace == null || houseWithLeastHousingSpace != this)
                    {
                        return false;
                    }
                    else
                    {
                        return true; // NOTE that ideally we would return a value that lets the code decide whether 
                        		// to house the unit here where one unit will not fit in the space left, or somewhere
                        		// else where a bigger space is available.
                    }
                }
            }
        }
    }
}
