using System;
using System.IO;
using UnityEngine;
using Priralin;

public abstract class DEObject_Unit : DEObject
{
	public const int STATE_IDLE = StateId.Idle, STATE_DIE = StateId.Dead;
	/// <summary>
	/// true if a unit belonging to your world, false if an enemy
	/// </summary>
	public bool friendly;
	
	/// <summary>
	/// null if unit does not belong to a house, non-null if it does
	/// </summary>
	public DEObject_UnitStorage house;
	
	/// <summary>
	/// -1 means no house. RegisterKilledUnit skips enemy units whose houseId is negative.
	/// </summary>
	public int houseId = -1;

	private bool registeredKilled = false;

	public DEObject_Unit()
	{
		// The collision radius from the spreadsheet sets a circle shape. outerBounds relies on it
		// being a circle.
		_stateMachine = new UnitStateMachine();

		float r = spreadsheet.collisionRadius;
		shape = new FShape_Circle(r);

		hitPoints = CalcMaxHitPoints();
		_takeHitParticleEffectType = "Effects/TakeHit_Character";

		_takeHitSoundEffectType = "character_take_hit";

	}

	/// <summary>
	/// targetObject is the enemy this object targets when it attempts an attack.
	/// </summary>
	private DEObject _targetObject = null;
	public DEObject targetObject
	{
		get
		{
			return _targetObject;
		}
		set
		{
			DEObject_Unit u = value as DEObject_Unit;
			// These checks only log. The value is always assigned. Medics may target friendly
			// units, and only friendly non-builder units are flagged for structures.
			if(u != null && u.friendly == friendly && !(this is DEObject_Unit_Medic))
			{
				DEDebug.LogErrorWithStackTrace("Targetting a friendly unit!");
			}

			if(value is DEObject_Structure && (friendly && !(this is DEObject_Unit_NPC_Builder)))
			{
				DEDebug.LogErrorWithStackTrace("Targetting a friendly structure!");
			}

			if(this is DEObject_Unit_Sniper && value is DEObject_Prison)
			{
				DEDebug.LogErrorWithStackTrace("Sniper targetting prison!");
			}

			_targetObject = value;
		}
	}

	/// <summary>
	/// _animPlayer (SpriteAnimPlayer) plays the visual representation for the unit.
	/// 
	/// Do not reference this field directly.  Instead, use the animPlayer property.
	/// 
	/// </summary>
	public SpriteAnimPlayer _animPlayer = null;
	private int _animPlayerLevel = -1;
	
	/// <summary>
	/// animPlayer (SpriteAnimPlayer) plays the visual representation for the unit.  When
	/// _animPlayer is not instantiated or the unit's level has changed, a new one is created
	/// and the state of the previous animation is restored on it.
	/// </summary>
	public SpriteAnimPlayer animPlayer
	{
		get
		{
			// A new player is built when none exists or the unit's level changed since it was
			// built.
			if(this._animPlayer != null && this.level == this._animPlayerLevel)
				return this._animPlayer;

			// Try to preserve the state of the old sprite animation
			string animName = null;
			int frameNumber = -1;
			Facing facing = Facing.None;
			bool isAnimLooping = false;
			if (this._animPlayer != null) {
				animName = this._animPlayer.currentAnimName;
				frameNumber = this._animPlayer.GetCurrentFrameNumber();
				facing = this._animPlayer.currentAnimFacing;
				isAnimLooping = this._animPlayer.isAnimLooping;
			}

			// create a new sprite animation
			this._animPlayer = SpriteAnimPlayer.Create(this.spreadsheet.atlasPath, this.spreadsheet.spritePrefix);
			this._animPlayerLevel = this.level;

			// try and restore the animation state where we left off
			if (animName != null) {
				// Facing.None means the old animation had no facing, so the overload without
				// facing is used.
				if (facing != Facing.None)
					this._animPlayer.SetAnim(animName, facing, isAnimLooping);
				else
					this._animPlayer.SetAnim(animName, isAnimLooping);
				this._animPlayer.SetFrameNumber(frameNumber);
			}

			return this._animPlayer;
		}
	}
	
	/// <summary>
	/// lastHitDirection (vector2) records the direction from which the attack came from so sprites
	/// can determine whether to flinch clock-wise or counter-clock-wise.  This info is provided through
	/// TakeHit(), look at that function for more info
	/// </summary>
	public Vector2 lastHitDirection;
	

	private UnitStateMachine _stateMachine;
	public UnitStateMachine stateMachine
	{
		get
		{
			return _stateMachine;
		}
	}

