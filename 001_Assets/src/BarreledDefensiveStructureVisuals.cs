/*
 * Chooses and draws the barrel sprite for a shooting defensive structure, turning it toward the
 * current target or to random idle headings. ComputeCurrentAngle moves currentAngle at most 6
 * degrees toward the target and snaps the result to the nearest angle that has a sprite. Update
 * rebuilds the "barrel" control only when that snapped angle or the object's level changes.
 * GetCurrentSprite and GetProjectileOrigin also call ComputeCurrentAngle, and each call advances
 * the turn by one more step. The angle table is static, so it is built from the first instance's
 * atlas and shared by all instances.
 */
using UnityEngine;
using Priralin;

public class BarreledDefensiveStructureVisuals
{
	DEObject deObject;
	
	float idleTimer = 0;
	public bool useAlphaGradient;

	/// <summary>
	/// Holds the degrees 0 to 359 that have a level-1 barrel sprite, plus a final 360 entry for
	/// wrap-around.
	/// </summary>
	static int[] _availableAngles;

	/// <summary>
	/// If there is no atlas the table stays null, and the next access tries again and logs again.
	/// </summary>
	int[] availableAngles
	{
		get {
			if (_availableAngles == null)
			{
				_availableAngles = CreateAvailableAnglesArray();
				if (_availableAngles == null)
				{
					Debug.LogError("Unable to create angles array.");
				}
			}
			return _availableAngles;
		}
	}
	
	float currentAngle;
	int idleAngle = 0;
	int debugAngle = 0;
	
	string boreSpritePrefix
	{
		get {  return deObject.spreadsheet.GetString("barrelSpritePrefix", null); }
	}
	
	/// <summary>
	/// -1000 can never equal a snapped angle, so comparisons against it always report a change.
	/// </summary>
	public int currentBestAngle = -1000;
	
	public BarreledDefensiveStructureVisuals(DEObject_ShootingDefensiveStructure deObject, 
	                                         bool useAlphaGradient)
	{
		this.useAlphaGradient = useAlphaGradient;
		
		this.deObject = deObject;
		currentBestAngle = ComputeCurrentAngle ();
	}
	
