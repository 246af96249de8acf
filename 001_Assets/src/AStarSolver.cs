/*
 * Finds grid paths with A* over a fixed 50 by 50 tile array indexed as y * 50 + x, and turns them
 * into lists of Waypoint objects. The static FindWaypoints overloads take the shared solver from
 * Get, run FindPath, then hand it back with Release. FindPath reuses the instance's preallocated
 * score, parent and open/closed buffers, so every search shares them. It keeps its open list
 * sorted by f score, expands the front node, and stops on the goal, on an empty open list, or
 * after MaxIterations. FindWaypoints_Attack retries with walls allowed, and
 * RemoveUnnecessaryWaypoints and DebugRenderPath shorten or draw a finished path.
 */
using System.Collections.Generic;
using UnityEngine;

public class AStarSolver
{
	/// <summary>
	/// Single solver created on first use by Get and reused by every later search.
	/// </summary>
	static AStarSolver instance;

    const int map_width = 50;
    const int map_height = 50;

    /// <summary>
    /// Estimated total cost per tile: g_score plus the straight-line distance to the goal. This
    /// value orders the open list.
    /// </summary>
    float[] f_score = new float[map_width * map_height];
    /// <summary>
    /// Accumulated step cost from the start tile.
    /// </summary>
    float[] g_score = new float[map_width * map_height];
    /// <summary>
    /// Predecessor tile on the best known route. A value of -1 ends the chain in ReconstructPath.
    /// </summary>
    int[] cameFrom = new int[map_width * map_height];

    /// <summary>
    /// AddNode lets tiles holding these objects through even when they are not navigable, so a
    /// search can begin on or end at an occupied tile.
    /// </summary>
    DEObjectBase objectAtStartingPoint;
    DEObjectBase objectAtGoal;
    bool allowWalls;
    bool allowDiagonal = true;
    /// <summary>
    /// Once more than this many nodes have been expanded (201 with the default), FindPath stops. If
    /// partial paths are allowed, it returns the route to the best open node.
    /// </summary>
    public static int MaxIterations = 200;
    /// <summary>
    /// Per-tile flags, where 1 means the tile is in the closed or open set. openSetList holds the
    /// same open tiles in f-score order.
    /// </summary>
    byte[] closetSetBuffer = new byte[map_width * map_height];
    byte[] openSetBuffer = new byte[map_width * map_height];
    List<int> openSetList = new List<int>();
    List<int> neighborList = new List<int>();
    bool _allocated = false;

    AStarSolver()
    {
    }

    /// <summary>
    /// Creates the instance lazily and marks it allocated. If it is already allocated, it only logs
    /// an error and still returns the same instance after re-running OnAllocated.
    /// </summary>
    static AStarSolver Get()
    {
        if (instance == null)
        {
            instance = new AStarSolver();
        }

        if (instance.allocated)
        {
            Debug.LogError("AStar solver already allocated in game. Make sure it's released before calling Get()");
        }

        instance.OnAllocated();
        return instance;
    }

    /// <summary>
    /// Clears the allocated flag. Releasing a solver that is not allocated only logs a message.
    /// </summary>
    static void Release(AStarSolver solver)
    {
        if ( ! solver.allocated )
        {
            Debug.Log( "Solver was not allocated!" );
        }
        solver._allocated = false;
    }

    public bool allocated { get { return _allocated; } }

    /// <summary>
    /// Resets allowWalls to false. FindPath then overwrites it with its own argument.
    /// </summary>
    void OnAllocated()
    {
        allowWalls = false;
        _allocated = true;
    }

    /// <summary>
    /// Unvisited tiles keep g_score 0, so a first-contact score is never below it. FindPath
    /// therefore accepts first visits through the openSet flag rather than through the score
    /// comparison.
    /// </summary>
    void ResetArrays()
    {
        for (int i = 0; i < map_width * map_height; i++)
        {
            f_score[i] = 0;
            g_score[i] = 0;
            cameFrom[i] = -1;
        }
    }

    /// <summary>
    /// Splits an index into column and row. For example, 123 gives (23, 2).
    /// </summary>
    Vector2 GetPos(int nodeIndex)
    {
    	return new Vector2(nodeIndex % map_width, nodeIndex / map_width);
    }

    /// <summary>
    /// Euclidean distance between the tiles' grid positions, used as the remaining-cost estimate
    /// toward the goal.
    /// </summary>
    float Heuristic(int a, int b)
    {
    	Vector2 posA = GetPos(a);
		Vector2 posB = GetPos(b);

    	return (posA - posB).magnitude;
    }