	/// <summary>
	/// Return false so that this object will be not be placed in the top level regural object list that gets saved
	/// </summary>
	public override bool isSavedWithGameState
	{
		get
		{
			return false;
		}
	}


	public override FShape_Rect outerBounds
	{
		get
		{
			FShape_Circle circle = shape as FShape_Circle;
			if(circle != null)
			{			
				// A square whose side is the circle's diameter.
				return new FShape_Rect(
					position2D,
					new Vector2(circle.radius * 2, circle.radius * 2)
				);
			}
			else
			{
				DEDebug.LogError("Not possible to convert bounding shape of unit. Returning default value."); 
				return new FShape_Rect(position2D, Vector2.one);
			}
		}
	}

	/// <summary>
	/// Aligns unit's position to the integer map grid
	/// </summary>
	public override void AlignToGrid()
	{
		Vector2 newPosition2D = position2D; 
		// Snaps to tile centres at .5. For example, x = 3.2 gives Round(3.7) - 0.5 = 3.5.
		newPosition2D.x = DE.Round(newPosition2D.x+0.5f) - 0.5f;
		newPosition2D.y = DE.Round(newPosition2D.y+0.5f) - 0.5f;
		SetPosition(new Vector3(newPosition2D.x, newPosition2D.y, position3D.z));
	}

	/// <summary>
	/// Pick a new position to wander to
	/// </summary>
	public void GoToNewIdlePosition()
	{
		Vector3 newPos;
		if(UnitState_IdleMove.SelectNewIdleTargetPosition(this, out newPos))
		{
			SetPosition(newPos);
		}
		else
		{
			DEDebug.LogError("Unable to go to target location");
		}
	}


	protected bool _isRangedAttackUnit = false;
	public bool isRangedAttackUnit
	{
		get
		{
			return _isRangedAttackUnit;
		}
	}



	public override void Update()
	{

		base.Update();

		// Order: animation, then the state machine, then the height reset (which reads the current
		// state), then the crosshair.
		this.animPlayer.Update(this);
		
		this._stateMachine.Update();

		this.VerticalPositionHack();

		this.Update_CrossHairEffect();
	}

	/// <summary>
	/// Keeps track of the last known target for the attack crosshair effect.
	/// </summary>
	protected virtual void Update_CrossHairEffect()
	{
		// record the crosshairs last known target for the crosshair to display this target
		// when the unit is idling.
		if(lastKnownTarget != targetObject && targetObject != null)
			lastKnownTarget = targetObject;
	}

	/// <summary>
	/// lastKnownTarget (DEObject) records to the last target so the attack crosshair effect can continue showing it
	/// as the unit moves to its next victim (in an idle state)
	/// </summary>
	private DEObject lastKnownTarget;

	/// <summary>
	/// shouldFadeOut (bool) is a flag that outside classes can see that will indicate the unit is about
	/// to be destroyed and therefore shouldn't be targetted by cooperating units.
	/// </summary>
	public bool shouldFadeOut = false;

	/// <summary>
	/// VerticalPositionHack() resets _verticalPos (used for the visual representation on screen) to 0
	/// when the unit is raised without a house, or when its house is destroyed, unless the unit is dying.
	/// </summary>
	protected virtual void VerticalPositionHack()
	{
		if( (_verticalPos > 0 && house == null) || ( house != null && house.hitPoints <= 0) )
		{
			// Dying units keep their raised position.
			if(this.stateMachine.currentStateId != UnitState.Dying && this.stateMachine.currentStateId != UnitState.DyingTransport)
				this._verticalPos = 0;
		}


	}

	/// <summary>
	/// Change the 2nd kind of state
	/// </summary>
	/// <param name="s">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool SetState(int s)
	{
		return stateMachine.SetState(s);
	}
	
	/// <summary>
	/// Returns true if the given object can be attacked by this object
	/// </summary>
	/// <param name="obj">
	/// A <see cref="DEObject"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool FindTargetFunc<T>(DEObject obj) where T : DEObject
	{
		T castObj = obj as T;
		
		// Walls are never targets. Structures pass regardless of side; only units are filtered by
		// faction.
		if(castObj == null || !castObj.isTargetable || castObj is DEObject_Wall)
		{
			return false;
		}
		
		DEObject_Unit unit = castObj as DEObject_Unit;
		if(unit != null && unit.friendly == friendly)
		{
			return false;
		}
		
		return castObj.hitPoints > 0;
	}

