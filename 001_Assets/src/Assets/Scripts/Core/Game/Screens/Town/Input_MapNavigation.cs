/*
 * Turns mouse or touch input into map pan and zoom each frame, keeping all gesture state in static
 * fields that ResetVariables clears. Update picks the mobile or desktop readers by platform,
 * passes the pan through a tolerance filter and a smoothing buffer, and adds zoom to Map.zoom. It
 * then translates the map by the live delta while the primary button is held, or else by a
 * decaying momentum vector, and UpdateZoomReturn finally eases zoom down from near the maximum and
 * clamps it to the minimum.
 */
using UnityEngine;

public static class Input_MapNavigation
{
    public static bool enabled = true;
    /// <summary>
    /// Momentum vector: replaced only by a larger delta and scaled by 0.91 at the end of each
    /// Update, so the map keeps gliding after release.
    /// </summary>
    static Vector2 lastTranslation = Vector2.zero;

    /// <summary>
    /// Last seen screen size; -1 means not yet recorded, so the first call only stores the size and
    /// changes nothing.
    /// </summary>
    static int _x = -1;
    static int _y = -1;

    static int prevTouchCount = 0;
    static Vector2 lastTouchPos;
    /// <summary>
    /// Pan not yet applied; SmoothenTranslation hands out 30% of it per frame and keeps the other
    /// 70%.
    /// </summary>
    static Vector2 translationLeftToDeliver = Vector2.zero;
    static bool wasDown;
    static bool tWasDown;
    static Vector2 tLastTouchPos;

    /// <summary>
    /// Passed by reference to the scroll pane's tolerance function, which keeps its running state
    /// here between frames.
    /// </summary>
    static Vector2 tolerance_Cumulative = Vector2.zero;
    static bool tolerance_ExceededTotal = false;
    static int prevTouchCountZoom = 0;
    static Vector2 prevPos0 = Vector2.zero;
    static Vector2 prevPos1 = Vector2.zero;

    public static void ResetVariables()
    {
        lastTranslation = Vector2.zero;
        _x = -1;
        _y = -1;
        tolerance_Cumulative = Vector2.zero;
        tolerance_ExceededTotal = false;
        prevTouchCountZoom = 0;
        prevPos0 = Vector2.zero;
        prevPos1 = Vector2.zero;
        prevTouchCount = 0;
        lastTouchPos = Vector2.zero;
        wasDown = false;
        tWasDown = false;
        tLastTouchPos = Vector2.zero;
    }

    static void UpdateChangedDimension()
    {
        if (_x == -1)
        {
            _x = Screen.width;
            _y = Screen.height;
        }
        if (_x != Screen.width || _y != Screen.height)
        {
            Map.zoom = Map.zoom;
            _x = Screen.width;
            _y = Screen.height;
        }
    }