    /// <summary>
    /// Cost of one step between adjacent tiles: the step length times a multiplier.
    /// </summary>
    float Heuristic(DEObject_Structure[] grid, int current, int neighbor)
    {
        int diffIndex = Mathf.Abs(neighbor - current);
        float mult = 1;

        if (allowWalls && grid[neighbor] is DEObject_Wall)
        {
            mult = 1.5f;
        }

        // With diagonals off, road rules replace the wall multiplier. Entering a road costs
        // 0.0001x and leaving one costs 2x. For example, an orthogonal step from road to grass
        // costs 1 * 2 = 2.
        if (allowDiagonal == false)
        {
            if (grid[neighbor] is DEObject_Road)
            {
                mult = 0.0001f;
            }
            else if (grid[current] is DEObject_Road)
            {
                mult = 2;
            }
        }

        float dist;
        // An index difference of 1 or map_width is an orthogonal step. Differences of 49 or 51 are
        // diagonals.
        if ((diffIndex == 1) || (diffIndex == map_width))
        {
            dist = 1;
        }
        else
        {
            dist = DE.SQRT2;
        }

        return dist * mult;
    }

    /// <summary>
    /// Rejecting out-of-range indices is what bounds the top and bottom rows.
    /// </summary>
    void AddNode(int node, DEObject_Structure[] grid, List<int> list)
    {
        if (node < 0 || node >= map_width * map_height)
        {
            return;
        }

        // The null test comes first, so isNavigable is only read on a non-null structure.
        if (grid[node] == null
			|| grid[node] == objectAtStartingPoint
			|| grid[node] == objectAtGoal
			|| (allowWalls && grid[node] is DEObject_Wall) 
			|| grid[node].isNavigable) 
		{
			list.Add(node);
		}
    }

    /// <summary>
    /// The column checks stop left and right moves from wrapping into the neighbouring row, and
    /// AddNode handles the vertical bounds. For example, index 50 (x 0, y 1) yields at most 51, 1,
    /// 101, 0 and 100.
    /// </summary>
    void NeighborNodes(int nodeIndex, DEObject_Structure[] grid, List<int> output)
    {
		output.Clear();

		if (nodeIndex % map_width != 0)
		{
            AddNode(nodeIndex - 1, grid, output); // Left
            if (allowDiagonal)
            {
                AddNode(nodeIndex - map_width - 1, grid, output); // Upper Left
                AddNode(nodeIndex + map_width - 1, grid, output); // Lower Left	
            }
		}
		if (nodeIndex % map_width != map_width - 1)
		{
            AddNode(nodeIndex + 1, grid, output); // Right
            if (allowDiagonal)
            {
                AddNode(nodeIndex - map_width + 1, grid, output); // Upper Right
                AddNode(nodeIndex + map_width + 1, grid, output); // Lower Right
            }
		}
        AddNode(nodeIndex - map_width, grid, output); // Up
        AddNode(nodeIndex + map_width, grid, output); // Down
    }

    /// <summary>
    /// Recurses back through cameFrom to a tile whose parent is -1 (the start). It returns the
    /// indices start-first, ending at currentNode.
    /// </summary>
    List<int> ReconstructPath( int currentNode )
    {
    	if (cameFrom[currentNode] != -1)
    	{
    		List<int> p = ReconstructPath( cameFrom[currentNode] );
    		p.Add( currentNode );
    		return p;
    	}
    	else
    	{
    		List<int> p = new List<int>();
    		p.Add(currentNode);
    		return p;
    	}
    }

    /// <summary>
    /// Fills the given array in place and returns that same array.
    /// </summary>
    byte[] InitialiseBuffer(byte[] buffer, byte value)
    {
        int length = buffer.Length;
        for (int i = 0; i < length; i++)
        {
            buffer[i] = value;
        }
        return buffer;
    }

