/*
 * Holds the static state for a 50×50 tile map drawn in isometric projection, and converts between
 * tile coordinates, UI pixels and screen pixels. Pan and zoom live in mapPosition and mapScale,
 * which are only changed through SetMapPosition and SetMapScale, so every change re-runs
 * UpdateCamera. The static constructor loads tile and background sizes from config before any
 * member is used. Create must run before the camera helpers, and it centres the view on the middle
 * tile. The zoom setter and Translate both end in KeepMapWithinView, which holds the background
 * inside the screen.
 */
using UnityEngine;
using Priralin;

public static class Map
{
	public const bool developmentMode = true;

	public const string version = "24";
	public const int tilesPerRow = 50;

	/// <summary>
	/// Cached by buildableBounds on first read and never rebuilt.
	/// </summary>
	private static FShape_Rect _buildableBounds;

	public static UIControl_DrawCall mapRoot = null;
	public static UIControl_DrawCall mapTiles = null;

	private static int _tileWidthPixels = 78;
	private static int _tileHeightPixels = 63;
	private static int _backgroundSizeTiles = 54;
	private static int _backgroundOffsetTilesX = -2;
	private static int _backgroundOffsetTilesY = 0;

	/// <summary>
	/// Added in screen-independent world units to the camera position in UpdateCamera, after
	/// scaling.
	/// </summary>
	public static Vector2 additionalCameraOffset = Vector2.zero;

	/// <summary>
	/// Runs once before the first access to any Map member, so config values replace the field
	/// defaults before they are read.
	/// </summary>
	static Map()
	{
		ConfigFileContents config = ConfigFileParser.ParseTextResource("Config/Config");
		Init(config);
	}

	public static float defaultLootPercentageOnAttacks
	{
		get
		{
			return 0.1f;
		}
	}

	public static FShape_Rect bounds
	{
		get
		{ 
			Vector2 forwardBounds = new Vector2(tilesPerRow,tilesPerRow);
			return new FShape_Rect(forwardBounds / 2.0f, forwardBounds);
		}
	}

	public static FShape_Rect buildableBounds
	{
		get
		{
			if (_buildableBounds != null)
			{
				return _buildableBounds;
			}

			Vector2 forwardBounds = new Vector2(tilesPerRow, tilesPerRow);
			// Same centre as bounds, but the size argument is 2 tiles smaller on each axis, so it
			// leaves a border around the playable area.
			_buildableBounds = new FShape_Rect(forwardBounds / 2.0f, forwardBounds - new Vector2(2, 2));

			return _buildableBounds;
		}
	}

	public static bool IsWithinBounds(DEObject obj)
	{
		return bounds.Contains(obj.outerBounds);
	}

	public static bool IsWithinBounds(Vector2 point)
	{
		return bounds.ContainsPoint(point);
	}

	public static bool IsWithinBuildableBounds(DEObject obj)
	{
		return buildableBounds.Contains(obj.outerBounds);
	}

	public static bool IsWithinBuildableBounds(Vector2 p)
	{
		return buildableBounds.ContainsPoint(p);
	}

	/// <summary>
	/// Drops the fractional part. Because C# % keeps the sign, this truncates toward zero: 3.7
	/// gives 3, and -1.5 gives -1.
	/// </summary>
	public static Vector2 AlignToMapTile(Vector2 v)
	{
		return new Vector2(v.x - v.x % 1.0f, v.y - v.y % 1.0f);
	}

	/// <summary>
	/// Row-major layout, for example index 123 gives x=23, y=2 and returns (23.5, 2.5).
	/// </summary>
	public static Vector2 TileIndexToCentre(int index)
	{
		int x = index % Map.tilesPerRow;
		int y = index / Map.tilesPerRow;

		return new Vector2(x + 0.5f, y + 0.5f);
	}
	
