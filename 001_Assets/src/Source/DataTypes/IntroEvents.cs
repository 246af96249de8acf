/*
 * Defines the scripted steps of an intro sequence. Each step's Update() returns true once the step
 * is done. The abstract base class supplies static helpers. They build and remove a character
 * overlay, a talk bubble and arrow indicators in Game.uiDrawCall, finding each control by a string
 * id. Some subclasses act once and return true straight away. Others keep per-instance state
 * across calls, such as timers, first-call flags and captured start values, and finish later on
 * time, input or world conditions. Steps share global state through UIGroupState flags, the Map
 * camera and the intro screen's gamePaused flag. A talk bubble is only added under an existing
 * "character_overlay", so a character must be shown before a bubble can appear.
 */
using UnityEngine;
using Priralin;

public abstract class IntroEvent {
    public enum COverlayAlignment {
        Top,
        Center,
        Bottom
    }
	
	/// <summary>
	/// Returning false keeps the event unfinished, so events that count down or wait on input rely
	/// on Update being called again.
	/// </summary>
	public abstract bool Update();
	
	/// <summary>
	/// When the current screen is another type, this logs an error and returns null, and the
	/// pause/resume events that dereference it would then throw.
	/// </summary>
	protected static GameScreen_Town_Battle_Attack_Intro introScreen {
		get {
			GameScreen_Town_Battle_Attack_Intro result = (Game.currentScreen as GameScreen_Town_Battle_Attack_Intro);
			if (result == null) {
				DEDebug.LogError("Current screen is not the intro screen!");
			}
			return result;
		}
	}
	
	/// <summary>
	/// Does nothing when no overlay exists. The slide direction flag is true when the left inner
	/// container is present, matching the side ShowCharacterOverlay chose.
	/// </summary>
	public static void HideCharacterOverlay() {
		UIControl_Container characterOverlay = Game.uiDrawCall.FindControl<UIControl_Container>("character_overlay", true);
		if (characterOverlay != null) {
			// Slide out and destroy the entire tree of the container
			characterOverlay.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			UIControl_Container spriteControl = characterOverlay.FindControl<UIControl_Container>("character_sprite_dc", true);
			if (spriteControl != null) {
				spriteControl.AddHandler(new UIHandler_SlideOut(characterOverlay.FindControl<UIControl_Container>("character_overlay_inner_left", true) != null));
			}
		}
	}

    /// <summary>
    /// Hides any current overlay first so the old one fades out instead of a second one simply
    /// being added on top.
    /// </summary>
    public static void ShowCharacterOverlay(bool leftAligned, COverlayAlignment alignment = COverlayAlignment.Top)
    {
        string containerId;
        string spriteOffset = null;
        if (leftAligned) {
            containerId = "character_overlay_inner_left";
            spriteOffset = "5%ss,";
        } else {
            containerId = "character_overlay_inner_right";
            spriteOffset = "-5%ss,";
        }

        string alignedOffset = null;
        switch(alignment)
        {
            case COverlayAlignment.Top:
                alignedOffset = "-25%ss";
                break;
            case COverlayAlignment.Center:
                alignedOffset = "-15%ss";
                break;
            case COverlayAlignment.Bottom:
                alignedOffset = "25%ss";
                break;
            // Only values outside the three named members reach this branch, and it reuses the
            // Center offset.
            default:
                alignedOffset = "-15%ss";
                break;
        }
        HideCharacterOverlay();
        UIControl_Container fullScreenOverlay = UISystem.CreateControl<UIControl_Container>("character_overlay");
        UIControl_Container innerOverlay = UISystem.CreateControl<UIControl_Container>(containerId);
        // The offset is the horizontal part followed by the vertical part. For example,
        // left-aligned with Center gives "5%ss,-15%ss", and right-aligned with Bottom gives
        // "-5%ss,25%ss".
        innerOverlay.MakeInfoUnique().offset = spriteOffset + alignedOffset;
        fullScreenOverlay.Add(innerOverlay, false);
        Game.uiDrawCall.Add(fullScreenOverlay, true);
    }
	