    /// <summary>
    /// Returns tile indices from start to goal inclusive. It returns null for out-of-range indices,
    /// for an exhausted open list, or when the iteration limit is hit without partial paths.
    /// </summary>
    List<int> FindPath(DEObject_Structure[] grid, int start, int goal, bool allowWalls, bool allowPartialPaths, bool allowDiagonal)
    {
        this.allowWalls = allowWalls;
        this.allowDiagonal = allowDiagonal;
        if (start < 0 || goal < 0 ||
            start >= map_width * map_height ||
            goal >= map_width * map_height)
        {
            return null;
        }

        if (start == goal)
        {
            List<int> p = new List<int>();
            p.Add(goal);
            return p;
        }

        // Recorded so AddNode treats these two tiles as passable.
        objectAtStartingPoint = grid[start];
        objectAtGoal = grid[goal];

        ResetArrays();

        byte[] closedSet = InitialiseBuffer(closetSetBuffer, 0); //Visited
        byte[] openSet = InitialiseBuffer(openSetBuffer, 0); //ToVisit

        // openSetSorted and openSetList are the same list object, so clearing one clears the
        // other.
        List<int> openSetSorted = openSetList;
        openSetList.Clear();
        openSetSorted.Add(start);
        openSet[start] = 1;

        g_score[start] = 0;
        f_score[start] = g_score[start] + Heuristic(start, goal);

        int iterations = 0;

        while (openSetSorted.Count > 0)
        {


            // The front of the sorted list has the lowest f score, and best and current are the
            // same index.
            int best = openSetSorted[0];

            if (best == goal)
            {
                return ReconstructPath(goal);
            }

            int current = openSetSorted[0];

            openSetSorted.RemoveAt(0);
            openSet[current] = 0;
            closedSet[best] = 1;

            List<int> neighbor = neighborList; 
            NeighborNodes(best, grid, neighbor);

            for (int i = 0; i < neighbor.Count; i++)
            {
                int index = neighbor[i];

                // The tentative cost through best. A closed neighbour is skipped unless this
                // strictly improves it; if it does, the neighbour goes back into the open list.
                float score = g_score[best] + Heuristic(grid, best, index);
                if (score >= g_score[index])
                {
                    if (closedSet[index] == 1) // In closedSet, but not improved
                    {
                        continue;
                    }
                }

                bool inOpenSet = openSet[index] == 1;

                // Accept the route if it is cheaper, or if this is the first time the tile is seen
                // (see ResetArrays).
                if (score < g_score[index] || !inOpenSet)
                {

                    cameFrom[index] = best;
                    g_score[index] = score;

                    f_score[index] = g_score[index] + Heuristic(index, goal);

                    if (!inOpenSet)
                    {
                        // Inserts after every entry with an equal or lower f, so ties keep arrival
                        // order. For example, 5 goes into [3,5,5,8] at position 3.
                        int j = 0;
                        for (; j < openSetSorted.Count; j++)
                        {
                            if (f_score[openSetSorted[j]] > f_score[index])
                            {
                                break;
                            }
                        }
                        openSetSorted.Insert(j, index);
                        openSet[index] = 1;
                    }
                }
            }

            iterations++;
            if (iterations > MaxIterations)
            {
                // The partial route leads to the open tile with the lowest f score.
                if (allowPartialPaths)
                {
                    if (openSetSorted != null && openSetSorted.Count > 0)
                    {
                        return ReconstructPath(openSetSorted[0]);
                    }
                }
                return null;
            }

        }

        return null;
    }

    /// <summary>
    /// Drops path[0], the start tile, so a one-tile path gives an empty list rather than null.
    /// </summary>
    static List<Waypoint> FindWaypoints(DEObject_Structure[] grid, int start, int goal, bool allowWalls, bool allowPartialPaths, bool allowDiagonal)
    {
        List<Waypoint> waypoints = null;
        AStarSolver solver = Get();
        List<int> path = solver.FindPath(grid, start, goal, allowWalls, allowPartialPaths, allowDiagonal);
        if (path != null)
        {
            waypoints = new List<Waypoint>();

            for (int i = 1; i < path.Count; i++)
            {
                waypoints.Add(new Waypoint(path[i]));
            }
        }

        // Runs whether or not a path was found, so the solver is freed for the next call.
        Release(solver);

        return waypoints;
    }

    /// <summary>
    /// Positions are converted to tile indices first. When requested, the exact goal position is
    /// appended if the last waypoint (or the start, for an empty list) is adjacent to it. An empty
    /// result is returned as null.
    /// </summary>
    public static List<Waypoint> FindWaypoints(DEObject_Structure[] grid, Vector2 start, Vector2 goal, bool allowWalls, bool allowPartialPaths, bool addGoalIfFullPathFound, bool allowDiagonal)
    {
        var indexStart = Map.PositionToTileIndex(start);
        var indexEnd = Map.PositionToTileIndex(goal);

        List<Waypoint> path = FindWaypoints(grid, indexStart, indexEnd, allowWalls, allowPartialPaths, allowDiagonal);

        if (path != null)
        {
            if ( addGoalIfFullPathFound )
            {
                if (    (path.Count == 0 && ArePositionsAdjacent(start, goal)) ||
                    (path.Count > 0 && ArePositionsAdjacent(path[path.Count - 1].GetPosition(), goal)))
                {   // If we managed to path all the way to the goal (the last element of the list is close enough to the destination):
                    path.Add(new Waypoint(goal));
                }
            }
            if (path.Count == 0)
            {
                path = null;
            }
        }

        return path;
    }