	/// <summary>
	/// Returns true if the given object can be attacked by this object
	/// </summary>
	/// <param name="o">
	/// A <see cref="DEObject"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool FindTargetFuncFavorDefensiveStructure(DEObject o)
	{
		if(!o.isTargetable)
		{
			return false;
		}

		DEObject_Unit unit = o as DEObject_Unit;
		if(unit != null)
		{
			// NPC units are never chosen. Other units qualify only if friendly and alive, whatever
			// side this unit is on.
			if(unit is DEObject_Unit_NPC) 
			{
				return false;
			}
			return unit.friendly && unit.hitPoints > 0;
		}

		DEObject_Structure structure = o as DEObject_Structure;
		if(structure != null && !(structure is DEObject_Wall))
		{
			// Only living defensive structures qualify, never walls.
			return structure.hitPoints > 0 && structure.isDefensive;
		}

		return false;
	}


	/// <summary>
	/// Find a good attack target.  Enemy units attack the closest targetable object,
	/// friendly units the closest enemy unit.
	/// </summary>
	/// <returns>
	/// A <see cref="DEObject"/>
	/// </returns>
	public DEObject FindTarget_FavorStructure()
	{
		DEObject found = null;

		if(friendly == false)
		{
			// Enemy units consider any targetable, living object except walls and enemy units.
			found = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, FindTargetFunc<DEObject>);
		}
		else
		{
			found = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, delegate(DEObject o) {
				DEObject_Unit u = o as DEObject_Unit;
				return u != null && u.friendly == false && u.hitPoints > 0 && u.isTargetable;
			});
		}

		return found;
	}

	/// <summary>
	/// Find a good attack target.  Attack units foremost, then structures
	/// </summary>
	/// <returns>
	/// A <see cref="DEObject"/>
	/// </returns>
	public DEObject FindTarget_FavorUnitThenStructure()
	{
		DEObject found = null;

		// Units of the other side are preferred. Structures are considered only if no such unit
		// exists.
		found = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, delegate(DEObject o) {
			DEObject_Unit u = o as DEObject_Unit;
			return u != null && u.friendly != friendly && u.hitPoints > 0 && u.isTargetable;
		});
		if(found == null)
		{
			found = FindTarget_FavorStructure();
		}
		return found;
	}

	/// <summary>
	/// Find a good attack target, specifying a unit
	/// </summary>
	/// <returns>
	/// A <see cref="DEObject"/>
	/// </returns>
	public DEObject FindTarget_ClosestEnemyUnit()
	{
		DEObject found = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, 
			delegate(DEObject o) {
				DEObject_Unit u = o as DEObject_Unit;
				return u != null && u.friendly != friendly && u.hitPoints > 0 && u.isTargetable;
		});
		return found;
	}

	/// <summary>
	/// Reduces hitPoints by points, or passes the hit on to the house if the unit is sheltered there
	/// and the house protects sheltered units.
	/// </summary>
	/// <param name="points">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <param name="hitDirection">
	/// ALWAYS TO PUT NON ZERO VECTOR TO PREVENT DIVISON BY ZERO
	/// A <see cref="Vector2"/>
	/// </param>
	/// <param name="createTakeHitEffect">
	/// A <see cref="System.Boolean"/>
	/// </param>
	public override void TakeHit(float points, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect)
	{
		// A sheltered unit in a protecting house passes the whole hit to the house.
		// lastHitDirection is then left unchanged.
		if(IsSheltered() && house != null && house.spreadsheet.protectShelteredUnits)
		{
			house.TakeHit(points, hitDirection, attacker, createTakeHitEffect);
		}
		else
		{
			base.TakeHit(points, hitDirection, attacker, createTakeHitEffect);

			lastHitDirection = hitDirection;
		}
		return;
		
	}

	/// <summary>
	/// True if unit is inside a shelter
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool IsSheltered()
	{
		if(house is DEObject_House)
		{
			// A DEObject_House never shelters, even when the unit stands at its idle spot.
			return false; //troopers in houses do not count as sheltered
		}
		if (house != null && house.hitPoints > 0) 
		{
			Vector2 idlePos = (Vector2)(house.position3D + house.GetRelativeIdlePositionForHousedUnit(this));
			float dist = (position2D - idlePos).sqrMagnitude;
			// Sheltered means within sqrt(0.5), about 0.71, of the house's idle position for this
			// unit.
			return dist < 0.5f;
		}
		return false;
	}

	/// <summary>
	/// Compute current attack range, adjusting it if the unit happens to be sheltered.
	/// </summary>
	public virtual float ComputeAttackRange()
	{
		if(isRangedAttackUnit)
		{
			// The sheltered range applies only to ranged units.
			if(IsSheltered())
			{
				return spreadsheet.shelteredAttackRange;
			}
			else
			{
				return spreadsheet.attackRange;
			}
		}
		else
		{
			return spreadsheet.attackRange;
		}
	}

	/// <summary>
	/// Returns true if the target object can be reached by a straigth line (using target()).
	/// if there are structures in between in the way, then return false
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool HasClearShotToTarget()
	{
		return HasPositionGotClearShotToTarget(position2D);
	}

	/// <summary>
	/// Returns true if the target object can be reached by a straigth line (using target()).
	/// if there are structures in between in the way, then return false
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	public bool HasPositionGotClearShotToTarget(Vector2 pos)
	{
		if(targetObject == null 
		  || !Map.IsValidTileIndex(Map.PositionToTileIndex(targetObject.position2D)) 
		  || !Map.IsValidTileIndex(Map.PositionToTileIndex(pos)))
		{
			return false;
		}
		
		DEObject_Structure[] navGrid = world.navigationGrid;
		// Walks the line in tenths. It stops within 0.5 of the target (squared 0.25), so at most
		// about 10 tiles are sampled. If pos equals the target, one sample is taken.
		Vector2 step = (targetObject.position2D - pos) * 0.1f;
		Vector2 current = pos;
		Vector2 targetPosition = targetObject.position2D;
		
		DEObject currentOccupant = navGrid[Map.PositionToTileIndex(current)];
		DEObject potentialNewOccupant;
		do
		{
			current += step;
			potentialNewOccupant = navGrid[Map.PositionToTileIndex(current)];
			// Only a targetable occupant other than the starting tile's occupant and the target
			// blocks. The shooter's own tile never blocks, and non-targetable structures never
			// block.
			if(potentialNewOccupant != null 
			  && potentialNewOccupant != currentOccupant
			  && potentialNewOccupant.isTargetable 
			  && potentialNewOccupant != targetObject)
			{
				return false;
			}
		}
		while((current - targetPosition).sqrMagnitude > 0.25f);
		return true;
	}

	
	public void RegisterKilledUnit()
	{
		// Counts a death at most once. The early returns leave the flag unset, so later calls run
		// the checks again.
		if(!registeredKilled)
		{
			// Enemy units without a house record nothing, not even their position. Friendly units
			// without a house record only their position.
			if(!friendly)
			{
				//we do not bother registering enemy standard units because these get released (spawned) by taken prisons
				if(houseId < 0)
				{
					return;
				}
				else
				{
					world.battleSummary.AddKilledAttackingHousedUnit(HousedUnit.FromUnit(this));
				}
			}
			else
			{
				//friendly unit is housed and was killed
				if(house != null)
				{
					
					HousedUnit housedUnit = house.GetHousedUnit(this);
					if(housedUnit == null)
					{
						DEDebug.LogWarning("Unit with a house doesn't have a housed unit");
						return;
					}

					world.battleSummary.AddKilledDefendingHousedUnit(housedUnit);
				}
			}
			world.battleSummary.AddKilledUnitPosition(position2D);
			registeredKilled = true;
		}
	}


	public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		bool weaponExists = false;
		if (spreadsheet.weaponTextId != null)
		{
			addContentLine(
				Priralin.UIText.Get("weapon"),
				delegate()
				{
					// The colour prefix tints the weapon name.
					return "#FFFF00FF" + Priralin.UIText.Get(spreadsheet.weaponTextId);
				},
				false
			);
			weaponExists = true;
		}
		if (spreadsheet.weaponSecondaryTextId != null)
		{
			addContentLine(
				Priralin.UIText.Get("weapon_secondary"),
				delegate()
				{
					return "#FFFF00FF" + Priralin.UIText.Get(spreadsheet.weaponSecondaryTextId);
				},
				false
			);
			weaponExists = true;
		}
		if (weaponExists)
			addContentLine(null, null, true);

		base.PopulateInfoGrid(addContentLine, forUpgrade);

		if (forUpgrade)
		{
			int currentDamagePerAttack = this.spreadsheet.damagePerAttack;
			// The spreadsheet follows level, so level is raised briefly to read the next level's
			// damage and then restored.
			this.level += 1;
			int nextDamagePerAttack = this.spreadsheet.damagePerAttack;
			this.level -= 1;

			addContentLine(
				Priralin.UIText.Get("damage_per_second"),
				DEObject.UpgradeDeltaDelegate(currentDamagePerAttack, nextDamagePerAttack),
				false
			);
		}
		else
		{
			addContentLine(
				Priralin.UIText.Get("damage_per_second"),
				delegate()
				{
					return this.spreadsheet.damagePerAttack.ToString();
				},
				false
			);
		}

		addContentLine(
			Priralin.UIText.Get("housing_space"),
			delegate()
			{
				return this.spreadsheet.housingSpace.ToString();
			},
			false
		);
		addContentLine(null, null, true);
	}

}
