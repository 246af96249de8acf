/*
 * Runs a three-state machine (unselected, selected, moving) on shared static fields. It lets the
 * player tap to select structures on the town map, drag them across tiles and drop them. Each drop
 * is sent as a create, moveStructure or bulk_move message through the callback given to Init, and
 * positions are rolled back when placement or the message fails. Update is meant to run once per
 * frame. It returns false when map navigation or selection is disabled or when it has just acted
 * on the press, and true otherwise, including while the camera is being dragged. New structures
 * enter through BuildStructureAtPosition, which selects them in build mode and jumps straight to
 * Moving; CommitBuild sends the create request, and Update_BuildNext or BuildNextObject chain
 * further copies one tile over.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priralin;

public static class Input_StructureMovement
{
	public enum State
	{
		Unselected,
		Selected,
		Moving
	}
	
	/// <summary>
	/// The callback's return value decides the outcome: false plays the cannot-place sound, and a
	/// move is rolled back.
	/// </summary>
	public delegate bool SendMessageFunc(DEObjectData message);
	
	/// <summary>
	/// Null until Init; while it is null Update returns false at once.
	/// </summary>
	static DEGameState world = null;
	/// <summary>
	/// Screen position of the last press, compared on release to tell a tap from a drag.
	/// </summary>
	static Vector3 startMousePosition = Vector3.zero;
	/// <summary>
	/// Map position where the current drag began; the drag offset is measured from here.
	/// </summary>
	static Vector2 startMouseWorldPosition = Vector2.zero;
	/// <summary>
	/// Parallel to _selectedStructures by index: the base position each structure is dragged from.
	/// </summary>
	static List<Vector2> startStructurePositions = new List<Vector2>();
	/// <summary>
	/// Parallel to _selectedStructures by index: where CancelMoving puts each structure back.
	/// </summary>
	static List<Vector2> rollBackStructurePositions = new List<Vector2>();
	/// <summary>
	/// Grows on each release that lands on the selection, so the next press-and-drag continues from
	/// where the last one ended; cleared when a move or build starts.
	/// </summary>
	static Vector2 cumulativeOffset = Vector2.zero; // Offset of cumulative movements
	static State state = State.Unselected;
	/// <summary>
	/// Its fractional part drives the one-second flash tint in the Selected state.
	/// </summary>
	static float selectedTimer = 0.0f;
	static SendMessageFunc sendMessageFunc = null;
	static float scrollingTime = 0.0f;
	/// <summary>
	/// Index 0 is the primary structure: it alone gets arrows, the selection sound, the drag sound
	/// and the build-next logic, and it is the pivot for RotateMultiple.
	/// </summary>
	static List<DEObject_Structure> _selectedStructures = new List<DEObject_Structure>();
	/// <summary>
	/// True while the selection is an unbuilt structure placed by BuildStructureAtPosition;
	/// dropping it commits a create instead of a move.
	/// </summary>
	public static bool buildSelectedStructure { get { return _buildSelectedStructure; } }
	/// <summary>
	/// Set by UnselectDeferred; the next Update clears the selection and spends that frame doing
	/// it.
	/// </summary>
	static bool deferredUnselect = false;

	static bool _buildSelectedStructure = false;
	
	/// <summary>
	/// Set when a press in Moving lands off every selected structure; while it is set, Update
	/// returns true so the map can be panned.
	/// </summary>
	public static bool canMoveCamera = false;
	/// <summary>
	/// Screen position of that press; a release more than 50 px away from it counts as a pan.
	/// </summary>
	public static Vector3 moveCameraInitial = Vector3.zero;

	/// <summary>
	/// Type that BuildNextObject creates.
	/// </summary>
	static string lastBuiltObjectTypeId = null;
	/// <summary>
	/// Returned by the getters when the state doesn't match, so they never return null.
	/// </summary>
	static List<DEObject_Structure> _emptyList = new List<DEObject_Structure>();

	/// <summary>
	/// The last two positions passed to BuildNextObject; their relation picks the direction of the
	/// next copy.
	/// </summary>
	static Vector2 wallPosition0 = Vector2.zero;
	static Vector2 wallPosition1 = Vector2.zero;
	
	/// <summary>
	/// Changes only the state; selection, tints and position lists are left as they are.
	/// </summary>
	public static void ForceState(State s)
	{
		state = s;
	}

	/// <summary>
	/// Returns the live list in Selected and the shared empty list otherwise.
	/// </summary>
	public static List<DEObject_Structure> GetSelectedStructures()
	{
		if (state != State.Selected)
		{
			return _emptyList;
		}
		return _selectedStructures;
	}
	
	public static List<DEObject_Structure> GetMovingStructures()
	{
		if (_selectedStructures.Count <= 0 || state != State.Moving)
		{
			return _emptyList;
		}
		return _selectedStructures;
	}
	
	// Both moving and selected
	public static List<DEObject_Structure> GetSelectedOrMovingStructures()
	{
		// The field itself is returned in every state, so callers see later selection changes.
		return _selectedStructures;
	}

	/// <summary>
	/// Takes effect on the next Update that passes its guard, before any other input is read.
	/// </summary>
	public static void UnselectDeferred()
	{
		deferredUnselect = true;
	}
	
	public static void Init(DEGameState world, SendMessageFunc sendMessageFunc)
	{
		// Shutdown runs first so that a selection left from a previous world is cleared before the
		// new world is stored.
		Shutdown();
		Input_StructureMovement.world = world;
		Input_StructureMovement.sendMessageFunc = sendMessageFunc;
	}

	public static void Shutdown()
	{
		// Clearing the selection first restores the tint, arrows and selected flag of each render
		// object. cumulativeOffset, startedMovingState and the wall positions keep their values.
		SelectStructure(null);
		world = null;
		startMousePosition = Vector3.zero;
		startMouseWorldPosition = Vector2.zero;
		startStructurePositions.Clear();
		rollBackStructurePositions.Clear();
		state = State.Unselected;
		selectedTimer = 0.0f;
		sendMessageFunc = null;
		Update_BuildNext_isPressed = false;
	}
	
	/// <summary>
	/// Always clears the previous selection, then selects s alone. Roads with ownerId &gt;= 0 are
	/// treated as null, so picking one just deselects. Without build mode the state is not changed
	/// unless the selection ends up empty; the caller sets Selected. In build mode the state jumps
	/// straight to Moving.
	/// </summary>
	public static void SelectStructure(DEObject_Structure s, bool buildStructure = false)
	{
		if (s is DEObject_Road && (s as DEObject_Road).ownerId >= 0)
		{
			s = null;
		}
		_buildSelectedStructure = buildStructure;
		canMoveCamera = false;
		if (_selectedStructures.Count > 0)
		{
			for (int i = 0; i < _selectedStructures.Count; ++i)
			{
				RenderObject renderObject = _selectedStructures[i].renderObject;
				if (renderObject != null)
				{
					renderObject.EnableArrows(false);
					renderObject.SetSelected(false);
					renderObject.ApplyTintColor(Color.white);
					UIControl_DrawCall drawCall = renderObject.GetDrawCall();
					if (drawCall != null)
					{
						drawCall.ForceUpdateGameObjectPosition();
					}
				}
			}
			
			_selectedStructures.Clear();
		}
		if (s != null)
		{
			_selectedStructures.Insert(0, s);
			selectedTimer = 0.0f;

			RenderObject renderObject = s.renderObject;
			if (renderObject != null)
			{				
				// Uses a type-specific selection sound when one is registered, else the generic
				// one.
				string soundId = "ui_structure_selected_" + s.objectTypeId;
				if (AudioManager.FindInfo(soundId) != null)
				{
					AudioManager.Play(soundId);
				} else
				{
					AudioManager.Play("ui_structure_selected");
				}
				
				renderObject.EnableArrows(true);
				renderObject.SetSelected(true);
				if (renderObject != null && (!(s is DEObject_Road)))
				{
					renderObject.AddHandler(new RenderObjectHandler_QuickScale());
				}
				// Types that allow building multiple get no build-controls child; they are chained
				// through Update_BuildNext instead.
				if (_buildSelectedStructure)
				{
					if (!s.allowBuildMultiple)
					{
						renderObject.AddChild(new RenderObject_BuildControls(s));
					}
				}
			}
			if (_buildSelectedStructure)
			{
				state = State.Moving;
				cumulativeOffset = Vector2.zero;
			}

			// Only the primary's position is recorded; multi-selections rebuild both lists in
			// StartMoving or RotateMultiple.
			startStructurePositions.Clear();
			startStructurePositions.Add(_selectedStructures[0].position2D);

			rollBackStructurePositions.Clear();
			rollBackStructurePositions.Add(_selectedStructures[0].position2D);
		}
		if(_selectedStructures.Count == 0)
		{
			state = State.Unselected;
		}
	}

	/*
	 * Selects a list of structures in a weird way, compatible with the other way of selecting.
	 * This exists for the sake of being able to build roads in the city planner.
	 */
	public static void SelectMany(List<DEObject_Structure> list)
	{
		// Unlike SelectStructure, this accepts owned roads, plays a sound for each structure and
		// sets Selected itself. It does not fill the start or rollback lists; StartMoving and
		// RotateMultiple size and fill them before any drag.
		SelectStructure(null);
		canMoveCamera = false;
		
		// Select a series of structures
		if (list.Count > 0)
		{
			for (int a = 0; a < list.Count; a++)
			{
				DEObject_Structure s = list[a];
				_selectedStructures.Add(s);
				selectedTimer = 0.0f;
				
				RenderObject renderObject = s.renderObject;
				if (renderObject != null)
				{
					AudioManager.Play("ui_structure_selected");
					// Only the first structure shows arrows, matching the primary role of index 0.
					if (a == 0)
					{
						renderObject.EnableArrows(true);
					}
					renderObject.SetSelected(true);
					renderObject.AddHandler(new RenderObjectHandler_QuickScale());
				}
			}

			state = State.Selected;
		} else
		{
			// Empty list; deselect
			state = State.Unselected;
		}
	}
	
	public static bool Update()
	{
		if (world == null || !UIGroupState.allowUserMapNavigation || !UIGroupState.allowUserObjectSelection)
		{
			return false;
		}
		
		// Returning here spends the whole frame on the deselect, so no press is handled in the
		// same frame.
		if (deferredUnselect)
		{
			Input_StructureMovement.SelectStructure(null);
			deferredUnselect = false;
			return true;
		}

		UpdateSelectedRenderObjects();

		// Roads and walls also refresh their child objects and handlers every frame while
		// selected.
		for (int i = 0; _selectedStructures != null && i < _selectedStructures.Count; i++)
		{
			if (_selectedStructures[i] is DEObject_Road || _selectedStructures[i] is DEObject_Wall)
			{
				if (_selectedStructures[i].renderObject != null)
				{
					_selectedStructures[i].renderObject.UpdateChildrenAndHandlers();
				}
			}
		}
		
		switch (state)
		{
		case State.Unselected:
		{
			// In unselect state we check for clicks to select structures
			if (Game.uiCurrentInteractionPriority <= 0 && !UIHandler_AnyInteraction.check)
			{
				// A successful pick returns false so the press that selected is not also used to
				// start a move.
				if (Update_SelectStructure())
				{
					state = State.Selected;
					return false;
				} else
				{
					canMoveCamera = false;
				}
			}

			break;
		}
		case State.Selected:
		{
			// In select state we check for clicks to move the structure
			if (Game.uiCurrentInteractionPriority <= 0 && !UIHandler_AnyInteraction.check)
			{
				// Order matters: the build-next arrows are checked before reselection, so a tap on
				// an arrow builds rather than selecting what lies under it.
				Update_Selected_TintColor();
				
				// Check if we should build the next object; if so we do it and return since we want to wait for input
				if (Update_BuildNext())
				{
					return false;
				}
				
				// A tap elsewhere either selects another structure or, on empty ground, clears the
				// selection and sets Unselected.
				if (Update_SelectStructure())
				{
					return false;
				}
				
				// try to start moving
				if (sendMessageFunc != null && Update_Selected_StartMoving())
				{
					state = State.Moving;
					return false;
				}
				else
				{
					canMoveCamera = false;
				}
			}
			break;
		}
		case State.Moving:
		{
			// While panning, every held frame returns true. On release, a move over 50 px (squared
			// distance above 2500) still returns true. A shorter move, for example 30 px (900),
			// falls through and is handled as a tap, which Update_Moving_StopMoving treats as a
			// drop if it lies off the selection.
			if (canMoveCamera)
			{
				if (!Input.GetMouseButton(0))
				{
					canMoveCamera = false;
					if ((Input.mousePosition - moveCameraInitial).sqrMagnitude > 50*50)
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}
			
			Update_Moving_TintColor();
			
			// Check if we should build the next object; if so we do it and return since we want to wait for input
			if (Update_BuildNext())
			{
				return false;
			}
			
			// The drop happens only on a release off every selected structure: drag the structure,
			// then tap elsewhere to confirm.
			if (!UIHandler_AnyInteraction.check && Update_Moving_StopMoving())
			{
				return true;
			}

			Update_Moving_ScrollCamera();

			// A press off the selection starts a pan and returns before the drag code below.
			if (Update_Moving_CheckIfCanMoveCamera())
			{
				return true;
			}
		
			if (Input.GetMouseButtonDown(0))
			{
				startMouseWorldPosition = Map.TouchPosToMap(Input.mousePosition);
			}
			
			// Each structure goes to start + drag offset + cumulativeOffset and is then snapped by
			// AlignToGrid. Example: start (10.5, 4.5), cumulative (2, 0), drag (0.7, -1.2) gives
			// (13.2, 3.3) before snapping.
			if (Input.GetMouseButton(0))
			{
				Vector2 newWorldPosition = Map.TouchPosToMap(Input.mousePosition);
				Vector2 offset = newWorldPosition - startMouseWorldPosition;
				Vector2 prevPosition = _selectedStructures[0].position2D;
				
				for (int i = 0; i < _selectedStructures.Count; i++)
				{
					_selectedStructures[i].UpdateNavigationGrid(false);
					_selectedStructures[i].SetPosition(startStructurePositions[i] + offset + cumulativeOffset);
					_selectedStructures[i].AlignToGrid();
				}

				// The drag sound plays only when snapping actually moves the primary to a new
				// spot. Width 4 or more plays large, above 2 plays medium, else small; a width of
				// 3 is medium and a width of 2 is small.
				if (prevPosition != _selectedStructures[0].position2D)
				{
					if (_selectedStructures[0].outerBounds.size.x >= 4)
					{
						AudioManager.Play("ui_structure_move_large");
					} else
					if (_selectedStructures[0].outerBounds.size.x > 2)
					{
						AudioManager.Play("ui_structure_move_medium");
					} else
					{
						AudioManager.Play("ui_structure_move_small");
					}
				}
				
				for (int i = 0; i < _selectedStructures.Count; i++)
				{
					if (_selectedStructures[i].renderObject != null)
					{
						_selectedStructures[i].renderObject.Reposition();
					}
				}
				
				return false;
			} else
			if (Input.GetMouseButtonUp(0) && !UIHandler_AnyInteraction.check)
			{
				cumulativeOffset +=
					Map.TouchPosToMap(Input.mousePosition) - startMouseWorldPosition;
			}
			break;
		}
		}

		return true;
	}
	
	/// <summary>
	/// Counts frames the button has been held since a press in Selected; 0 means no press is being
	/// tracked.
	/// </summary>
	static int startedMovingState = 0;
	static Vector3 Update_Selected_StartMoving_startMousePos = Vector3.zero;
	/// <summary>
	/// True between a press on a free arrow tile and its release.
	/// </summary>
	static bool Update_BuildNext_isPressed = false;
	/// <summary>
	/// Applies only to a single selected structure that allows building multiple, and only while
	/// the current screen is GameScreen_Town_Editor and can build more of it. A press is accepted
	/// only on an arrow tile one offset away that is empty. A release there builds through
	/// TryBuildNext, and sliding outside every arrow area while held drops the press. A true result
	/// tells Update that this press was used.
	/// </summary>
	static bool Update_BuildNext()
	{
		if (GetSelectedOrMovingStructures() == null || GetSelectedOrMovingStructures().Count != 1 || !GetSelectedOrMovingStructures()[0].allowBuildMultiple)
		{
			return false;
		}
		
		DEObject_Structure structure = GetSelectedOrMovingStructures()[0];
		
		// Check if we are in the city planner screen; in that case we need to check if it has any more structures to build
		if (!(Game.currentScreen is GameScreen_Town_Editor) || !(Game.currentScreen as GameScreen_Town_Editor).CanBuildMoreOf(structure))
		{
			return false;
		}

		// There are more of the selected structure to build; so we can let the player try to build the next one
		Vector2 _touchPos = Map.TouchPosToMap(Input.mousePosition);

		if (Update_BuildNext_isPressed == false && Input.GetMouseButtonDown(0))
		{
			Update_BuildNext_isPressed =
				CanBuildNextAtPosition(_touchPos, structure, DEObject_Road.vLeft, 1.2f) ||
				CanBuildNextAtPosition(_touchPos, structure, DEObject_Road.vRight, 1.2f) ||
				CanBuildNextAtPosition(_touchPos, structure, DEObject_Road.vUp, 1.2f) ||
				CanBuildNextAtPosition(_touchPos, structure, DEObject_Road.vDown, 1.2f);
			
			return Update_BuildNext_isPressed;

		} else
		if (Update_BuildNext_isPressed && Input.GetMouseButtonUp(0))
		{
			if (TryBuildNext(_touchPos, structure, DEObject_Road.vLeft, 1.2f) ||
				TryBuildNext(_touchPos, structure, DEObject_Road.vRight, 1.2f) ||
				TryBuildNext(_touchPos, structure, DEObject_Road.vUp, 1.2f) ||
				TryBuildNext(_touchPos, structure, DEObject_Road.vDown, 1.2f))
			{
				return true;
			}
		}

		if (Input.GetMouseButton(0))
		{
			if (IsTouchPosWithinArrowArea(_touchPos, structure, DEObject_Road.vLeft, 1.2f) ||
				IsTouchPosWithinArrowArea(_touchPos, structure, DEObject_Road.vUp, 1.2f) ||
				IsTouchPosWithinArrowArea(_touchPos, structure, DEObject_Road.vRight, 1.2f) ||
				IsTouchPosWithinArrowArea(_touchPos, structure, DEObject_Road.vDown, 1.2f))
			{
			} else
			{
				Update_BuildNext_isPressed = false;
			}
		} else
		{
			Update_BuildNext_isPressed = false;
		}

		return Update_BuildNext_isPressed;
	}

	/// <summary>
	/// The touch is snapped to its tile centre, and the structure's own tile is rejected. The touch
	/// direction must lie within the cone where the dot product is at least 0.7071 (45 degrees
	/// either side when offset has unit length). The touch must also be within touchDist of the
	/// target spot, and that spot must be buildable. Example: structure (5.5, 5.5), offset (1, 0),
	/// touch (6.3, 5.7) gives dot 0.97 and squared distance 0.08 &lt; 1.44, so it passes.
	/// </summary>
	static bool IsTouchPosWithinArrowArea(Vector2 touchPos, DEObject_Structure structure, Vector2 offset, float touchDist)
	{
		Vector2 tileCentre = touchPos;
		tileCentre.x = Mathf.Floor(touchPos.x) + 0.5f;
		tileCentre.y = Mathf.Floor(touchPos.y) + 0.5f;
		if (Map.PositionToTileIndex(tileCentre) == Map.PositionToTileIndex(structure.position2D))
		{
			return false;
		}
		
		Vector2 dir = touchPos - structure.position2D;
		if (Vector2.Dot(dir.normalized, offset) < 0.7071f)
		{
			return false;
		}

		return (touchPos - (structure.position2D + offset)).sqrMagnitude < touchDist * touchDist
			&& Map.IsWithinBuildableBounds(structure.position2D + offset);
	}

	/// <summary>
	/// The target spot must also be free: GetObjectsAtPosition has to return null.
	/// </summary>
	static bool CanBuildNextAtPosition(Vector2 touchPos, DEObject_Structure structure, Vector2 offset, float touchDist)
	{
		return
			IsTouchPosWithinArrowArea(touchPos, structure, offset, touchDist)
			&& structure.world.GetObjectsAtPosition<DEObject_Structure>(structure.position2D + offset, 1.0f) == null;
	}
	
	/// <summary>
	/// Takes the next stocked descriptor for this type and level from the city planner and builds
	/// it at the current structure's position; the caller then moves it by the offset. Returns null
	/// when the stock is empty or the instance isn't a structure.
	/// </summary>
	static DEObject_Structure BuildNextStructure_CityPlannerScreen(DEObject_Structure structure)
	{
		DEObjectQuantity quantity = Game.GetScreen<GameScreen_Town_CityPlanner>().
				GetObjectQuantity(structure.objectTypeId, structure.level);
		
		if (quantity != null && quantity.Peek() != null)
		{
			var newObject = quantity.GetAndRemoveNext().Instantiate() as DEObject_Structure;
			if (newObject != null)
			{
				BuildStructureAtPosition(newObject, structure.position2D);
			}
			return newObject;
		}
		return null;
	}
	
	/// <summary>
	/// The camera is moved by offset first so the view follows the chain, and the move is undone if
	/// nothing was built. Returns true whenever the release is in the arrow area, even if no
	/// structure was built.
	/// </summary>
	static bool TryBuildNext(Vector2 releaseTouchPos, DEObject_Structure structure, Vector2 offset, float touchDist)
	{
		if (IsTouchPosWithinArrowArea(releaseTouchPos, structure, offset, touchDist))
		{
			Map.SetCameraWorldPos(Map.GetCameraWorldPos() + offset);

			DEObject_Structure nextStructure = null;

			if (buildSelectedStructure)
			{
				// This code is for the map editor
				nextStructure = CommitBuild(true);
				if (Game.currentScreenId == GameScreenId.Town_CityPlanner)
				{
					if (nextStructure != null)
					{
						nextStructure.Shutdown();
						nextStructure = null;
					}
					nextStructure = BuildNextStructure_CityPlannerScreen(structure);
				}
			} else
			{
				lastBuiltObjectTypeId = structure.objectTypeId;

				if (Game.currentScreenId == GameScreenId.Town_Home)
				{
					nextStructure = BuildNextObject(structure.position2D);
				} else if (Game.currentScreenId == GameScreenId.Town_CityPlanner)
				{
					nextStructure = BuildNextStructure_CityPlannerScreen(structure);
				}
			}

			if (nextStructure != null)
			{
				// The new structure is placed one offset from the previous one, without a further
				// AlignToGrid.
				nextStructure.SetPosition(structure.position2D + offset);
			}

			// Take movement back if we cant build next
			if (nextStructure == null)
			{
				Map.SetCameraWorldPos(Map.GetCameraWorldPos() - offset);
			}
			
			return true;
		}
		return false;
	}

	static void UpdateSelectedRenderObjects()
	{
		for (int selectionIndex = 0; _selectedStructures != null && selectionIndex < _selectedStructures.Count; ++selectionIndex)
		{
			if (_selectedStructures[selectionIndex].renderObject != null)
			{
				_selectedStructures[selectionIndex].renderObject.UpdateSelected();
			}
		}
	}

	/// <summary>
	/// Needs at least two structures. Outside Moving it first snapshots every position into fresh
	/// start and rollback lists and enters Moving. Each offset from the primary is turned a quarter
	/// turn by its leading axis: north (0, d) becomes (-d, 0), east (d, 0) becomes (0, d), west
	/// (-d, 0) becomes (0, -d), and south (0, -d) becomes (d, 0). A mixed offset uses only its
	/// first matching branch, so (2, 3) becomes (-3, 0).
	/// </summary>
	public static void RotateMultiple()
	{
		if (_selectedStructures.Count < 2)
			return;

		if (state != State.Moving)
		{
			startStructurePositions = new List<Vector2>();
			rollBackStructurePositions = new List<Vector2>();

			while (startStructurePositions.Count < _selectedStructures.Count)
			{
				startStructurePositions.Add(Vector2.zero);
			}
			
			while (rollBackStructurePositions.Count < _selectedStructures.Count)
			{
				rollBackStructurePositions.Add(Vector2.zero);
			}

			for (int i = 0; i < _selectedStructures.Count; ++i)
			{
				startStructurePositions[i] = _selectedStructures[i].position2D;
				rollBackStructurePositions[i] = _selectedStructures[i].position2D;
			}

			state = State.Moving;
		}

		var anchor = Vector2.zero;
		for (int i = 0; i < _selectedStructures.Count; ++i)
		{
			anchor += _selectedStructures[i].position2D;
		}

		anchor = Map.AlignToMapTile( anchor / _selectedStructures.Count );

		var b = _selectedStructures[0];
		for (int i = 0; i < _selectedStructures.Count; ++i)
		{
			Vector2 pos = _selectedStructures[i].position2D - b.position2D;

			if (pos.y > 0f) // north
			{
				pos.x = -pos.y;
				pos.y = 0f;
			}
			else if (pos.x > 0f) // east
			{
				pos.y = pos.x;
				pos.x = 0f;
			}
			else if (pos.x < 0f) // west
			{
				pos.y = pos.x;
				pos.x = 0f;
			}
			else if (pos.y < 0f) // south
			{
				pos.x = -pos.y;
				pos.y = 0f;
			}

			pos += b.position2D;


			// The navigation grid is updated with false before and true after each move, keeping
			// it in step with the new position.
			_selectedStructures[i].UpdateNavigationGrid(false);
			_selectedStructures[i].SetPosition(pos);
			_selectedStructures[i].UpdateNavigationGrid(true);
		}

		for (int i = 0; i < _selectedStructures.Count; ++i)
		{
			// Start positions are rebased to the rotated layout, so a following drag moves the
			// rotated group rather than the old one.
			startStructurePositions[i] = _selectedStructures[i].position2D;

			_selectedStructures[i].renderObject.EnableArrows(false);
			if (i == 0)
			{
				_selectedStructures[i].renderObject.EnableArrows(true);
			}
			_selectedStructures[i].renderObject.SetSelected(true);
			if (_selectedStructures[i].renderObject != null && _selectedStructures[i].renderObject is RenderObject_Road)
			{
				(_selectedStructures[i].renderObject as RenderObject_Road).MarkNeighboringSpritesAsNeedingUpdate(_selectedStructures[i].position2D);
			}

		}

		// Resetting both values makes the next drag start fresh from the rotated positions.
		cumulativeOffset = Vector2.zero;
		startedMovingState = 0;
	}

	/// <summary>
	/// A press and release within 25 px (squared 625) counts as a click: 20 px (400) selects, 30 px
	/// (900) does not. Returns true only when the click selected something; otherwise the state is
	/// set to Unselected.
	/// </summary>
	static bool Update_SelectStructure()
	{
		if (Input.GetMouseButtonDown(0))
		{
			startMousePosition = UnityEngine.Input.mousePosition;
		}
		if (Input.GetMouseButtonUp(0))
		{
			// Did we click?
			if ((Input.mousePosition - startMousePosition).sqrMagnitude < 25.0f * 25.0f)
			{
				Vector2 screenPos = (Vector2)Input.mousePosition;

				DEObject_Structure structureToSelect = PickStructureAtScreenPosition(screenPos);
				SelectStructure(structureToSelect);
				if (_selectedStructures.Count > 0)
				{
					return true;
				} else
				{
					state = State.Unselected;
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// The tile lookup reads Input.mousePosition, snapped to the tile centre, and prefers any
	/// non-road object there over a road. When nothing is found, or only an owned road, it scans
	/// every non-road structure within 600 UI units and tests its sprite rectangle; the first hit
	/// in world order wins.
	/// </summary>
	static DEObject_Structure PickStructureAtScreenPosition(Vector2 screenPosition)
	{
		Vector2 position = Map.TouchPosToMap(Input.mousePosition);
		position.x = Mathf.Floor(position.x) + 0.5f;
		position.y = Mathf.Floor(position.y) + 0.5f;
		var data = world.GetObjectsAtPosition<DEObject_Structure>(position, 1);
		DEObject_Structure pickedStructure = (data == null || data.Count <= 0) ? null : data[0];
		
		for (int i = 0; data != null && i < data.Count; i++)
		{
			if (data[i] == null)
			{
				continue;
			}
			if (pickedStructure is DEObject_Road && !(data[i] is DEObject_Road))
			{
				pickedStructure = data[i];
			}
		}

		DEObject_Road road = (pickedStructure as DEObject_Road);
		if (pickedStructure == null || (road != null && road.ownerId >= 0))
		{
			// The y value is flipped from Unity's bottom-left screen origin before converting to
			// UI space.
			Vector2 uiPos = Map.ScreenToUI(new Vector2(screenPosition.x, Screen.height - screenPosition.y));
			for (int i = 0; i < world.ObjectCount(); i++)
			{
				DEObject_Structure structure = world.GetObjectByIndex(i) as DEObject_Structure;
				if (structure != null && structure.renderObject != null && !(structure is DEObject_Road))
				{
					Vector2 drawCallPosition = Map.MapToUI(structure.position2D);
					if ((drawCallPosition - uiPos).sqrMagnitude < 600.0f * 600.0f)
					{
						var renderObject = structure.renderObject as RenderObject_Structure;

						if (renderObject != null)
						{
							// Check if the position and dimensions of the draw call contains the mouse position

							UIControl_DrawCall drawCall = renderObject.GetDrawCall();
							if (drawCall != null)
							{
								UIControl_Sprite sprite = drawCall.FindControl<UIControl_Sprite>(true);
								if (sprite != null)
								{
									Vector2 dcPos = Map.MapToUI(structure.position2D);
									Rect dcRect = sprite.combinedDimensions;
									dcRect.x += dcPos.x;
									dcRect.y += dcPos.y;

									// To make walls a bit easier to select
									if (structure is DEObject_Wall)
									{
										// Walls get their rectangle extended 15 UI units at the
										// lower-y edge.
										dcRect.y -= 15.0f;
										dcRect.height += 15.0f;
									}

									if (dcRect.Contains(uiPos))
									{
										pickedStructure = structure;
										break;
									}
								}
							}
						}
					}
				}
			}
		}
		
		return pickedStructure;
	}

	/// <summary>
	/// The fractional part of the timer gives a one-second cycle. The brightness runs from 0.9 at
	/// the cycle's ends to 1.1 at its middle; for example, a timer of 2.25 gives flash 0.25 and
	/// brightness 1.0.
	/// </summary>
	static bool Update_Selected_TintColor()
	{
		// Flash by tinting whole building
		if (_selectedStructures.Count > 0)
		{
			selectedTimer += Time.deltaTime;
			float flash = selectedTimer - (int)(selectedTimer);
			float cw = 0.9f + (1.0f - Mathf.Abs(flash - 0.5f) / 0.5f) * 0.2f;
			for (int i = 0; i < _selectedStructures.Count; i++)
			{
				if (_selectedStructures[i] != null && _selectedStructures[i].renderObject != null)
				{
					_selectedStructures[i].renderObject.ApplyTintColor(new Color(cw, cw, cw, 1.0f));
				}
			}
		}

		return true;
	}
	
	/// <summary>
	/// Disallowed when the primary's spreadsheet forbids repositioning. The press frame sets the
	/// counter to 1, each held frame adds 1, and any release resets it to 0. From the third frame
	/// on, the pointer must also be at least 10 px from the press before StartMoving is tried.
	/// </summary>
	static bool Update_Selected_StartMoving()
	{
		if (_selectedStructures.Count > 0 &&
			_selectedStructures[0].spreadsheet != null &&
			_selectedStructures[0].spreadsheet.allowRepositioning == false)
		{
			return false;
		}

		if (startedMovingState == 0)
		{
			if (Input.GetMouseButtonDown(0))
			{
				startedMovingState++;
				Update_Selected_StartMoving_startMousePos = Input.mousePosition;
			}
			return false;
		} else
		{
			if (Input.GetMouseButton(0))
			{
				startedMovingState++;
			} else
			{
				startedMovingState = 0;
			}
		}
		
		if (startedMovingState < 3)
		{
			return false;
		}
		
		if (Input.GetMouseButton(0) && _selectedStructures.Count > 0)
		{
			if ((Update_Selected_StartMoving_startMousePos - Input.mousePosition).sqrMagnitude < 10 * 10)
			{
				return false;
			}
			return StartMoving();
		}

		startedMovingState = 0;
		return false;
	}

	/// <summary>
	/// Grows both position lists to match the selection and snapshots every current position as the
	/// drag base and rollback point. Returns true only if a 1.2-sized box at the touch hits some
	/// selected structure, and then resets cumulativeOffset and the drag origin. The snapshot is
	/// taken even when it returns false.
	/// </summary>
	public static bool StartMoving()
	{
		Vector2 mapPos = Map.TouchPosToMap(Input.mousePosition);

		while (startStructurePositions.Count < _selectedStructures.Count)
		{
			startStructurePositions.Add(Vector2.zero);
		}
		
		while (rollBackStructurePositions.Count < _selectedStructures.Count)
		{
			rollBackStructurePositions.Add(Vector2.zero);
		}

		bool hitSelected = false;
		for (int i = 0; i < _selectedStructures.Count; ++i)
		{
			rollBackStructurePositions[i] = _selectedStructures[i].position2D;
			startStructurePositions[i] = _selectedStructures[i].position2D;

			if (_selectedStructures[i].outerBounds.Collide(new FShape_Rect(mapPos, Vector2.one * 1.2f)))
			{
				cumulativeOffset		= Vector2.zero;
				startMouseWorldPosition = Map.TouchPosToMap(Input.mousePosition);
				hitSelected = true;
			}
		}

		return hitSelected;
	}
	
	/// <summary>
	/// Within 15% of any screen edge while held, the map pans at base speed 100, with y scaled by
	/// the tile's height-to-width ratio. The speed factor ramps as min(time x 5, 4), so after 0.2 s
	/// it is 1 and from 0.8 s it stays at 4. Leaving the edge zone resets the ramp.
	/// </summary>
	static void Update_Moving_ScrollCamera()
	{
		// Check if we need to move camera while dragging
		if (Input.GetMouseButton(0))
		{
			// Check position
			Vector2 screenPos = (Vector2)Input.mousePosition;
			Vector2 movement = Vector2.zero;
			float percentage = 0.15f;
			float speed = 100.0f;
			if (screenPos.x < Screen.width * percentage)
			{
				movement.x = +speed;
			} else
			if (screenPos.x > Screen.width - Screen.width * percentage)
			{
				movement.x = -speed;
			}

			if (screenPos.y < Screen.height * percentage)
			{
				movement.y = -speed;
			} else
			if (screenPos.y > Screen.height - Screen.height * percentage)
			{
				movement.y = +speed;
			}
			
			if (movement.sqrMagnitude > 0.01f)
			{
				movement.y *= (float)Map.tileHeightPixels / (float)Map.tileWidthPixels;
				scrollingTime += Time.deltaTime;
				movement *= Mathf.Min(scrollingTime * 5.0f, 4.0f);
				Map.Translate(movement * Time.deltaTime);
			} else
			{
				scrollingTime = 0.0f;
			}
		}
	}

	/// <summary>
	/// A press off every selected structure (1x1 box test) enters pan mode and records where it
	/// began.
	/// </summary>
	static bool Update_Moving_CheckIfCanMoveCamera()
	{
		// Handle canMoveCamera
		if (_selectedStructures.Count > 0 && Input.GetMouseButtonDown(0))
		{
			Vector2 mapPos = Map.TouchPosToMap(Input.mousePosition);
			for (int i = 0; i < _selectedStructures.Count; ++i)
			{
				if (_selectedStructures[i].outerBounds.Collide(new FShape_Rect(mapPos, Vector2.one)))
				{
					return false;
				}
			}
			canMoveCamera = true;
			moveCameraInitial = Input.mousePosition;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Works on exactly one structure. If the spot is obstructed, a multi-build is cancelled, which
	/// returns its stock, while a single build stays selected. Otherwise a create message is sent
	/// with the type, position and id. Whether accepted or not, the local placeholder is shut down
	/// and deselected. When asked, and the type allows it, the next copy is then started one tile
	/// on.
	/// </summary>
	public static DEObject_Structure CommitBuild(bool allowBuildNextObject = false)
	{
		if (_selectedStructures.Count != 1)
		{
			DEDebug.LogError("Can only build one structure at a time.");
			return null;
		}

		DEObject_Structure structure = _selectedStructures[0];
		if (structure == null)
		{
			return null;
		}

		if (!structure.CanExistAtCurrentPosition())
		{
			AudioManager.Play("ui_structure_cannot_place");
			UserMessages.ReportId("cannot_create_obstructed");

			if (structure != null && structure.allowBuildMultiple)
			{
				CancelBuild();
			}

			return null;
		}

		DEObjectData data = new DEObjectData();
		data.SetString("id", "create");
		data.SetString("objectTypeId", structure.objectTypeId);
		data.SetVector2("pos", structure.position2D);
		data.SetInt("objectId", structure.id);

		bool allowBuildMultiple = false;
		Vector2 buildNextPosition = structure.position2D;

		if (sendMessageFunc(data))
		{
			AudioManager.Play("ui_structure_build");
			lastBuiltObjectTypeId = structure.objectTypeId;
			// A fresh prototype from the factory supplies the type's allowBuildMultiple, since the
			// placeholder is shut down just below.
			DEObject_Structure prototype = DEObjectFactory.Create<DEObject_Structure>(structure.objectTypeId);
			allowBuildMultiple = prototype.allowBuildMultiple;
		} else
		{
			AudioManager.Play("ui_structure_cannot_place");
		}
		
		structure.Shutdown();
		SelectStructure(null);

		if (allowBuildNextObject)
		{
			if (allowBuildMultiple)
			{
				return BuildNextObject(buildNextPosition);
			}
		}
		return null;
	}

	/// <summary>
	/// Continues a line of copies one tile past lastWallPosition. A change in x wins over a change
	/// in y, and with no change the step is -1 in y. Example: previous (3.5, 7.5), last (4.5, 7.5)
	/// gives (5.5, 7.5).
	/// </summary>
	public static DEObject_Structure BuildNextObject(Vector2 lastWallPosition)
	{
		wallPosition0 = wallPosition1;
		wallPosition1 = lastWallPosition;

		Vector2 delta = lastWallPosition;
		if (wallPosition0.x < wallPosition1.x)
		{
			delta.x += 1;
		} else if (wallPosition0.x > wallPosition1.x)
		{
			delta.x -= 1;
		} else if (wallPosition0.y < wallPosition1.y)
		{
			delta.y += 1;
		} else
		{
			delta.y -= 1;
		}

		return BuildStructureAtPosition(lastBuiltObjectTypeId, delta);
	}
	
	/// <summary>
	/// Acts only in build mode. On the city planner, the unbuilt structure's descriptor is returned
	/// to its stock, and the structures bar is rebuilt when that stock had been empty. Every
	/// selected structure is then shut down and the selection cleared.
	/// </summary>
	public static void CancelBuild()
	{
		DEObject_Structure structure = (_selectedStructures == null || _selectedStructures.Count <= 0 ? null : _selectedStructures[0]);
		if (buildSelectedStructure && structure != null && Game.currentScreenId == GameScreenId.Town_CityPlanner)
		{
			DEObjectQuantity quantity = (Game.currentScreen as GameScreen_Town_CityPlanner).GetObjectQuantity(structure.objectTypeId, structure.level);
			if (quantity != null)
			{
				DEObjectDescriptor descr = DEObjectDescriptor.FromObject(structure);
				if (quantity.Peek() == null)
				{
					quantity.Add(descr);
					(Game.currentScreen as GameScreen_Town_CityPlanner).RebuildStructuresBar();
				} else
				{
					quantity.Add(descr);
				}
			}
		}
		
		if (buildSelectedStructure && _selectedStructures.Count > 0)
		{
			for (int i = 0; i < _selectedStructures.Count; ++i)
			{
				_selectedStructures[i].Shutdown();
			}

			SelectStructure(null);
		}
	}

	public static void CancelMoving()
	{
		// GetMovingStructures returns a list in every state, so this always runs. It restores each
		// structure that has a rollback entry, refreshes road neighbours at the restored spots,
		// then clears the selection.
		if (GetMovingStructures() != null)
		{
			for (int i = 0; i < _selectedStructures.Count; ++i)
			{
				if (rollBackStructurePositions.Count > i)
				{
					_selectedStructures[i].UpdateNavigationGrid(false);
					_selectedStructures[i].SetPosition(rollBackStructurePositions[i]);
					_selectedStructures[i].UpdateNavigationGrid(true);
					_selectedStructures[i].renderObject.Reposition();
				}
			}
			
			for (int i = 0; i < _selectedStructures.Count; ++i)
			{
				if (_selectedStructures[i].renderObject != null && _selectedStructures[i].renderObject is RenderObject_Road)
				{
					(_selectedStructures[i].renderObject as RenderObject_Road).MarkNeighboringSpritesAsNeedingUpdate(_selectedStructures[i].position2D);
				}
			}
			
			SelectStructure(null);
		}
	}

	public static void CancelStructureActions()
	{
		// Build is cancelled first, so placeholder structures are shut down and returned to stock
		// before the rollback sees the selection.
		CancelBuild();
		CancelMoving();
	}

	/// <summary>
	/// Handles a release off every selected structure; a release on them keeps the drag going. In
	/// build mode the release commits the build. Otherwise one invalid spot rolls the whole group
	/// back. One structure sends moveStructure; several send bulk_move with indexed keys objectId0,
	/// position0, objectId1 and so on. A rejected message rolls back. On success each structure
	/// gets an effect and sound by width, where later thresholds override earlier ones: width 3.5
	/// gives 3x3, and a width below 1 keeps Small.
	/// </summary>
	static bool Update_Moving_StopMoving()
	{
		if (Input.GetMouseButtonUp(0))
		{
			Vector2 mapPos = Map.TouchPosToMap(Input.mousePosition);
			bool match = false;
			for (int i = 0; i < _selectedStructures.Count; ++i)
			{
				if (_selectedStructures[i].outerBounds.Collide(new FShape_Rect(mapPos, Vector2.one)))
				{
					match = true;
					break;
				}
			}

			if (match == false)
			{
				// This selected structure was moved
				if (_buildSelectedStructure)
				{
					CommitBuild(false);
					return true;
				}

				for (int i = 0; i < _selectedStructures.Count; ++i)
				{
					if (!_selectedStructures[i].CanExistAtCurrentPosition())
					{
						AudioManager.Play("ui_structure_cannot_place");
						if (!_buildSelectedStructure)
						{
							CancelMoving();
						}
						return true;
					}
				}

				DEObjectData data = new DEObjectData();
				if (_selectedStructures.Count == 1)
				{
					data.SetString("id", "moveStructure");
					data.SetInt("objectId", _selectedStructures[0].id);
					data.SetVector2("position", _selectedStructures[0].position2D);
				}
				else
				{
					data.SetString("id", "bulk_move");
					for(int i = 0; i < _selectedStructures.Count; ++i)
					{
						data.SetInt("objectId"+i, _selectedStructures[i].id);
						data.SetVector2("position"+i, _selectedStructures[i].position2D);
					}
				}

				if (!sendMessageFunc(data))
				{
					AudioManager.Play("ui_structure_cannot_place");
					CancelMoving();
				} else
				{
					for (int i = 0; i < _selectedStructures.Count; ++i)
					{
						string effectId = "Effects/PlaceBuilding_Small";
						string audioId = "ui_movebuilding_small";
						if (_selectedStructures[i].outerBounds.size.x >= 1)
						{
							effectId = "Effects/PlaceBuilding_1x1";
							audioId = "ui_movebuilding_1x1";
						}
						if (_selectedStructures[i].outerBounds.size.x >= 2)
						{
							effectId = "Effects/PlaceBuilding_2x2";
							audioId = "ui_movebuilding_2x2";
						}
						if (_selectedStructures[i].outerBounds.size.x >= 3)
						{
							effectId = "Effects/PlaceBuilding_3x3";
							audioId = "ui_movebuilding_3x3";
						}
						if (_selectedStructures[i].outerBounds.size.x >= 4)
						{
							effectId = "Effects/PlaceBuilding_4x4";
							audioId = "ui_movebuilding_4x4";
						}
						if (_selectedStructures[i].outerBounds.size.x >= 5)
						{
							effectId = "Effects/PlaceBuilding_5x5";
							audioId = "ui_movebuilding_5x5";
						}
						if (_selectedStructures[i].outerBounds.size.x >= 6)
						{
							effectId = "Effects/PlaceBuilding_6x6";
							audioId = "ui_movebuilding_6x6";
						}
						if (_selectedStructures[i].outerBounds.size.x >= 7)
						{
							effectId = "Effects/PlaceBuilding_7x7";
							audioId = "ui_movebuilding_7x7";
						}
						
						RenderObjectManager.CreatePrefabEffect(effectId, _selectedStructures[i].position2D, 1.0f);
						AudioManager.Play(audioId, _selectedStructures[i]);
						
						if (_selectedStructures[i] is DEObject_Road && _selectedStructures[i].renderObject != null)
						{
							(_selectedStructures[i].renderObject as RenderObject_Road).MarkNeighboringSpritesAsNeedingUpdate();
						}
					}
				}
				SelectStructure(null);
				state = State.Unselected;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Invalid spots are tinted red and valid ones white. Each draw call's local z is also set to a
	/// fixed value every frame while moving.
	/// </summary>
	static void Update_Moving_TintColor()
	{
		if (_selectedStructures.Count == 0)
		{
			return;
		}

		for (int i = 0; i < _selectedStructures.Count; ++i)
		{
			if (_selectedStructures[i].renderObject != null)
			{
				if (!_selectedStructures[i].CanExistAtCurrentPosition())
				{
					_selectedStructures[i].renderObject.ApplyTintColor(new Color(1.0f, 0.2f, 0.2f, 1.0f));
				} else
				{
					_selectedStructures[i].renderObject.ApplyTintColor(Color.white);
				}
				
				UIControl_DrawCall drawCall = _selectedStructures[i].renderObject.GetDrawCall();
				if (drawCall != null)
				{
					Vector3 localPos = drawCall.GetGameObject().transform.localPosition;
					localPos.z = 973.02f;
					drawCall.GetGameObject().transform.localPosition = localPos;
				}

			}
		}
	}

	/// <summary>
	/// Returns null when the factory cannot create the type; otherwise the structure gets level 1
	/// and id -1 before placement.
	/// </summary>
	public static DEObject_Structure BuildStructureAtPosition(string objectTypeId, Vector2 pos)
	{
		DEObject_Structure structure = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);
		if (structure == null)
		{
			return null;
		}
		structure.level = 1;
		structure.id = -1;
		return Input_StructureMovement.BuildStructureAtPosition(structure, pos);
	}
	
	/// <summary>
	/// Attaches the structure to the current GameScreen_Town world with full hit points and a
	/// render object. It then positions it, snaps it to the grid and selects it in build mode,
	/// which puts the machine in Moving.
	/// </summary>
	public static DEObject_Structure BuildStructureAtPosition(DEObject_Structure s, Vector2 pos)
	{
		if (s != null)
		{
			s.world = (Game.currentScreen as GameScreen_Town).world;
			s.hitPoints = s.CalcMaxHitPoints();
			s.CreateRenderObject();
			s.SetPosition(pos);
			s.AlignToGrid();
			SelectStructure(s, true);
			return s;
		}
		return null;
	}
}
