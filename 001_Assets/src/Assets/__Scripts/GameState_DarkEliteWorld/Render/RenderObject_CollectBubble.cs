/*
 * Shows a tappable collect bubble above a structure and handles taps on it. Each frame, Update
 * decides visibility from the subclass's ShouldDisplay, the home town screen, a post-collect
 * cooldown and an initial delay, then creates or fades out the bubble's draw call. Creating a draw
 * call adds the bubble to the static activeBubbles list, and destroying it removes the bubble. On
 * a left-button press, ProcessInput tests every active bubble against the mouse position, and each
 * bubble that is hit collects.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public abstract class RenderObject_CollectBubble : RenderObject
{
	/// <summary>
	/// Used both as the bubble's drawn width and height in tiles and as its tap radius.
	/// </summary>
	private float bubbleSizeTiles
	{
		get
		{
			return (!DE.isGC) ? 1.5f : 3f;
		}
	}

	public RenderObject_CollectBubble(DEObject_Structure obj) : base(obj)
	{
	}

	protected abstract bool ShouldDisplay();

	protected abstract void DoCollect();

	protected abstract string GetSpriteId();

	private bool _ShouldDisplay()
	{
		if (this._ShouldDisplay_stagger++ % 10 == 0)
		{
			this._ShouldDisplay_value = this.ShouldDisplay();
		}
		return this._ShouldDisplay_value;
	}

	public override void Update()
	{
		base.Update();
		bool shouldShow = this.ShouldDisplay();
		shouldShow = (shouldShow && Game.currentScreenId == GameScreenId.Town_Home);
		// After a collect, showTimer keeps the bubble hidden for 10 seconds.
		if (this.showTimer > 0f)
		{
			shouldShow = false;
			this.showTimer -= Time.deltaTime;
		}
		if (shouldShow)
		{
			this.randomTimer -= Time.deltaTime;
		}
		if (shouldShow && this.drawCall == null && this.randomTimer < 0f)
		{
			this.CreateDrawCall();
		}
		else if (!shouldShow && this.drawCall != null)
		{
			this.DestroyDrawCall();
		}
	}

	private void UpdateDrawCallPosition()
	{
		if (this.drawCall == null)
		{
			return;
		}
		this.drawCall.MakeInfoUnique();
		this.drawCall.info.size = Map.tileWidthPixels * this.bubbleSizeTiles + "," + Map.tileWidthPixels * this.bubbleSizeTiles;
		Vector2 bubbleUiPos = Map.MapToUI(this.deObject.position2D + this.bubbleOffsetTiles);
		this.drawCall.info.offset = bubbleUiPos.x + ", " + bubbleUiPos.y;
		this.drawCall.position = bubbleUiPos;
	}

	private void CreateDrawCall()
	{
		if (this.drawCall != null)
		{
			return;
		}
		this.drawCall = UISystem.CreateControl<UIControl_DrawCall>("extractorPopUpDrawCall");
		if (!DE.isGC)
		{
			this.drawCall.FindControl<UIControl_Sprite>("background", true).MakeInfoUnique().spriteId = "collect_popup";
		}
		this.drawCall.FindControl<UIControl_Sprite>("logo", true).MakeInfoUnique().spriteId = this.GetSpriteId();
		this.drawCall.info.zOffset = RenderZOffsets.EXTRACTOR_POPUPS;
		this.UpdateDrawCallPosition();
		Map.mapRoot.Add<UIControl_DrawCall>(this.drawCall, true, -1);
		RenderObject_CollectBubble.AddActiveBubble(this);
	}

	private void DestroyDrawCall()
	{
		if (this.drawCall != null)
		{
			// The control is handed to a fade-out handler instead of being removed at once, and
			// the reference is dropped immediately.
			this.drawCall.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
			this.drawCall = null;
		}
		RenderObject_CollectBubble.RemoveActiveBubble(this);
	}

	public override void Reposition()
	{
		base.Reposition();
		this.UpdateDrawCallPosition();
	}

	public override void Shutdown()
	{
		base.Shutdown();
		this.DestroyDrawCall();
	}

	public static void AddActiveBubble(RenderObject_CollectBubble b)
	{
		if (b == null)
		{
			DEDebug.LogError("b is null.");
			return;
		}
		if (RenderObject_CollectBubble.activeBubbles == null)
		{
			RenderObject_CollectBubble.activeBubbles = new List<RenderObject_CollectBubble>();
		}
		if (!RenderObject_CollectBubble.activeBubbles.Contains(b))
		{
			RenderObject_CollectBubble.activeBubbles.Add(b);
		}
	}

	public static void RemoveActiveBubble(RenderObject_CollectBubble b)
	{
		if (b == null)
		{
			DEDebug.LogError("b is null.");
			return;
		}
		if (RenderObject_CollectBubble.activeBubbles == null)
		{
			return;
		}
		RenderObject_CollectBubble.activeBubbles.Remove(b);
	}

	public static bool CollectBubbles()
	{
		bool result = false;
		// Every bubble is tested, so overlapping bubbles all collect on one click. A collected
		// bubble stays in the list until its next Update hides it.
		for (int i = 0; RenderObject_CollectBubble.activeBubbles != null && i < RenderObject_CollectBubble.activeBubbles.Count; i++)
		{
			if (RenderObject_CollectBubble.activeBubbles[i].ProcessCollectionFromMousePosition())
			{
				result = true;
			}
		}
		return result;
	}

	public static bool ProcessInput()
	{
		if (Input.GetMouseButtonDown(0) && RenderObject_CollectBubble.CollectBubbles())
		{
			// After a hit, the return value stays true until both mouse buttons are up and no
			// touches remain.
			RenderObject_CollectBubble.waitForNoTouches = true;
			return true;
		}
		if (RenderObject_CollectBubble.waitForNoTouches && !Input.GetMouseButton(0) && !Input.GetMouseButton(1) && Input.touchCount == 0)
		{
			RenderObject_CollectBubble.waitForNoTouches = false;
		}
		return RenderObject_CollectBubble.waitForNoTouches;
	}

	public static void Reset()
	{
		// Only the static list and flag are cleared; existing draw calls are left alone.
		RenderObject_CollectBubble.activeBubbles = null;
		RenderObject_CollectBubble.waitForNoTouches = false;
	}

	private bool ProcessCollectionFromMousePosition()
	{
		if (this.drawCall == null)
		{
			DEDebug.LogError("drawCall is null - this item shouldn't be in the active list!");
		}
		Vector2 touchPos = Map.TouchPosToMap(Input.mousePosition);
		Vector2 bubblePos = this.deObject.position2D + this.bubbleOffsetTiles;
		// Compares squared distance in map tiles with bubbleSizeTiles squared: with a radius of
		// 1.5, a touch 1 tile off on each axis gives 2 ≤ 2.25 and counts as a hit.
		if ((bubblePos - touchPos).sqrMagnitude <= this.bubbleSizeTiles * this.bubbleSizeTiles)
		{
			this.DoCollect();
			this.showTimer = 10f;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Offset in tiles from the object's position to the bubble center.
	/// </summary>
	private Vector2 bubbleOffsetTiles = (!DE.isGC) ? new Vector2(1.5f, -1.5f) : new Vector2(2.7f, -2.7f);

	public static List<RenderObject_CollectBubble> activeBubbles;

	private static bool waitForNoTouches;

	private UIControl_DrawCall drawCall;

	private float showTimer;

	/// <summary>
	/// In GC mode the first show waits a random 0–3 seconds.
	/// </summary>
	private float randomTimer = (!DE.isGC) ? 0f : (UnityEngine.Random.value * 3f);

	private int _ShouldDisplay_stagger;

	private bool _ShouldDisplay_value;
}