	/// <summary>
	/// Example: currentAngle 0 and target 90 give 6. If sprites exist every 15 degrees, 6 snaps to
	/// 0 (diff 6 against 9), so the picture only changes once the smooth angle passes 7.5.
	/// </summary>
	int ComputeCurrentAngle()
	{
		float targetAngle = ComputeTargetAngle();
		
		const float deltaAngle = 6f; // how fast do we turn?
		currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, deltaAngle);
		return FindBestAvailableAngleFor(currentAngle);
	}

	/// <summary>
	/// The result is an angle value, not an index. The scan keeps the first entry with the smallest
	/// absolute difference. Example: 355 with {0, 90, 180, 270, 360} is 5 from 360, which is then
	/// reported as 0.
	/// </summary>
	int FindBestAvailableAngleFor(float angle)
	{
		// Brings the angle into 0..360, for example -30 becomes 330 and 370 becomes 10.
		while (angle < 0) 
		{
			angle = 360 + angle;
		}
		while (angle > 360) 
		{
			angle -= 360;
		}

		int[] angles = availableAngles;
		// With no table every angle maps to 0.
		if (angles == null)
		{
			return 0;
		}

		float closestDiff = 360f;
		int closestIndex = 0;

		for (int i = 0; i < angles.Length; i++)
		{
			float diff = Mathf.Abs(angle - angles[i]);
			if (diff < closestDiff)
			{
				closestDiff = diff;
				closestIndex = angles[i];
			}
		}
		
		// 360 was added without a sprite check, so it is folded onto 0.
		if (closestIndex == 360) 
		{
			closestIndex = 0;
		}

		return closestIndex;
	}

	/// <summary>
	/// -1 differs from any real level, so the first Update with a draw call always rebuilds the
	/// sprite.
	/// </summary>
	int lastLevel = -1;

	float ComputeTargetAngle()
	{
		// In the debug mode the heading advances by one degree on each call and ignores targets.
		if (PlayerPrefs.GetInt("Debug.RotateDefStructures", 0) == 1)
		{
			return FindBestAvailableAngleFor(debugAngle++);
		}

		DEObject_ShootingDefensiveStructure d = deObject as DEObject_ShootingDefensiveStructure;
		if (d != null &&
		    d.target != null) 
		{
			Vector2 diff = (d.target.position2D - d.position2D);
			// Atan2 measures counterclockwise from +x. Subtracting from 360 makes it clockwise,
			// then 45 is added. Example: a target due +x gives 0, then 360, then 405, which
			// normalizes to 45.
			float goalAngle = Mathf.Rad2Deg * Mathf.Atan2(diff.y, diff.x);
			goalAngle = 360f - goalAngle;
			goalAngle += 45f;
			return FindBestAvailableAngleFor(goalAngle);
		}
		else 
		{
			// idleTimer starts at 0, so the first idle call picks a heading at once and waits 3 to
			// 6 seconds before the next one.
			idleTimer -= Time.deltaTime;
			
			
			if (idleTimer <= 0)
			{
				idleTimer = NextChange();
				
				idleAngle = FindBestAvailableAngleFor(UnityEngine.Random.value * 360f);
			}
			
			return idleAngle;
		}
	}
	
	int[] CreateAvailableAnglesArray()
	{
		UITextureAtlas ta = (deObject as DEObject_Structure).GetTextureAtlas();
		if (ta != null)
		{

			System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
			
			for (int i = 0; i < 360; i++)
			{				
				// D4 zero-pads, so 7 becomes "0007". Only level-1 sprites decide which angles are
				// available.
				if (ta.FindSprite(boreSpritePrefix + "_L1_" + 
				                  i.ToString("D4")) != null)
				{
					list.Add(i);
				}
			}
			
			// The wrap around
			list.Add(360);
			
			return list.ToArray();
		}
		return null;
	}
	
	static float NextChange()
	{
		return (UnityEngine.Random.value * 3f) + 3f;
	}
	
	/// <summary>
	/// A level of 0 or below is treated as 1. If a level has no sprite, lower levels are tried down
	/// to 1. Example: level 3 with no L3 sprite uses L2.
	/// </summary>
	UISprite GetCurrentSprite()
	{
		int lvl = deObject.level;
		if (lvl <= 0) lvl = 1;

		UITextureAtlas ta = (deObject as DEObject_Structure).GetTextureAtlas();
		while (ta != null && lvl > 0)
		{
			string spriteId = boreSpritePrefix + "_L" + lvl + "_" + 
				ComputeCurrentAngle().ToString("D4");
			UISprite sprite = ta.FindSprite(spriteId);
			if (sprite != null)
			{
				return sprite;
			}
			lvl--;
		}
		
		DEDebug.LogError("Unable to find bore sprite for " + deObject.objectTypeId + " level " + deObject.level);
		
		return null;
	}
	
	void UpdateSprite(UIControl_DrawCall drawCall)
	{
		if (drawCall != null)
		{
			UISprite sprite = GetCurrentSprite();
			
			if (sprite != null)
			{
				UIControl_Sprite activeSprite = drawCall.FindControl<UIControl_Sprite>("barrel", true);
				
				if (activeSprite == null)
				{
					// The control is created only when the draw call has no "barrel" control yet.
					// Later calls reuse it.
					activeSprite = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
					activeSprite.MakeInfoUnique();
					activeSprite.info.id = "barrel";
					activeSprite.alphaGradient = useAlphaGradient;
				}
				
				activeSprite.info.spriteId = sprite.id;
				activeSprite.info.preserveSpriteDimensions = true;
				// The sprite's own offsets are negated and written as an "x,y" string.
				activeSprite.info.offset = (-sprite.GetXOffset()) + "," + (-sprite.GetYOffset());
				// Detaching first means re-adding does not leave the control in two trees.
				activeSprite.RemoveFromTree();
				drawCall.Add(activeSprite, true);
				drawCall.Rebuild();
			}
			else
			{
				DEDebug.LogError("Unable to locate barrel sprite " + deObject.objectTypeId + " level " + deObject.level);
				GetCurrentSprite();
			}
		}
	}

	public Vector3 GetProjectileOrigin()
	{
		// Falls back to the object's position when the sprite has no "proj_origin" point.
		Vector3 result = deObject.position3D;

		UISprite sprite = GetCurrentSprite();
		if (sprite != null && 
		    sprite.geometryData != null && 
		    sprite.geometryData.pointCount > 0)
		{
			UISprite3DPoint point = sprite.geometryData.GetPointById("proj_origin");
			if (point != null)
			{
				result += point.Get();
			}
		}

		return result;
	}

	public void Update(RenderObject ro)
	{
		UIControl_DrawCall drawCall = ro.GetDrawCall();
		if (drawCall != null)
		{
			int newBest = ComputeCurrentAngle();
			if (newBest != currentBestAngle || ro.GetDEObject().level != lastLevel)
			{
				UpdateSprite(drawCall);
				currentBestAngle = newBest;
				lastLevel = ro.GetDEObject().level;
			}
		}
		else
		{
			// Resetting both trackers makes the sprite rebuild as soon as a draw call exists
			// again.
			currentBestAngle = -1000;
			lastLevel = -1;
		}

		if (ro != null && 
		    ((deObject as DEObject_ShootingDefensiveStructure).shotThisCycle))
		{
			// When the structure fires in this cycle it gets a 0.1 second pulse. An existing pulse
			// handler is restarted rather than stacked.
			RenderObjectHandler_QuickScale handler = ro.FindFirstHandler<RenderObjectHandler_QuickScale>();
			if (handler == null)
			{
				RenderObjectHandler_QuickScale qs = new RenderObjectHandler_QuickScale();
				qs.growBy = .1f;
				qs.totalTime = .1f;
				ro.AddHandler(qs);
			}
			else 
			{
				handler.Reset();
			}
		}
	}
}