	/// <summary>
	/// The int casts truncate, so (23.5, 2.5) gives 2*50+23 = 123. Coordinates outside 0..50 give
	/// indices that can fall outside IsValidTileIndex.
	/// </summary>
	public static int PositionToTileIndex(Vector2 pos)
	{
		return (
			((int)pos.y * Map.tilesPerRow) + 
			((int)pos.x)
			);
	}
	
	public static bool IsValidTileIndex(int index)
	{
		return index >= 0 && index < (tilesPerRow * tilesPerRow);
	}

	public static bool IsOnMapEdge(Vector2 position)
	{
		int tileIndex = PositionToTileIndex(position);
		// The tests cover the first row, indices above 2450 (the last row), and columns 0 and 49.
		// Index 2450 itself is column 0 and is caught by the modulo test.
		return tileIndex < tilesPerRow || tileIndex > 2450 || tileIndex % tilesPerRow == 0 || (tileIndex % tilesPerRow == tilesPerRow - 1);
	}

	/// <summary>
	/// Clamps the position to tile centres (0.5..49.5), then snaps to whichever axis edge is
	/// nearer. For (10, 30), the x distance 10 beats the y distance 20, so edgePoint is (0.5, 30)
	/// and outsidePoint is (-4.5, 30), five tiles outside.
	/// </summary>
	public static void FindClosestEdge(Vector2 position, out Vector2 edgePoint, out Vector2 outsidePoint)
	{
		float max = tilesPerRow - 0.5f;
		edgePoint = new Vector2(Mathf.Clamp(position.x, 0.5f, max), Mathf.Clamp(position.y, 0.5f, max));
		Vector2 normal;
		if (Mathf.Min(edgePoint.x, tilesPerRow - edgePoint.x) < Mathf.Min(edgePoint.y, tilesPerRow - edgePoint.y))
		{
			// tilesPerRow / 2 is integer division (25), so the midline is exactly 25.
			normal = new Vector2(edgePoint.x < tilesPerRow / 2 ? -1f : 1f, 0f);
			edgePoint.x = normal.x < 0f ? 0.5f : max;
		}
		else
		{
			normal = new Vector2(0f, edgePoint.y < tilesPerRow / 2 ? -1f : 1f);
			edgePoint.y = normal.y < 0f ? 0.5f : max;
		}
		outsidePoint = edgePoint + normal * 5f;
	}

	public static int tileWidthPixels
	{
		get
		{
			return _tileWidthPixels;
		}
	}

	public static int tileHeightPixels
	{
		get
		{
			return _tileHeightPixels;
		}
	}

	public static int backgroundSizeTiles
	{
		get
		{
			return _backgroundSizeTiles;
		}
	}

	public static int backgroundOffsetTilesX
	{
		get
		{
			return _backgroundOffsetTilesX;
		}
	}

	public static int backgroundOffsetTilesY
	{
		get
		{
			return _backgroundOffsetTilesY;
		}
	}

	private static GameObject _gameCamera = null;

	private static GameObject gameCamera
	{
		get
		{
			// Unity's overloaded null check also triggers a new lookup by name if the cached
			// camera has been destroyed.
			if (_gameCamera == null)
			{
				_gameCamera = GameObject.Find("GameCamera");
			}

			return _gameCamera;
		}
	}
	
	private static Vector2 mapPosition = Vector2.zero;

	private static void SetMapPosition(Vector2 position)
	{
		mapPosition = position;
		UpdateCamera();
	}
	
	private static Vector2 GetMapPosition()
	{
		return mapPosition;
	}

	private static float mapScale = 1.0f;
	private static float _maxZoom = -1.0f;

	private static float GetMapScale()
	{
		return mapScale;
	}
	
	private static void SetMapScale(float scale)
	{
		// Reapplies the current position after the scale changes, so UpdateCamera runs with the
		// new scale.
		Vector2 mapCentrePos = Map.GetMapPosition();

		mapScale = scale;
		SetMapPosition(mapCentrePos);
		UpdateCamera ();
	}
	