    /// <summary>
    /// The squared distance must be below 4, i.e. less than 2 units. For example, (0,0) and (1,1)
    /// give 2 and are adjacent; (0,0) and (2,0) give 4 and are not.
    /// </summary>
    public static bool ArePositionsAdjacent(Vector2 a, Vector2 b)
    {
        return (a - b).sqrMagnitude < 4;
    }

    /// <summary>
    /// First tries without walls. On failure it retries with walls and partial paths allowed. With
    /// forceDestinationIfNoPathPossible, the goal is appended unless the last waypoint is within 1
    /// unit of it.
    /// </summary>
    public static List<Waypoint> FindWaypoints_Attack(DEObject_Structure[] navigationGrid, Vector2 start, Vector2 goal, bool forceDestinationIfNoPathPossible, bool allowPartialPathsOnFirstSearch, bool allowDiagonal = true)
    {
        List<Waypoint> path = FindWaypoints(navigationGrid, start, goal, false, allowPartialPathsOnFirstSearch, true, allowDiagonal);

        if (path == null)
        {
            path = FindWaypoints(navigationGrid, start, goal, true, true, true, allowDiagonal);
        }

        if (forceDestinationIfNoPathPossible)
        {
            if (path == null)
            {
                path = new List<Waypoint>();
            }

            if (path.Count == 0 || (path[path.Count - 1].GetPosition() - goal).sqrMagnitude > 1)
            {
                path.Add(new Waypoint(goal));
            }
        }
        return path;
    }

    /// <summary>
    /// Works from the end of the list. It samples the straight line from the third-last to the last
    /// waypoint every 0.3 units. If no sample hits a structure other than targetObject, the
    /// second-last waypoint is dropped and the check repeats. It stops at the first blocked sample
    /// or when two waypoints remain. For example, a distance of 1.0 is sampled at 0.3, 0.6 and 0.9.
    /// </summary>
    public static void RemoveUnnecessaryWaypoints(DEObject_Structure[] navigationGrid, List<Waypoint> wayPoints, DEObject targetObject)
    {
        while (wayPoints.Count > 2)
        {
            //Check if there is a stright line from the unit, to after the next waypoint.

            const float scanInterval = 0.3f;

            Vector2 position = wayPoints[wayPoints.Count - 3].GetPosition();
            Vector2 goal = wayPoints[wayPoints.Count - 1].GetPosition();
            Vector2 deltaPos = goal - position;
            float distance = deltaPos.magnitude;

            // Skips rescaling a near-zero vector. At that distance the sampling loop does not run
            // anyway.
            if (distance > 0.001f)
            {
                deltaPos = DEMath.MakeLength(deltaPos, scanInterval);
            }

            while (distance > scanInterval)
            {
                position += deltaPos;
                distance -= scanInterval;

                // The cast truncates each coordinate to its tile, and the row uses the fixed width
                // of 50.
                int tileIndex = (int)position.y * map_width + (int)position.x;
                if (navigationGrid[tileIndex] != null && navigationGrid[tileIndex] != targetObject)
                {
                    return;
                }
            }
            wayPoints.RemoveAt(wayPoints.Count - 2);
        }
    }

    /// <summary>
    /// Draws each waypoint half-transparent: green when free, red when occupied, and blue for the
    /// final one.
    /// </summary>
    public static void DebugRenderPath(DEGameState gameState, List<Waypoint> wayPoints)
    {
        for (int i = 0; i < wayPoints.Count; i++)
        {
            Waypoint wp = wayPoints[i];

            Color wpColor = Priralin.UIColor.green;
            if (wp.ObjectAt(gameState) != null)
            {
                wpColor = Color.red;
            }

            if ( i == wayPoints.Count - 1 )
            {
                wpColor = Color.blue;
            }

            wpColor.a = 0.5f;
            DebugRender.DrawTile(wp.GetPosition(), wpColor);
        }
    }

    
}
