/*
 * Defines a hutch: a unit storage structure that cannot be attacked and spawns its own builder.
 * Every few dozen updates, Update asks WorldNeedsBuilder whether some upgrading structure has no
 * builder assigned. If one is needed and this hutch has none yet, Update creates a builder at the
 * hutch's position, links it back to the hutch, adds it to the world and updates it once. Each
 * hutch keeps at most one builder in the builder field.
 */
using UnityEngine;

public class DEObject_Hutch : DEObject_UnitStorage
{
    public DEObject_Unit_NPC_Builder builder;
    /// <summary>
    /// Reused buffer passed back into GetObjects on every check.
    /// </summary>
    private DEObject_Unit_NPC_Builder[] wnb_allBuilders;
    /// <summary>
    /// Starts above the threshold of 30, so the first Update runs the builder check at once.
    /// </summary>
    private int worldNeedsBuilderCounter = 1000;
       
    public DEObject_Hutch()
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
            return "hutch";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_Hutch";
        }
    }

    public override void Update()
    {
        base.Update();

        if (worldNeedsBuilderCounter++ >= 30)
        {
            if (builder == null && WorldNeedsBuilder())
            {
                builder = new DEObject_Unit_NPC_Builder();
                builder.SetPosition(position2D);
                builder.house = this;
                world.AddObject(builder);
                builder.Update();
            }

            // Resetting to id%5 staggers hutches. With id 7 the counter restarts at 2, so the next
            // check comes on the 29th update.
            worldNeedsBuilderCounter = id%5;
        }
    }

    private bool WorldNeedsBuilder()
    {
        // in battle, builders are only created during the first few updates
        if (world.battleMode && world.updateCount > 3)
        {
            return false;
        }

        // Each entry is compared with every upgrading structure below.
        wnb_allBuilders = world.GetObjects<DEObject_Unit_NPC_Builder>(wnb_allBuilders, 4);
        for (int i = 0; i < world.ObjectCount(); i++)
        {
            DEObject_Structure structure = world.GetObjectByIndex(i) as DEObject_Structure;
            if (structure != null)
            {
                if (structure.upgrading)
                {
                    bool someBuilderNearby = false;
                    for (int j = 0; j < wnb_allBuilders.Length; j++)
                    {
                        DEObject_Unit_NPC_Builder builder = wnb_allBuilders[j];
                        // The first null entry ends the scan, so empty trailing slots are skipped.
                        if (builder == null) break;
                        // A structure counts as covered only if some builder's targetObject is
                        // that structure.
                        if (builder.targetObject == structure)
                        {
                            someBuilderNearby = true;
                            break;
                        }
                    }

                    // One uncovered upgrading structure is enough to return true. Later structures
                    // are not examined.
                    if (!someBuilderNearby)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
