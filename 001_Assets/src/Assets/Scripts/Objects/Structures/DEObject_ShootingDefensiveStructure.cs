/*
 * A defensive structure that, on each Update, keeps or picks a hostile unit within attack range
 * and fires projectile shots at it every few cycles. It acts only while not upgrading, alive,
 * connected to the network and not forceDisabled; otherwise the target is cleared. Searches for a
 * new target are throttled, and each shot spawns a projectile carrying this structure's damage,
 * plus an optional muzzle-flash sprite that lasts a couple of frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public abstract class DEObject_ShootingDefensiveStructure : DEObject_RangeDefenseStructure
{
	/// <summary>
	/// -1 marks the range as not yet loaded; Update reads it from the spreadsheet on the first
	/// tick.
	/// </summary>
	float attackRange = -1;
	public DEObject target;
	int fireTimer = 0;
	int findTargetLoadBalancer = 0;
	public bool shotThisCycle = false;
	public bool forceDisabled = false; //For tutorial only
	
	protected virtual string shootAudioId
	{
		get { return "game_guard_tower_shoot"; }
	}

	private void DoFire()
	{
		// The default origin sits 0.8 above the base, and the render object's projectile origin
		// replaces it only when a muzzle-flash sprite is configured.
		Vector3 origin = position3D + new Vector3(0, 0, 0.8f);
		string spriteId = spreadsheet.GetString("muzzleFlashSprite");
		if (spriteId!=null && spriteId.Length > 0)
		{
			origin = renderObject.GetProjectileOrigin();
			Vector3 direction = origin - position3D;
			direction.z = 0;
			CreateMuzzleFlash(spriteId, origin, direction);
		}
		DEObject_Projectile_Shot pShot = new DEObject_Projectile_Shot();
		pShot.owner = this;
		pShot.target = target;
		pShot.damageCaused = CalcDamagePerAttack();
		pShot.SetPosition(origin);
		world.AddObject(pShot);
		AudioManager.Play(shootAudioId, this);
	}

	void CreateMuzzleFlash(string spriteId, Vector3 mapPosition, Vector3 mapDirection)
	{
		UITextureAtlas atlas = GetTextureAtlas();
		UISprite sprite = atlas.FindSprite(spriteId);
		if (sprite == null)
		{
			// If the exact sprite is absent, this counts variants "_0", "_1" and so on up to the
			// first gap and picks one at random. With _0.._2 present, i is 3 and Random.Range(0,3)
			// yields 0–2. With no variants the sprite stays null.
			int i=0;
			while (atlas.FindSprite(spriteId+"_"+i) != null) ++i;
			if (i>0)
			{
				int randomNum = Random.Range(0,i);
				sprite = atlas.FindSprite(spriteId+"_"+randomNum);
			}
		}

		UIControl_DrawCall drawCall = new UIControl_DrawCall();
		drawCall.SetInfo(new UIControlInfo());
		drawCall.MakeInfoUnique();
		drawCall.info.atlasId = UISystem.MakeIdFromResourcePath(spreadsheet.atlasPath);
		drawCall.info.materialPath = spreadsheet.materialPath;
		drawCall.info.id = objectTypeId+"_"+spriteId;
		drawCall.info.size = "1,1";
		drawCall.Add(RenderObject_Structure.CreateAlignedSprite(sprite));
		Map.mapRoot.Add(drawCall);
		
		Vector2 uiPosition = Map.MapToUI(mapPosition);
		drawCall.info.offset = uiPosition.x+","+uiPosition.y;
		drawCall.position = new Vector2(uiPosition.x, uiPosition.y);
		drawCall.info.zOffset = RenderObject.ComputeZOffset(position2D)-0.01f;
		Vector2 uiDirection = Map.MapToUI(mapPosition+mapDirection);
		Vector2 delta = uiDirection-uiPosition;
		float rotationInRadians = Mathf.Atan2(delta.y, delta.x);//0'd faced right in UI
		drawCall.GetGameObject().transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotationInRadians*Mathf.Rad2Deg));
		float scale = spreadsheet.GetFloat("muzzleFlashScale", 1.0f);
		drawCall.GetGameObject().transform.localScale = Vector3.one*scale;
		drawCall.Update();
		// Detached after one update and destroyed by SelfDestructFrames after two frames.
		drawCall.parent.Remove(drawCall);
		drawCall.GetGameObject().AddComponent<SelfDestructFrames>().frames = 2;
	}

	public override void Update()
	{
		shotThisCycle = false;
		if (attackRange < 0)
			attackRange = spreadsheet.attackRange;
		base.Update();
		if (!upgrading && hitPoints > 0 && IsConnectedToNetwork() && !forceDisabled)
		{
			//If current target is invalid, find a new one
			if	(
					target == null ||
					(target.position2D - position2D).sqrMagnitude > attackRange*attackRange ||
					target.hitPoints == 0
				)
			{
				target = null;
			}

			//If still no target, shout into the void
			if (target == null)
			{
				findTargetLoadBalancer++;
				// While there is no target, a search runs only on every eighth Update.
				if (findTargetLoadBalancer >= 8)
				{
					target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>
					(
						position2D, 
						delegate(DEObject o)
						{
							DEObject_Unit u = o as DEObject_Unit;
							if (u!=null && !u.friendly && u.hitPoints > 0 && u.isTargetable)
								return true;
							return false;
						}
					);
					findTargetLoadBalancer = 0;
				}
			}

			//Fire!
			if (target != null)
			{
				if ((target.position2D - position2D).sqrMagnitude > attackRange*attackRange)
				{
					target = null;
					fireTimer = 0;
				}
				else
				{
					fireTimer++;
					// The timer must exceed cyclesPerShot, so a value of 3 fires on every fourth
					// cycle in range.
					if (fireTimer > spreadsheet.cyclesPerShot)
					{
						fireTimer = 0;
						DoFire();
						shotThisCycle = true;
					}
				}
			}
			else
			{
				fireTimer = 0;
			}
		}
		else
		{
			target = null;
		}

	}
}