	public static void UpdateCamera()
	{
		float cameraWorldScale = gameCamera.transform.parent.localScale.x;
		
		Vector2 positionRelativeToCamera = new Vector2(
			-mapPosition.x,
			mapPosition.y
			);
		
		// x is negated to match the root's 180° rotation. Dividing by mapScale and adding the
		// half-screen offset makes the screen centre sit at the camera centre.
		Vector2 newCameraLocalPosition = additionalCameraOffset + (positionRelativeToCamera / mapScale + new Vector2(Screen.width * 0.5f, -Screen.height * 0.5f) / mapScale) * cameraWorldScale;

		gameCamera.transform.position = newCameraLocalPosition;
		
		float cameraHeight = Screen.height * 0.5f * (1.0f/mapScale);
		// Orthographic size is half the visible height: at height 1080 and scale 2, it is 270
		// times cameraWorldScale.
		gameCamera.camera.orthographicSize = cameraHeight * cameraWorldScale;
	}

	public static void Init(ConfigFileContents config)
	{
		// Each key falls back to the current field value, so missing keys leave the defaults in
		// place.
		_tileWidthPixels = config.GetInt("map_tile_width_pixels", _tileWidthPixels);
		_tileHeightPixels = config.GetInt("map_tile_height_pixels", _tileHeightPixels);
		_backgroundSizeTiles = config.GetInt("map_bg_size_tiles", _backgroundSizeTiles);
		_backgroundOffsetTilesX = config.GetInt("map_bg_offset_tiles_x", _backgroundOffsetTilesX);
		_backgroundOffsetTilesY = config.GetInt("map_bg_offset_tiles_y", _backgroundOffsetTilesY);
	}

	public static float minZoom
	{
		get
		{
			// The larger ratio keeps the background covering both axes. With 1920×1080 and
			// defaults (4212×3402 px), zoomX is 0.456, zoomY is 0.317, and the result is 0.456.
			// The quality flags below override this.
			float zoomX = Screen.width / totalWidth;
			float zoomY = Screen.height / totalHeight;

			if (DEQualitySettings.halfWorldResolution)
			{
				return 0.45f;
			}

			if (DEQualitySettings.reducedScreenResolution)
			{
				return 0.45f * 0.5f;
			}

			return Mathf.Max(zoomX, zoomY);
		}
	}

	public static float totalHeight
	{
		get
		{
			return backgroundSizeTiles * tileHeightPixels;
		}
	}

	public static float totalWidth
	{
		get
		{
			return backgroundSizeTiles * tileWidthPixels;
		}
	}

	public static float maxZoom
	{
		get
		{
			if (_maxZoom > 0.0f)
			{
				return _maxZoom;
			}
			// The clamp keeps the value at least 0.2, so the recursive call that follows hits the
			// cache and returns.
			_maxZoom = DE.Clamp(Game.configFileContents.GetFloat("camera_max_zoom", 1.7f), 0.2f, 10.0f);
			return maxZoom;
		}
	}
	
	public static float zoomToTiles
	{
		get
		{
			int tileSize = Screen.width <= Screen.height ? Screen.width : Screen.height;
			// Tiles that fit across the shorter screen side: 1080 / (1 × 63) gives about 17.1. The
			// setter inverts this and goes through the zoom setter, so clamping applies.
			return (tileSize / (zoom * tileHeightPixels));
		}
		set
		{
			int tileSize = Screen.width <= Screen.height ? Screen.width : Screen.height;
			zoom = tileSize / (value * tileHeightPixels);
		}
	}
	
