/*
 * Draws throwaway debug sprites (tiles, markers, marker circles, navigation-grid tints and
 * flocking points) into one shared draw call under the map root, which is created on first use.
 * Every sprite goes through RenderSprite, which adds a new sprite control centered on a map
 * position. FrameStart empties the draw call without removing it, so callers redraw what they want
 * each frame. Reset detaches the draw call so the next draw builds a fresh one.
 */
using Priralin;
using UnityEngine;

public class DebugRender
{
	private static UIControl_DrawCall GetDrawCall()
	{
		// Created on first use only; until then FrameStart and Reset do nothing.
		if (DebugRender.drawCall == null)
		{
			DebugRender.drawCall = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
			Map.mapRoot.Add<UIControl_DrawCall>(DebugRender.drawCall, true, -1);
			DebugRender.drawCall.info.zOffset = RenderZOffsets.DEBUG_RENDER;
		}
		return DebugRender.drawCall;
	}

	public static void FrameStart()
	{
		if (DebugRender.drawCall != null)
		{
			DebugRender.drawCall.RemoveAll();
		}
	}

	public static void Reset()
	{
		if (DebugRender.drawCall != null)
		{
			DebugRender.drawCall.RemoveFromTree();
			DebugRender.drawCall = null;
		}
	}

	public static void DrawTile(Vector2 pos)
	{
		DebugRender.DrawTile(pos, Color.white);
	}

	public static void DrawTile(Vector2 pos, Color color)
	{
		DebugRender.RenderSprite("debug_tile", pos, color);
	}

	public static void DrawMarker(Vector3 pos)
	{
		DebugRender.DrawMarker(pos, Color.white);
	}

	public static void DrawMarker(Vector3 pos, Color color)
	{
		DebugRender.RenderSprite("debug_marker", pos, color);
	}

	public static void DrawCircle(Vector3 position, float radius, Color color, int subdivisions = 20)
	{
		for (int i = 0; i < subdivisions; i++)
		{
			// Angles step evenly by 2π/subdivisions, so 20 subdivisions gives about 0.314 radians
			// per step. Zero or negative subdivisions draw nothing.
			float angle = (float)i * (6.28318548f / (float)subdivisions);
			DebugRender.DrawMarker(new Vector3(position.x + Mathf.Cos(angle) * radius, position.y + Mathf.Sin(angle) * radius, position.z), color);
		}
	}

	private static void RenderSprite(string spriteId, Vector3 pos, Color color)
	{
		UIControl_DrawCall drawCall = DebugRender.GetDrawCall();
		UISprite sprite = drawCall.atlas.FindSprite(spriteId);
		UIControl_Sprite spriteControl = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
		spriteControl.MakeInfoUnique();
		spriteControl.info.spriteId = spriteId;
		spriteControl.info.size = sprite.originalWidth + "," + sprite.originalHeight;
		spriteControl.info.SetColor(color);
		Vector2 spriteOffset = Map.MapToUI(pos);
		// Subtracting half the sprite's original size centers the sprite on the mapped point.
		spriteOffset.x -= (float)(sprite.originalWidth / 2);
		spriteOffset.y -= (float)(sprite.originalHeight / 2);
		spriteControl.info.offset = spriteOffset.x + "," + spriteOffset.y;
		drawCall.Add<UIControl_Sprite>(spriteControl, true, -1);
	}

	public static void DebugNavigationGrid(DEGameState world)
	{
		DEObject_Structure[] navigationGrid = world.navigationGrid;
		for (int i = 0; i < navigationGrid.Length; i++)
		{
			if (navigationGrid[i] != null)
			{
				// A non-navigable structure is green and a navigable one yellow; a road is cyan
				// whether or not it is navigable. Null cells are skipped.
				Color color = new Color(0f, 1f, 0f, 0.3f);
				if (navigationGrid[i].isNavigable)
				{
					color = new Color(1f, 1f, 0f, 0.3f);
				}
				if (navigationGrid[i] is DEObject_Road)
				{
					color = new Color(0f, 1f, 1f, 0.3f);
				}
				// Index i becomes column i % tilesPerRow and row i / tilesPerRow, plus 0.5 to
				// reach the tile center; with 40 tiles per row, i = 85 gives (5.5, 2.5).
				DebugRender.DrawTile(new Vector2((float)(i % Map.tilesPerRow) + 0.5f, (float)(i / Map.tilesPerRow) + 0.5f), color);
			}
		}
	}

	protected static void DrawFlockingPoints(DEObject_Unit owner)
	{
		if (owner.targetObject == null)
		{
			return;
		}
		Vector2 position = owner.position2D;
		int markerCount = 6;
		for (int i = markerCount; i > 0; i--)
		{
			// Each marker advances the world's shared flockingPointCounter, so one call moves it
			// forward by 6.
			DebugRender.DrawMarker(owner.targetObject.shape.FlockingPoint(position, markerCount, owner.world.flockingPointCounter++), Color.red);
		}
	}

	private static UIControl_DrawCall drawCall;
}
