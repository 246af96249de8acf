/*
 * Lets left mouse releases pick two map points, asks AStarSolver for waypoints between them, and
 * each frame draws either that path or the chosen endpoint tiles.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PathfindingTest {
	static Vector2 startpos;
	static Vector2 endpos;
	static List<Waypoint> path = null;
	
	static PathfindingTest() {

	}
	public static void Update(DEGameState world) {
		if (UnityEngine.Input.GetMouseButtonUp(0)) {
			Vector2 pos = Map.TouchPosToMap(UnityEngine.Input.mousePosition);
			// -Vector2.one marks an unset point; successive releases set the start, then set the
			// end and solve, then clear both.
			if (startpos == -Vector2.one) {
				startpos = pos;
			} else if (endpos == -Vector2.one) {
				endpos = pos;
				path = AStarSolver.FindWaypoints(world.navigationGrid, startpos, endpos, true, true, true, true);
			} else {
				endpos = startpos = -Vector2.one;
				path = null;
			}
		}
		if (path != null) {
			AStarSolver.DebugRenderPath(world, path);
		}
		
		// Endpoint markers show only while no path exists, so a solved route replaces them.
		if (path == null) {
			if (startpos != -Vector2.one) {
				DebugRender.DrawTile(startpos, new Color(0.2f, 1, 0.2f, 0.5f));
			}
		
			if (endpos != -Vector2.one) {
				DebugRender.DrawTile(endpos, new Color(0.2f, 0.2f, 1f, 0.5f));
			}
		}
	}
}