	/// <summary>
	/// The bubble side follows the overlay now shown: the right bubble when no left inner container
	/// exists, otherwise the left one. Nothing is shown without a "character_overlay".
	/// </summary>
	public static void ShowTalkBubble(string textId) {
		HideTalkBubble();
		
		UIControl_Container fullScreenOverlay = Game.uiDrawCall.FindControl<UIControl_Container>("character_overlay", true);
		if (fullScreenOverlay != null) {
			UIControl_Container bubble = UISystem.CreateControl<UIControl_Container>(Game.uiDrawCall.FindControl<UIControl_Container>("character_overlay_inner_left", true) == null ? "talk_bubble_right" : "talk_bubble_left");
			if (bubble != null) {
				bubble.FindControl<UIControl_Label>("bubbleText", true).SetTextIdInChildLabels(textId);
				fullScreenOverlay.FindControl<UIControl_Container>("character_sprite", true).Add(bubble, true);
			}
		}
	}
	
	/// <summary>
	/// Both bubble ids are checked because nothing records which side was used when the bubble was
	/// shown.
	/// </summary>
	public static void HideTalkBubble() {
		UIControl_Container fullScreenOverlay = Game.uiDrawCall.FindControl<UIControl_Container>("character_overlay", true);
		if (fullScreenOverlay != null) {
			UIControl_Container bubble = fullScreenOverlay.FindControl<UIControl_Container>("talk_bubble_left", true);
			if (bubble != null) {
				bubble.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			}
			bubble = fullScreenOverlay.FindControl<UIControl_Container>("talk_bubble_right", true);
			if (bubble != null) {
				bubble.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			}
		}
	}
	