	public static void Create()
	{
		mapRoot = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");

		mapTiles = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
		mapTiles.MakeInfoUnique();
		mapTiles.info.zOffset = RenderZOffsets.MAP_TILES;
		mapTiles.info.sortChildren = true;

		mapTiles.info.updateChildren = false;
		mapRoot.Add(mapTiles);

		Game.uiDrawCall.Add(mapRoot);

		mapRoot.GetGameObject().layer = 0;
		mapRoot.GetGameObject().transform.parent = GameObject.Find("Game").transform;
		mapRoot.GetGameObject().transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		mapRoot.GetGameObject().transform.localPosition = new Vector3(0, 0, 0);
		// The 180° turns about Y and Z flip both axes, matching the negated x in UpdateCamera.
		mapRoot.GetGameObject().transform.localRotation = Quaternion.Euler(0, 180, 180);
		
		SetBackgroundEnabled(true);
		
		// (25, 25) is the centre of the 50-tile map.
		SetCameraWorldPos(new Vector2(25, 25));
	}
	
	public static void Destroy()
	{
		if (mapRoot != null)
		{
			Game.uiDrawCall.Remove(mapRoot);
			mapRoot = null;
		}

		SetBackgroundEnabled(false);
	}

	private static void SetBackgroundEnabled(bool enabled)
	{
		SetRendererEnabled("/3D Objects/background_geom", enabled);
		SetRendererEnabled("/3D Objects/repeating_grass_geom", enabled);
	}

	private static void SetRendererEnabled(string gameObjectPath, bool enabled)
	{
		// Missing objects are skipped, so Destroy can run without the background geometry.
		GameObject gameObject = GameObject.Find(gameObjectPath);
		if (gameObject != null)
		{
			gameObject.renderer.enabled = enabled;
		}
	}

	public static Vector2 MapToUI(Vector2 v)
	{
		float hTileWidth = tileWidthPixels / 2.0f;
		float hTileHeight = tileHeightPixels / 2.0f;

		// Isometric projection: with 78×63 tiles, (1, 0) gives (39, -31.5). UIToMap below is its
		// exact inverse and returns (1, 0).
		float x = hTileWidth * v.x + hTileWidth * v.y;
		float y = -hTileHeight * v.x + hTileHeight * v.y;

		return new Vector2(x, y);
	}

	public static Vector2 MapToUI(Vector3 v)
	{
		Vector2 uiPos = MapToUI((Vector2)v);
		// Height raises the point on screen by z tiles of pixel height.
		uiPos.y = uiPos.y - (v.z * tileHeightPixels);
		return uiPos;
	}

	public static Vector2 UIToMap(Vector2 v)
	{
		float tWidth = v.x / tileWidthPixels;
		float tHeight = v.y / tileHeightPixels;

		return new Vector2(tWidth - tHeight, tWidth + tHeight);
	}
	
	public static Vector2 MapToScreen(Vector2 v)
	{
		Vector2 uiPos = MapToUI(v);
		return GetMapPosition() + uiPos * zoom;
	}
	
	public static Vector2 ScreenToMap(Vector2 screen)
	{
		float screenMapX = screen.x;
		float screenMapY = screen.y;

		Vector2 mapPosition = GetMapPosition();
		screenMapX -= mapPosition.x;
		screenMapY -= mapPosition.y;

		float mapZoom = zoom;

		// Same inverse as UIToMap, applied after removing the pan offset and dividing out zoom.
		float x = screenMapX / (tileWidthPixels * mapZoom) - screenMapY / (tileHeightPixels * mapZoom);
		float y = screenMapY / (tileHeightPixels * mapZoom) + screenMapX / (tileWidthPixels * mapZoom);

		return new Vector2(x, y);
	}
	
	public static Vector2 ScreenToUI(Vector2 screen)
	{
		return MapToUI(ScreenToMap(screen));
	}

	public static Vector2 TouchPosToMap(Vector2 touchPos)
	{
		// Touch input has y upward; flipping it gives the y-down screen space that ScreenToMap
		// expects.
		Vector2 screenPos = new Vector2(touchPos.x, Screen.height - touchPos.y);
		return Map.ScreenToMap(screenPos);
	}
	
