using UnityEngine;


/// <summary>
/// Defines a structure which can be used to block roads.
/// </summary>
public class DEObject_RoadBlock : DEObject_Trap
{
    public DEObject_RoadBlock()
    {

    }

	public override string objectTypeId { get { return "road_block"; } }
	public override string spreadsheetName { get { return "Structure_RoadBlock"; } }

    public override void Activate()
    {
        base.Activate();               
    }

    protected override void OnBecameVisible()
    {
    }
}
