/*
 * A one-tile, navigable, untargetable road structure whose connected network is found by a flood
 * fill over its four grid neighbours in the navigation grid. Before each walk, the visited flag is
 * cleared on every road in the world. Network size is the count of connected roads, and
 * ComputeNetworkPower sums their levels. ComputeNetworkPowerAndSize reduces power to 1 or 0,
 * depending on whether any road touches a Mansion tile. Moving or upgrading a road invalidates the
 * world's network power caches.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class DEObject_Road : DEObject_Structure
{
	public const int minimumNetworkSize = 0; //starting with 0 min roads to expedite tutorial
	#region VectorShorthand
	private static Vector2 _vLeft = new Vector2(-1, 0);
	private static Vector2 _vRight = new Vector2(1, 0);
	/// <summary>
	/// Up is negative y on the map grid, and down is positive.
	/// </summary>
	private static Vector2 _vUp = new Vector2(0, -1);
	private static Vector2 _vDown = new Vector2(0, 1);
	public static Vector2 vLeft { get { return _vLeft; } }
	public static Vector2 vRight { get { return _vRight; } }
	public static Vector2 vUp { get { return _vUp; } }
	public static Vector2 vDown { get { return _vDown; } }
	#endregion

	/// <summary>
	/// Visited marker for the flood fill; it is only valid right after FindNetworkNodes_EntryPoint
	/// resets it.
	/// </summary>
	private bool addedToNetworkList = false;
	public int ownerId = -1;

	public DEObject_Road()
	{
		shape = new FShape_Rect(gridArea);
	}

	public override Vector2 gridArea
	{
		get { return Vector2.one; }
	}
	public override string objectTypeId
	{
		get { return "connection"; }
	}
	public override string spreadsheetName
	{
		get { return "Structure_Road"; }
	}
	public override bool isNavigable
	{
		get { return true; }
	}
	public override bool isTargetable
	{
		get {return false;}
	}
	public override bool allowBuildMultiple
	{
		get { return true; }
	}

	public int ComputeNetworkSize()
	{
		// Each call resets every road and walks the whole network again, so its cost grows with
		// the world's object count.
		var nodes = FindNetworkNodes_EntryPoint(new List<DEObject_Road>());
		return nodes.Count;
	}

	public int ComputeNetworkPower()
	{
		int result = 0;
		var nodes = FindNetworkNodes_EntryPoint(new List<DEObject_Road>());
		for (int i=0; i<nodes.Count; ++i)
		{
			DEObject_Road thisNode = nodes[i];
			result += thisNode.level;
		}
		return result;
	}

	public void ComputeNetworkPowerAndSize(out int power, out int size)
	{
		bool connectedToHighCommand = false;
		power = 0;
		var nodes = FindNetworkNodes_EntryPoint(new List<DEObject_Road>());
		for (int i=0; i<nodes.Count; ++i)
		{
			DEObject_Road thisNode = nodes[i];
			power += thisNode.level;
			// The loop stops at the first road beside a Mansion, but size still counts every node.
			// For example, five roads with the third touching a Mansion give size 5 and power 1.
			if (
				HasHighCommand(thisNode.position2D+vLeft)
				||
				HasHighCommand(thisNode.position2D+vUp)
				||
				HasHighCommand(thisNode.position2D+vRight)
				||
				HasHighCommand(thisNode.position2D+vDown)
			    )
			{
				connectedToHighCommand = true;
				break;
			}
		}
		size = nodes.Count;
		if (!connectedToHighCommand)
			power = 0;
		else
			power = 1;
	}

	bool HasHighCommand(Vector2 position)
	{
		int index = Map.PositionToTileIndex(position);
		// Tile indices outside 0..2499 are treated as holding no Mansion.
		if (index >= 0 && index < 2500)
		{
			return world.navigationGrid[index] as DEObject_Mansion != null;
		}
		return false;
	}

	List<DEObject_Road> FindNetworkNodes_EntryPoint(List<DEObject_Road> networkNodes)
	{
		//Reset all nodes in the world before finding our network nodes.
		//This avoids network-traversal recursion where we have to work around already-visited nodes.
		for (int i=0; i<world.ObjectCount(); ++i)
		{
			DEObject_Road road = world.GetObjectByIndex(i) as DEObject_Road;
			if (road != null)
				road.addedToNetworkList = false;
		}
		
		return _FindNetworkNodes(networkNodes);
	}

	List<DEObject_Road> _FindNetworkNodes(List<DEObject_Road> networkNodes)
	{
		//Check if we've already been visited
		if (addedToNetworkList)
			return networkNodes;

		networkNodes.Add(this);
		addedToNetworkList = true;
		FindNetworkNodesAtPosition(networkNodes, position2D + vRight);
		FindNetworkNodesAtPosition(networkNodes, position2D + vLeft);
		FindNetworkNodesAtPosition(networkNodes, position2D + vUp);
		FindNetworkNodesAtPosition(networkNodes, position2D + vDown);
		return networkNodes;
	}

	void FindNetworkNodesAtPosition(List<DEObject_Road> networkNodes, Vector2 position)
	{
		int gridIndex = Map.PositionToTileIndex(position);
		if (gridIndex > 0 && gridIndex < world.navigationGrid.Length)
		{
			DEObject_Road road = world.navigationGrid[gridIndex] as DEObject_Road;
			if (road != null)
			{
				road._FindNetworkNodes(networkNodes);
			}
		}	
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		// Size is passed as a delegate and recomputed each time the line is read, whereas power is
		// computed once here.
		addContentLine(UIText.Get("network_size"), delegate(){	return ComputeNetworkSize().ToString();	}, false);
		int power = ComputeNetworkPower();
		if (forUpgrade)
		{
			// The upgrade preview shows network power rising by exactly one.
			addContentLine(UIText.Get("network_power"), UpgradeDeltaDelegate(power, power+1), false);
		}
		else
		{
			addContentLine(UIText.Get("network_power"), () => "#FFFF00FF" + power, false);
		}
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		string cmdId = message.GetString("id");
		if (cmdId == "moveStructure")
		{
			// Caches are invalidated only when the base class accepted the move.
			if (base.ProcessMessage(message))
			{
				world.InvalidateNetworkPowerCaches();
				return true;
			}
			return false;
		}
		return base.ProcessMessage(message);
	}

	protected override void FinishUpgrade()
	{
		base.FinishUpgrade();
		world.InvalidateNetworkPowerCaches();
	}

	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		data.SetInt("ownerId", ownerId);
		return data;
	}
	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
			return false;
		ownerId = data.GetInt("ownerId", -1);
		return true;
	}

	public override void Update()
	{
		// Clears _upgrading every tick. A removed road is still rendered but skips the navigation
		// grid and network updates.
		CreateRenderObject();
		_upgrading = false;
		if (_markedAsRemoved)
			return;
		UpdateNavigationGrid(true);
		UpdateNetworkConnection();
		if (recoveringHitpoints)
		{
			Update_RecoverHitpoints();
		}
	}

	/// <summary>
	/// A road reports no power of its own.
	/// </summary>
	public override int ComputePower()
	{
		return 0;
	}

}