	/// <summary>
	/// Returns true only when a new arrow was added. If the container is missing or already carries
	/// the arrow, it returns false and leaves priority alone, so repeated calls don't stack
	/// priority changes.
	/// </summary>
	public static bool IndicateButton(string containerId, string arrowId, int priorityChange = -1) {
		UIControl_Container buttonContainer = Game.uiDrawCall.FindControl<UIControl_Container>(containerId, true);
		if (buttonContainer != null) {
			UIControl_Container arrowControl = buttonContainer.FindControl<UIControl_Container>(arrowId, true);
			if (arrowControl == null) {
				// Increase the button priority
				if (buttonContainer.FindControl<UIControl_Button>(true) != null) {
					// A negative change sets an absolute priority of 50. Zero or more is added to
					// the current priority, so the soft variant's 0 leaves it unchanged.
					if (priorityChange < 0) {
						buttonContainer.FindControl<UIControl_Button>(true).MakeInfoUnique().interactionPriority = 50;
					} else {
						buttonContainer.FindControl<UIControl_Button>(true).MakeInfoUnique().interactionPriority += priorityChange;
					}
				}
	
				// Indicate the button
				buttonContainer.Add(UISystem.CreateControl<UIControl_Container>(arrowId), true);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Acts only when the arrow is present, so calling it twice lowers priority once. With the
	/// default -1 it subtracts exactly 1, so a button raised to 50 ends at 49.
	/// </summary>
	public static bool StopIndicatingButton(string containerId, string arrowId, int priorityChange = -1,  bool stopAutoRepeat = false) {
		UIControl_Container buttonContainer = Game.uiDrawCall.FindControl<UIControl_Container>(containerId, true);
		if (buttonContainer != null && buttonContainer.FindControl<UIControl_Container>(arrowId, true) != null) {
			// Reduce the button priority
			UIControl_Button button = buttonContainer.FindControl<UIControl_Button>(true);
			if (button != null) {
				if (priorityChange < 0) {
					button.MakeInfoUnique().interactionPriority -= 1;
				} else {
					button.MakeInfoUnique().interactionPriority -= priorityChange;
				}
				if (stopAutoRepeat) {
					button.CancelAutoRepeat();
				}
			}
			
			// Destroy the indicator
			buttonContainer.FindControl<UIControl_Container>(arrowId, true).RemoveFromTree();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Passing 0 means only the arrow appears; the button's interaction priority is not touched.
	/// </summary>
	public static bool SoftIndicateButton(string containerId, string arrowId) {
		return IndicateButton(containerId, arrowId, 0);
	}
	
	/// <summary>
	/// Uses 0 to mirror SoftIndicateButton, so priority is neither lowered nor auto-repeat
	/// cancelled.
	/// </summary>
	public static bool StopSoftIndicatingButton(string containerId, string arrowId) {
		return StopIndicatingButton(containerId, arrowId, 0, false);
	}
}

#region Events

public class IE_Wait : IntroEvent {
	private float time;	
	public IE_Wait(float time) {
		this.time = time;
	}
	
	/// <summary>
	/// Counts down by the game frame length. For example, 0.5 with frames of 0.25 finishes on the
	/// second call.
	/// </summary>
	public override bool Update() {
		time -= DE.gameFrameLength;
		return (time <= 0f);
	}
}

public class IE_WaitForObjectiveNotification : IntroEvent {
	public IE_WaitForObjectiveNotification() {
	}
	
	/// <summary>
	/// Enables objective notifications on every call and never turns them back off. The event
	/// completes once any "currentObjective" control exists in the draw call tree.
	/// </summary>
	public override bool Update() {
		UIGroupState.allowObjectivesNotification = true;
		return (Game.uiDrawCall.FindControl<UIControl_Container>("currentObjective", true) != null);
	}
}
#endregion

#region Character Events
public class IE_ShowCharacter : IntroEvent {
	private bool leftAligned = true;
	private COverlayAlignment vAlignment;
	public IE_ShowCharacter(bool leftAligned = true, COverlayAlignment vAlignment = COverlayAlignment.Top) {
		this.leftAligned = leftAligned;
		this.vAlignment = vAlignment;
	}
	
	public override bool Update() {
        IntroEvent.ShowCharacterOverlay(leftAligned, vAlignment);
		return true;
	}
}

public class IE_HideCharacter : IntroEvent {
	public IE_HideCharacter() {
	}
	
	public override bool Update() {
		IntroEvent.HideCharacterOverlay();
		return true;
	}
}
#endregion

public class IE_AnalyticsFunnelEvent : IntroEvent
{
    private string funnelName;
    private string funnelStep;
    private string description;

    public IE_AnalyticsFunnelEvent(string funnelName, string funnelStep, string description)
    {
        this.funnelName = funnelName;
        this.funnelStep = funnelStep;
        this.description = description;
    }

    public override bool Update()
    {
        // Logs the same three values sent to analytics, separated by spaces.
        DEDebug.Log("Analitics Event - " + funnelName + " " + funnelStep + " " + description);
        Analytics.TrackFunnelEvent(funnelName, funnelStep, description);
        return true;
    }
}

public class IE_CloseAllPopUps : IntroEvent {
	public IE_CloseAllPopUps() {
	}

	public override bool Update() {
		PopupWindows.CloseAllPopUpWindows();
		return true;
	}
}

public class IE_CancelAllStructureActions : IntroEvent {
	public IE_CancelAllStructureActions() {
	}

	public override bool Update() {
		Input_StructureMovement.CancelStructureActions();
		
		return true;
	}
}

#region Talk Bubble Events
public class IE_ShowTalkBubble : IntroEvent {
	protected string textId;
	public IE_ShowTalkBubble(string textId) {
		this.textId = textId;
	}
	
	public override bool Update() {
		IntroEvent.ShowTalkBubble(textId);
		return true;
	}
}

/// <summary>
/// Shows its bubble on the first Update rather than in the constructor. It then ends on a tap or
/// when autoHideTime runs out, hiding the bubble either way.
/// </summary>
public class IE_ShowTalkBubbleI : IE_ShowTalkBubble {
	private float autoHideTime;
	bool displayed = false;
	bool allowTappingWithPopUpsOpen;
	/// <summary>
	/// Taps are ignored until 0.1 seconds of game frame time have passed since the first Update.
	/// </summary>
	private float allowSkipTime = 0.1f;
	
	public IE_ShowTalkBubbleI(string textId, float autoHideTime = 2, bool allowTappingWithPopUpsOpen = false) : base(textId) {
		this.autoHideTime = autoHideTime;
		displayed = false;
		this.allowTappingWithPopUpsOpen = allowTappingWithPopUpsOpen;
	}
	
	public override bool Update() {
		if (!displayed) {
			IntroEvent.ShowTalkBubble(textId);
			displayed = true;
		}
		
		allowSkipTime -= DE.gameFrameLength;
		if (allowSkipTime < 0f) {
			// The check for an existing "tapToContinueText" stops the hint being added again on
			// every call. It is only added when an "innerTextDrawCall" container exists.
			if (Game.uiDrawCall.FindControl<UIControl>("tapToContinueText", true) == null) {
                if (Game.uiDrawCall.FindControl<UIControl_Container>("innerTextDrawCall", true) != null)
                {
                    Game.uiDrawCall.FindControl<UIControl_Container>("innerTextDrawCall", true).Add(UISystem.CreateControl<UIControl>("tapToContinueText"), true);
                }
			}
			
			// GetMouseButtonUp is true only on the frame the left button is released. A tap is
			// also ignored while a "popUpWindow" is open, unless allowTappingWithPopUpsOpen is
			// set.
			if (UnityEngine.Input.GetMouseButtonUp(0) && (allowTappingWithPopUpsOpen || Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow", true) == null)) {
				IntroEvent.HideTalkBubble();
				AudioManager.Play("ui_tutorial_skip_text");
				return true;
			}
		}
		
		// This timer runs from the first call, alongside the skip delay. With the default 2 it
		// finishes after 2 seconds of frame time; with a value under 0.1 it finishes before taps
		// are accepted.
		autoHideTime -= DE.gameFrameLength;
		if (autoHideTime <= 0f) {
			IntroEvent.HideTalkBubble();
			return true;
		}
		return false;
	}
}

public class IE_HideTalkBubble : IntroEvent {
	public IE_HideTalkBubble() {
	}
	
	public override bool Update() {
		IntroEvent.HideTalkBubble();
		return true;
	}
}
#endregion Talk Bubble Events

#region General Events
public class IE_PauseGame : IntroEvent {
	public IE_PauseGame() {	
	}
	
	public override bool Update() {
		IntroEvent.introScreen.gamePaused = true;
		return true;
	}
}

public class IE_ResumeGame : IntroEvent {
	public IE_ResumeGame() {	
	}
	
	public override bool Update() {
		IntroEvent.introScreen.gamePaused = false;
		return true;
	}
}

/// <summary>
/// Holds the sequence until every structure showing a road collect bubble is connected to the
/// network and no structure is being moved.
/// </summary>
public class IE_EnsureAllBuildingsConnected : IntroEvent {
	private float timer;
	private float connectedTimer;
	
	public IE_EnsureAllBuildingsConnected() {
	}
	
	/// <summary>
	/// Copies of the five UIGroupState flags taken on the first call. They are restored only when
	/// the event finishes.
	/// </summary>
	bool _allowLeftPanel, _allowRightPanel, _allowUserMapControl, _allowObjectSelection, _allowOptionsBar;
	bool firstUpdate = true;
	public override bool Update() {
		if (firstUpdate) {
			_allowLeftPanel = UIGroupState.allowLeftPanel;
			_allowRightPanel = UIGroupState.allowRightPanel;
			_allowUserMapControl = UIGroupState.allowUserMapNavigation;
			_allowOptionsBar = UIGroupState.allowOptionsBar;
			_allowObjectSelection = UIGroupState.allowUserObjectSelection;
			// While waiting, only map navigation and object selection stay enabled, so the player
			// can move buildings but not open panels or the options bar.
			UIGroupState.allowLeftPanel = false;
			UIGroupState.allowRightPanel = false;
			UIGroupState.allowUserMapNavigation = true;
			UIGroupState.allowUserObjectSelection = true;
			UIGroupState.allowOptionsBar = false;
			firstUpdate = false;
		}

		bool allConnected = true;
		var world = Game.lastKnownHomeTown;
		for (int i = 0; i < world.ObjectCount(); i++) {
			var s = (world.GetObjectByIndex(i) as DEObject_Structure);
			// Structures without a render object or without a RenderObject_RoadCollectBubble child
			// are skipped, so they never block completion.
			if (s != null && s.renderObject != null && s.renderObject.GetFirstChild<RenderObject_RoadCollectBubble>() != null) {
				if (!s.IsConnectedToNetwork()) {
					allConnected = false;
				}
			}
		}
		if (!allConnected || Input_StructureMovement.GetMovingStructures().Count > 0) {
			// These timers use Time.deltaTime rather than DE.gameFrameLength. The timer starts at
			// 0, so the first message is reported at once and then at most every 10 seconds.
			timer -= Time.deltaTime;
			if (timer <= 0) {
				timer = 10;
				UserMessages.ReportId("ensure_buildings_connected");
			}
		} else {
			// connectedTimer is not reset when a disconnection reappears, so the 1 second counts
			// total connected time, not an unbroken stretch.
			connectedTimer += Time.deltaTime;
			if (connectedTimer > 1) {
				// Restore structure panel and bottom buttons
				UIGroupState.allowLeftPanel = _allowLeftPanel;
				UIGroupState.allowRightPanel = _allowRightPanel;
				UIGroupState.allowUserMapNavigation = _allowUserMapControl;
				UIGroupState.allowOptionsBar = _allowOptionsBar;
				UIGroupState.allowUserObjectSelection = _allowObjectSelection;
				return true;
			}

		}
		
		
		return false;
	}
}
#endregion

#region Camera Events
/// <summary>
/// Moves the map camera from wherever it is on the first Update to targetZoom and targetPos over
/// animationTime seconds of game frame time.
/// </summary>
public class IE_Camera : IntroEvent {
	private bool sInterpolate;
	private float targetZoom;
	protected Vector2 targetPos;
	private float animationTime;	
	private Vector2 initialPos;
	private float initialZoom;
	private float currentTime;
	private bool initialised;
	private bool allowCameraBreak;
	/// <summary>
	/// Any value above 0 makes zoom go to this point and back down in two halves; the default -1
	/// keeps the plain path.
	/// </summary>
	private float cameraHighPoint = -1;
	
	public IE_Camera(float targetZoom, Vector2 targetPos, float animationTime, bool sInterpolate = true, bool allowCameraBreak = false) {
		this.targetPos = targetPos;
		this.targetZoom = targetZoom;
		this.animationTime = animationTime;
		this.sInterpolate = sInterpolate;
		this.allowCameraBreak = allowCameraBreak;
	}	
	
	//Use this if you would like to define a cameraHighPoint so the camera goes in a U shape instead
	public IE_Camera(float targetZoom, Vector2 targetPos, float animationTime, float cameraHighPoint, bool sInterpolate = true, bool allowCameraBreak = false) {
		this.targetPos = targetPos;
		this.targetZoom = targetZoom;
		this.animationTime = animationTime;
		this.cameraHighPoint = cameraHighPoint;
		this.sInterpolate = sInterpolate;
		this.allowCameraBreak = allowCameraBreak;
	}
	
	public override bool Update() {
		if (!initialised) {
			initialZoom = Map.zoomToTiles;
			initialPos = Map.GetCameraWorldPos();
			currentTime = 0;
			initialised = true;
		}
		
		currentTime += DE.gameFrameLength;
		// Progress is clamped to 1. For example, animationTime 2 and currentTime 0.5 give 0.25.
		float progress = DE.Min(1, (currentTime / animationTime));
		if (cameraHighPoint > 0) {
        	// Each half is rescaled to 0..1. Progress 0.25 is halfway from the start zoom to the
        	// high point, and 0.75 is halfway from the high point to targetZoom.
        	if (progress < 0.5f){
            	Map.zoomToTiles = DE.SInterpolate(initialZoom, cameraHighPoint, progress * 2);
        	} else {
				Map.zoomToTiles = DE.SInterpolate(cameraHighPoint , targetZoom, (progress - 0.5f) * 2);				
			}
		} else if (sInterpolate) {
			Map.zoomToTiles = DE.SInterpolate(initialZoom , targetZoom, progress);
		} else {
			// Without smooth interpolation, zoom and position ease in cubically: progress 0.5
			// gives a factor of 0.125.
			Map.zoomToTiles = DE.Interpolate(initialZoom , targetZoom, progress * progress * progress);
		}
		if (sInterpolate) {
			Map.SetCameraWorldPos(DE.SInterpolate(initialPos, targetPos, progress));
		} else {
			Map.SetCameraWorldPos(DE.Interpolate(initialPos, targetPos, progress * progress * progress));
		}
		// Ends after animationTime has been exceeded or, when allowed, as soon as the left mouse
		// button is held or any touch is active.
		return currentTime > animationTime || (allowCameraBreak && (UnityEngine.Input.GetMouseButton(0) || UnityEngine.Input.touchCount > 0));
	}
}

/// <summary>
/// Camera zoom 9 over 2 seconds, re-targeted each call to the vehicle's current position, so the
/// camera keeps following it after the move completes.
/// </summary>
public class IE_TrackVehicle : IE_Camera {
    public delegate DEObject_Vehicle PickObjectToFollowFunc();
	private DEObject_Vehicle vehicle;
	private PickObjectToFollowFunc func;
	/// <summary>
	/// A positive timeout ends tracking once it runs out; -1 disables it.
	/// </summary>
	public float timeout = -1;
	
	public IE_TrackVehicle(PickObjectToFollowFunc func) : base(9, Vector2.zero, 2, true, false) {
		this.func = func;
	}
	
	public override bool Update() {
		// The vehicle is picked once and kept. If the picker returns null on the first call, the
		// event ends immediately.
		if (vehicle == null) {
			vehicle = func();
		}
		if (vehicle == null) {
			return true;
		}
		targetPos = vehicle.position2D;
		// The base result is ignored; ending depends only on the timeout and the vehicle state
		// below.
		base.Update();
		if (timeout > 0) {
			timeout -= DE.gameFrameLength;
			if (timeout < 0) {
				return true;
			}
		}
		// The picker is called again each frame. Tracking ends when it returns null or the kept
		// vehicle leaves all three structure-related states.
		if (func() == null || (vehicle.stateMachine.currentStateId != (int)DEObject_Vehicle.VehicleStates.GO_TO_STRUCTURE &&
			vehicle.stateMachine.currentStateId != (int)DEObject_Vehicle.VehicleStates.STRUCTURE_BUILDING &&
			vehicle.stateMachine.currentStateId != (int)DEObject_Vehicle.VehicleStates.STRUCTURE_UPGRADING)) {
			return true;
		}
		return false;
	}
}

public class IE_Camera_FocusOnBuilding : IE_Camera {
    public delegate DEObject_Structure PickBuildingFunc();
	private DEObject_Structure building;
	PickBuildingFunc func;
	private const float finalZoom = 8.86f;
	
	/// <summary>
	/// Moves to zoom 8.86 over 2 seconds. The building is picked on the first call, and its
	/// position becomes the target on every call.
	/// </summary>
	public IE_Camera_FocusOnBuilding(PickBuildingFunc func) : base(finalZoom, Vector2.zero, 2, true, false) {
		this.func = func;
	}
	
	public override bool Update() {
		if (building == null) {
			building = func();
		}
		targetPos = building.position2D;
		return base.Update();
	}
}

public class IE_TrackVan : IE_TrackVehicle {
	/// <summary>
	/// Follows the first van found in the intro screen's world, using IE_TrackVehicle's completion
	/// rules.
	/// </summary>
	public IE_TrackVan() : base(() => { return IntroEvent.introScreen.world.RetrieveFirst<DEObject_Vehicle_Van>(); } ) {
	}

}
/// <summary>
/// Behaves exactly like IE_TrackVan.
/// </summary>
public class IE_TrackVan_Ending : IE_TrackVan {	
	public IE_TrackVan_Ending() {
	}
}
#endregion

/// <summary>
/// Wraps a predicate that is called until it returns true.
/// </summary>
public class IE_Delegate : IntroEvent {
    public delegate bool Action();
	private Action action;
	private float timeOut = -1f;

	public IE_Delegate(Action action, float timeOut = -1f) {
		this.timeOut = timeOut;
		this.action = action;
		if (action == null) {
			DEDebug.LogError("action is null");
		}
	}
	public override bool Update() {
		// A positive timeOut is checked before the predicate, so on expiry the event ends without
		// calling it that frame. Zero or less disables the timeout.
		if (timeOut > 0f) {
			timeOut -= DE.gameFrameLength;
			if (timeOut <= 0f) {
				return true;
			}
		}
		return action();
	}
}