	public static float zoom 
	{
		get
		{
			return GetMapScale();
		}
		set
		{
			Vector2 centrePos = new Vector2(Screen.width / 2.0f, Screen.height / 2.0f);
			// Records the tile under the screen centre, so it can be shifted back there after
			// rescaling. This makes zoom pivot about the centre.
			Vector2 mapCentrePos = ScreenToMap(centrePos);

			float newZoom = Mathf.Clamp(value, minZoom, maxZoom);
			SetMapScale(newZoom);

			Vector2 newCentrePos2 = MapToScreen(mapCentrePos);
			Vector2 delta = centrePos - newCentrePos2;
			SetMapPosition(GetMapPosition() + delta);

			KeepMapWithinView();
		}
	}

	public static float zoomPercentage
	{
		get
		{
			// Maps minZoom..maxZoom to 0..1. It is clamped because minZoom depends on the current
			// screen size and quality flags.
			return DE.Clamp01((zoom - minZoom) / (maxZoom - minZoom));
		}
	}

	public static void Translate(Vector2 d)
	{
		SetMapPosition(GetMapPosition() + d);
		KeepMapWithinView();
	}
	
	public static void KeepMapWithinView()
	{
		// The corners sit 4 tiles beyond the map, which with defaults spans exactly 54 tiles of
		// background: the north y of -1701 to the south y of 1701 is 3402 px, equal to totalHeight
		// at zoom 1.
		Vector2 northCornerScreen = MapToScreen(new Vector2(tilesPerRow, -4.0f));
		Vector2 westCornerScreen = MapToScreen(new Vector2(-4.0f, 0.0f));
		Vector2 southCornerScreen = MapToScreen(new Vector2(0.0f, 54.0f));
		Vector2 eastCornerScreen = MapToScreen(new Vector2(54.0f, tilesPerRow));

		Vector2 mapFix = Vector2.zero;

		// If the map is shorter than the screen, centre it vertically. Otherwise pull back
		// whichever edge has left the screen.
		if (southCornerScreen.y - northCornerScreen.y < Screen.height)
		{
			float diff = (Screen.height - (southCornerScreen.y - northCornerScreen.y)) * 0.5f;
			mapFix.y = diff - northCornerScreen.y;
		}
		else
		{
			if (northCornerScreen.y > 0)
			{
				mapFix.y = -northCornerScreen.y;
			}
			if (southCornerScreen.y < Screen.height)
			{
				mapFix.y = Screen.height - southCornerScreen.y;
			}
		}
		
		if (eastCornerScreen.x - westCornerScreen.x < Screen.width)
		{
			float diff = (Screen.width - (eastCornerScreen.x - westCornerScreen.x)) * 0.5f;
			mapFix.x = diff - westCornerScreen.x;
		}
		else
		{
			if (westCornerScreen.x > 0)
			{
				mapFix.x = -westCornerScreen.x;
			}
			if (eastCornerScreen.x < Screen.width)
			{
				mapFix.x = Screen.width - eastCornerScreen.x;
			}
		}

		if (mapFix.sqrMagnitude > 0.0f)
		{
			SetMapPosition(GetMapPosition() + mapFix);
		}
	}
	
	public static Vector2 GetCameraWorldPos()
	{
		// Integer division here can drop half a pixel on odd screen sizes.
		return ScreenToMap(new Vector2(Screen.width / 2, Screen.height / 2));
	}
	
	public static void SetCameraWorldPos(Vector2 p)
	{
		Vector2 cMapV = MapToUI(p);
		Vector2 ui1v = ScreenToUI(new Vector2(Screen.width / 2.0f, Screen.height / 2.0f));
		// The offset is in UI units, and scaling by zoom turns it into screen pixels. Translate
		// then clamps the view, so targets near the border may not end up exactly centred.
		Vector2 delta = ui1v - cMapV;
		
		Translate(delta * zoom);
	}
}