    public static void Update()
    {
        // Runs before the early return, so a screen size change is noticed even while navigation
        // is disabled.
        UpdateChangedDimension();

		if (!enabled || !UIGroupState.allowUserMapNavigation || Game.uiCurrentInteractionPriority > 0 || UIHandler_AnyInteraction.check)
			return;

		float zoomChange = 0;
        Vector2 posChange = Vector2.zero;
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player)
        {
            zoomChange = GetZoomChange_Mobile();
            posChange = GetPositionChange_Mobile();
        }
        else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            zoomChange = GetZoomChange_Editor();
            posChange = GetPositionChange_Editor();
        }
        else
        {
            // Other platforms leave both changes at zero, but the momentum and zoom return below
            // still run.
            Debug.LogError("Unsupported platform.");
        }

        posChange = ComputeTranslationWithTolerance(posChange);

        if(Mathf.Abs(zoomChange) > 0.001f)
        {
            Map.zoom += zoomChange;
        }

        posChange = SmoothenTranslation(posChange);


        // Try to preserve the direction of the lastTranslation, only update it if it becomes larger
        if (lastTranslation.sqrMagnitude < posChange.sqrMagnitude)
        {
            lastTranslation = posChange;
        }

        if (lastTranslation.sqrMagnitude > 0.001f)
        {
            // While the button is held the live delta is used; after release the stored momentum
            // takes over.
            if(Input.GetMouseButton(0))
            {
                Map.Translate(posChange);
            }
            else
            {
                Map.Translate(lastTranslation);
            }  
        }

       

        lastTranslation *= 0.91f;

        UpdateZoomReturn();
    }

    static Vector2 SmoothenTranslation(Vector2 delta)
    {
        translationLeftToDeliver += delta;
        // Example: a delta of 10 on an empty buffer returns 3 and keeps 7; with no further input
        // the next frames return 2.1, 1.47 and so on, adding up to the full 10.
        Vector2 deliver = translationLeftToDeliver * 0.30f;
        translationLeftToDeliver *= 0.7f;
        return deliver;
    }
    static Vector2 ComputeTranslationWithTolerance(Vector2 delta)
    {
        return Priralin.UIControl_ScrollPane.ComputeTranslationWithTolerance(delta, ref tolerance_Cumulative, ref tolerance_ExceededTotal);
    }

    public static void UpdateZoomReturn()
    {
        // Easing only happens when no two-finger or two-button zoom is in progress.
        if (Input.touchCount < 2)
        {
            if (!Input.GetMouseButton(0) || !Input.GetMouseButton(1))
            {
                if (Map.zoom > Map.maxZoom * 0.95f)
                {
                    // This equals zoom * 0.9975; with a max of 10, a zoom of 10 becomes 9.975 and
                    // keeps shrinking each frame until it reaches 9.5 or below.
                    Map.zoom = Map.zoom * 0.95f + Map.zoom * 0.05f * 0.95f;
                }
            }
        }
        // The minimum clamp applies every frame regardless of input.
        if (Map.zoom < Map.minZoom)
        {
            Map.zoom = Map.minZoom;
        }
    }

    static float GetZoomChange_Mobile()
    {
        // A frame where the touch count changes only records the start positions and returns 0, so
        // a new pinch never jumps.
        if (prevTouchCountZoom != Input.touchCount)
        {
            prevTouchCountZoom = Input.touchCount;
            if (Input.touchCount == 2)
            {
                prevPos0 = Input.touches[0].position;
                prevPos1 = Input.touches[1].position;
            }
            return 0;
        }
        else
        {
            if (Input.touchCount == 2)
            {
                float a;
                float b;
                float diff;
                a = (Input.touches[0].position - Input.touches[1].position).magnitude;
                b = (prevPos0 - prevPos1).magnitude;
                diff = a - b;
                prevPos0 = Input.touches[0].position;
                prevPos1 = Input.touches[1].position;

                // Example: fingers moving from 300 to 370 pixels apart give 70 / 700 = 0.1;
                // pinching inward gives a negative change.
                return diff / 700f;
            }
        }
        return 0;
    }

    static Vector2 GetPositionChange_Mobile()
    {
        // Two or more fingers pan by the average of their per-frame deltas, with y negated as in
        // the other readers.
        if (Input.touchCount >= 2)
        {
            prevTouchCount = Input.touchCount;
            Vector2 delta = Vector2.zero;
            for (int i = 0; i < Input.touches.Length; i++ )
            {
                delta += Input.touches[i].deltaPosition;
            }
            delta = delta * (1f / Input.touchCount);
            delta.y = -delta.y;
            return delta;
        }
        else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player)
        {
            // Android and WP8 reuse the mouse-based reader for one finger, only from the second
            // consecutive one-finger frame; any other frame resets its tracking so the next drag
            // starts fresh.
            if (Input.touchCount == 1)
            {
				if (prevTouchCount == 1)
				{
					return GetPositionChange_Editor();
				}
				else
					prevTouchCount = 1;
            }
            prevTouchCount = Input.touchCount;
            tLastTouchPos = Input.mousePosition;
            tWasDown = false;
            return Vector2.zero;
        }
        else
        {
            // On other mobile platforms the first frame after a touch count change returns zero to
            // avoid a jump.
            if (prevTouchCount != Input.touchCount)
            {
                prevTouchCount = Input.touchCount;
                return Vector2.zero;
            }
            if (Input.touchCount == 1)
            {
                Vector2 delta = Input.touches[0].deltaPosition;
                delta.y = -delta.y;
                return delta;
            }
        }
        return Vector2.zero;
    }


    static float GetZoomChange_Editor()
    {
        float zoomChange = 0;

        // Holding both buttons zooms by vertical drag: dragging up 60 pixels gives 60 / 300 = 0.2.
        bool set = Input.GetMouseButton(0) && Input.GetMouseButton(1);
        if (!wasDown)
        {
            // The first held frame only records the position, so it produces no zoom.
            if(set)
                lastTouchPos = Input.mousePosition;
        }

        if(set)
        {
            zoomChange = (Input.mousePosition.y - lastTouchPos.y) / 300f;
            lastTouchPos = Input.mousePosition;
            wasDown = true;
        }
        else
        {
            wasDown = false;
        }

        // SCROLL WHEEL
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if(scroll != 0)
        {
            Vector2 touchPos = Input.mousePosition;
            // The wheel only counts while the pointer is inside the window, and its value replaces
            // any drag zoom from this frame; one wheel unit gives 0.5.
            if (touchPos.x > 0 && touchPos.x < Screen.width && touchPos.y > 0 && touchPos.y < Screen.height)
            {
                zoomChange = scroll * 0.5f;
            }
        }

        return zoomChange;
    }

	static Vector2 GetPositionChange_Editor()
    {
        Vector2 posChange = Vector2.zero;

        // NORMAL SCROLL
        bool set = Input.GetMouseButton(0) && (!Input.GetMouseButton(1));
        // The first pressed frame records the start point, so the pan starts at zero rather than
        // jumping from a stale position.
        if(!tWasDown)
        {
            if(set)
                tLastTouchPos = Input.mousePosition;
        }
        if(set)
        {
            Vector2 from = tLastTouchPos;
            Vector2 to = Input.mousePosition;
            Vector2 delta = to - from;
            delta.y = -delta.y;
            posChange = delta;


            tLastTouchPos = Input.mousePosition;
            tWasDown = true;
        }
        else
        {
            tWasDown = false;
        }

        return posChange;
    }
}
