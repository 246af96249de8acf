using UnityEngine;
using System;
using Priralin;
using System.Collections.Generic;

/// <summary>
/// Defines an object that is placed on the grid and has a shape representing its area on the grid
/// Unlike features, these have shapes that are grid aligned.  An object can't sit halfway across two board squares and it can't
/// be diagonal, for example.
/// </summary>

public abstract class DEObject_Structure : DEObject
{		
    protected bool								_upgrading			= false;	// indicates that the object is in the process of being upgraded
	protected bool								recoveringHitpoints	= false;	// indicates that the object is currently recovering hitpoints
    protected bool 								_navigationGridWasOn = false;	// Was the structure last written to the navigation grid as enabled?
    public bool 								_navigationGridNeedsUpdate = true;	// Has the navigation grid been updated since property was last changed? 
	protected bool								_cnNeedsUpdate		= true;	// the cached network power must be recomputed
    protected DateTime 							upgradeStartTime;	// Time at which upgrading was started
	private int									Update_NetworkConnection_Timer; // If non-zero, then every frame, this will count down to zero, when it will set _cnNeedsUpdate = true;
	private int									_cnCachedNetworkPower; // When _cnNeedsUpdate is false, this is a number indicating what its network power is. However
                                        		// cache is sort of a misnomer because it's not used once we detect that an update is needed.  Instead we call
                                        		// ComputeNetworkPower() to get a current value.

    public DEObject_Structure() 
    {
        // gridArea is abstract and is read here in the base constructor, so an override runs
        // before the subclass constructor body and must not depend on fields that body sets. A
        // fractional size is only logged; the object is still created.
        Vector2 a = gridArea;
        if (!DE.IsRound(a.x) || !DE.IsRound(gridArea.y))
		{
            DEDebug.LogError("Object " + this + " has non-round grid area");
		}
    }

	/// <summary>
	/// returns the area of the board that this structure occupies.  Required for property of the same name that's in DEObject_Feature
	/// </summary>
	public abstract Vector2						gridArea { get; }
	public bool									upgrading 			{ get { return _upgrading; } }
    public virtual bool							isDefensive 		{ get { return false; }	}
    public virtual bool							allowBuildMultiple 	{ get { return false; }	}
	public virtual bool							canCoExistWithConnection { get { return false; } }
	public bool									surroundWithConnections { get { return spreadsheet.GetBool ("surroundWithConnections", false, false); } }
    public virtual bool							isNavigable			{ get { return false; } }
    /// <summary>
    /// Built fresh on every read, centred on position2D with size gridArea, so it always follows
    /// the current position.
    /// </summary>
    public override FShape_Rect					outerBounds			{ get { return new FShape_Rect(position2D, gridArea); }	}
    public int									structureSize 		{ get { return (int)outerBounds.size.x; } }
    private static Dictionary<int,string> 		spriteIdForLevelCache = new Dictionary<int,string>();
	public override bool						isSavedWithGameState { get { return true; } }
    /// <summary>
    /// Centre of the top-left occupied tile. Example: a 3x3 structure at (10.5, 10.5) gives 10.5 -
    /// 1.5 + 0.5 = 9.5, and bottomRightTile gives 11.5.
    /// </summary>
    public Vector2								topLeftTile			{ get { return position2D - gridArea*0.5f + new Vector2(0.5f,0.5f); } }
    public Vector2								bottomRightTile		{ get { return position2D + gridArea*0.5f - new Vector2(0.5f,0.5f); } }	// note: this points toward the center of the square
    
    public override void AlignToGrid()
    {
        Vector2 pos = position2D;
        // Odd sizes centre on half-integers and even sizes on integers, so the edges fall on whole
        // tile boundaries. Example: width 3 centred on 10.5 covers 9 to 12, and width 2 centred on
        // 10 covers 9 to 11.
        if (gridArea.x % 2 != 0) // snap half-integers
		{
            pos.x = DE.Round (pos.x + 0.5f) - 0.5f;
		}
        else
		{
            pos.x = DE.Round (pos.x);
		}

        if (gridArea.y % 2 != 0) // snap half-integers
		{
            pos.y = DE.Round (pos.y + 0.5f) - 0.5f;
		}
        else
		{
            pos.y = DE.Round (pos.y);
		}

        SetPosition(pos);
    }

    public TimeSpan timeUpgrading { get {
		TimeSpan res;
        if (upgrading)
		{
            // A restored start time later than world.now gives a negative span, which is clamped
            // to zero below.
            res = world.now.Subtract(upgradeStartTime);
		}
        else
		{
            res = new TimeSpan (0); // returns zero if not upgrading
		}
		
		// if they're back in time, just bail out and use zero
		if (res.TotalSeconds < 0)
		{
			res = new TimeSpan(0);
		}
		
		return res;
	}}

    public TimeSpan timeLeftToUpgrade { get {
        // Not upgrading gives the full time for the next level. The value goes negative once the
        // time has passed, and callers treat anything at or below zero as finished.
        return this.GetUpgradeTime(level + 1).Subtract(this.timeUpgrading);
	}}

    /// <summary>
    /// Returns a value between 0 (not upgrading) and 1 (fully upgraded) based on how much time is left to upgrade (linear - relative
	/// to how long spent on upgrading)
    /// </summary>
    public float upgradePercentage { get {
        // Example: the next level takes 100 s and 30 s remain, so 1 - 30/100 = 0.7. When not
        // upgrading, timeUpgrading is zero, so the result is 0.
        float res = 1 - (float)(this.timeLeftToUpgrade.TotalSeconds / this.GetUpgradeTime(this.level + 1).TotalSeconds);
        if (res < 0)
		{
            res = 0;
		}
        if (res > 1)
		{
            res = 1;
		}
        return res;
    }}

    public TimeSpan GetUpgradeTime(int level)
    {
        // Spreadsheet values follow _level, so the level is swapped in just for this lookup and
        // restored before returning.
        int prevLevel = _level;
        _level = level;
        TimeSpan res = spreadsheet.timeToBuildOrUpgrade;
        _level = prevLevel; // restore to prev level
        return res;
    }

	/// <summary>
	/// Called each frame to (amongst other things) check the upgrade timer and update the navigation grid
	/// </summary>
	public override void Update()
	{
        base.Update();

        // A timed upgrade completes here on the first frame after its time runs out, with no user
        // action.
        if (upgrading)
		{
            if (timeLeftToUpgrade.TotalSeconds <= 0)
			{
                FinishUpgrade();

				// No need to continue updating if the object has been marked as removed from the world.
                if (_markedAsRemoved)
				{
                    return;
				}
			}
		}

        // This runs every frame but returns early unless the hit-point state flipped or a move
        // flagged the grid.
        UpdateNavigationGrid();
        UpdateNetworkConnection(); // counts down the delayed network power cache invalidation
        
        if (recoveringHitpoints)
		{
            Update_RecoverHitpoints();
		}
	}
	
	/// <summary>
	/// Sort of a specialized version of DEObject.ApplyHp(). Subtle differences, but too complex to sum up here.
	/// </summary>
	protected void Update_RecoverHitpoints()
	{
		int maxHitpoints = CalcMaxHitPoints();
		
		// compute the amount to recover
		int amountPerFrame = maxHitpoints / 300; // e.g. takes 5 seconds to recover
		if (amountPerFrame < 1)
		{
			amountPerFrame = 1;
		}

		// Have we maxed out?
		if (hitPoints+amountPerFrame >= maxHitpoints)
		{
			// maxed out. Set to the max value and stop recovering
			this.hitPoints = maxHitpoints;
			this.recoveringHitpoints = false;
		}
		else
		{
			// all increments, no checks
			this.hitPoints += amountPerFrame;
		}
	}

	public virtual void StartRecoveringHitpoints()
	{
		this.recoveringHitpoints = true;
	}
    
    /// <summary>
	/// Called when finish upgrade is pressed, ready to upgrade, or construction is instant.
    /// </summary> 
    protected virtual void FinishUpgrade()
	{
        if (upgrading)
		{
            // The level is raised first, so CalcMaxHitPoints below is evaluated at the new level.
            this.level++;
            this._upgrading = false;
            this.hitPoints = CalcMaxHitPoints();
            
            // Level 1 here means the structure has just been built up from level 0.
            if (level == 1)
			{
                UserMessages.Report(UIText.Get("construction_complete", spreadsheet.niceName));
			}
            else
			{
                UserMessages.Report(UIText.Get("upgrade_complete", spreadsheet.niceName, level.ToString()));
			}
        }
    }

    public void UpdateNavigationGrid()
	{
        UpdateNavigationGrid((hitPoints > 0));
    }

    /// <summary>
    /// Updates navigation grid according to current level and hitpoints, but with potentially different enabled value
    /// enabled should be basically the same as (hitPoints > 0) but occasionally you want to invert it - namely when removing traps
    /// </summary>
    public virtual void UpdateNavigationGrid(bool enabled)
	{
        // Flipping between enabled and disabled forces a rewrite even if nothing else flagged one.
        if (enabled != _navigationGridWasOn)
		{
            _navigationGridNeedsUpdate = true;
		}
        // On these early returns the flag stays set, so the write is retried on later frames.
        if (!_navigationGridNeedsUpdate || (!Map.IsWithinBounds(this)) || world == null || world.navigationGrid == null)
		{
            return;
		}

        // when building on top of existing roads, we update the flags, but we don't actually make the change.
        if (canCoExistWithConnection)
		{
            List<DEObject_Road> overlappingObjects = world.GetObjectsInArea<DEObject_Road>(outerBounds, true);
            if (overlappingObjects != null && overlappingObjects.Count > 0)
			{
                // The road keeps its cells in the grid. Only the flags are recorded, so this is
                // not retried every frame.
                _navigationGridWasOn = enabled;
                _navigationGridNeedsUpdate = false;
                return;
			}
		}
		
        // A disabled structure writes null and clears the cells it covers.
        DEObject_Structure newValue = enabled ? this : null;
        FShape_Rect bounds = FShape_Rect.CreateBoundingRect(this.shape);
        // The upper bounds are exclusive. Example: bounds 9 to 12 cover tiles 9, 10 and 11.
        for (int x = (int)bounds.topLeft.x; x < (int)bounds.bottomRight.x; x++)
		{
            for (int y = (int)bounds.topLeft.y; y < (int)bounds.bottomRight.y; y++)
			{
                // Row-major index. Example: with 100 tiles per row, tile (3, 2) is index 203.
                int index = y * Map.tilesPerRow + x;
                
                DEObject_Structure oldObj = world.navigationGrid[index];
                // A structure that loses cells here is flagged, so it rewrites its own footprint
                // on its next update.
                if (oldObj != null && oldObj != this)
				{
					oldObj._navigationGridNeedsUpdate = true;
				}
				
                world.navigationGrid[index] = newValue;
			}
		}
		
        _navigationGridNeedsUpdate = false;
        _navigationGridWasOn = enabled;
	}

    public override bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "upgrade")
        {
            DEObject_Mansion mansion = this.world.RetrieveFirst<DEObject_Mansion>();

            if (mansion == null)
            {
                UserMessages.ReportId("cannot_upgrade_high_command_not_found");
                return false;
            }

            if (!mansion.CanUpgrade(objectTypeId, level + 1))
            {
                UserMessages.ReportId("high_command_upgrade_required");
                return false;
            }

            if (!world.HasBuildersToBuildOrUpgrade(this))
            {
                UserMessages.ReportId("not_enough_builders");
                return false;
            }

            if (!this.upgrading)
            {
                // The cost deduction reads the spreadsheet at _level, so the level is raised by
                // one to charge for the next level.
                this._level++; // temporarily set the level so it calculates the cost of the next level
                
                bool success = world.DeductCurrencyForBuildOrUpgrade(this);

                if (success)
                {
                    this._level--; // restore the old value so upgrading doesn't muck things up

                    // An upgrade with zero duration is finished below in this same message, not on
                    // the next frame.
                    StartUpgrading();
                    
                    if (
                        this.upgrading &&
                        (this.timeLeftToUpgrade.TotalSeconds <= 0)
                        )
                    {
                        FinishUpgrade();
                    }

                    return true;
                }
                else
                {
                    this.level--;
                    return false;
                }
            }
            else
            {
                UserMessages.ReportId("structure_already_upgrading");
                return false;
            }
        }        
        else
            if (message.GetString("id") == "moveStructure")
        {
            // store off the original position
            Vector2 originalPosition = this.position2D;
            // The old footprint is cleared first. If the move fails, SetPosition has flagged the
            // grid, so the cells are rewritten on the next Update.
            UpdateNavigationGrid(false); // clear the navigation cells at the original position

            this.SetPosition(message.GetVector2("position"));

            // validate that you can move there
            if (CanExistAtCurrentPosition())
            {
                // A move changes which roads border the structure, so the cached network power
                // here and across the world is invalidated.
                _cnNeedsUpdate = true;
                RestoreHitpoints(); // restore hitpoints so new placement works

                // False means the connection ring could not be completed at the new spot. The
                // structure still stays at the new position.
                bool returnVal = SurroundWithConnectionsIfNecessary();

                world.InvalidateNetworkPowerCaches();
                
                return returnVal;            
            }
            else
            {
                // i.e. if invalid move, restore the original position
                this.SetPosition(originalPosition);
                return false;
            }
        }
        else
            if (message.GetString("id") == "finishUpgrade")
        {
            if (CanFinishUpgradeNow())
            {
                int runesRequired = ComputeRunesForFinishingUpgradeNow();
                // The gold is spent only after CanFinishUpgradeNow passes. If spending fails, the
                // code falls through to the message below.
                bool success = world.SpendGold(runesRequired, "speedupUpgrade", "speedupUpgrade: " + objectTypeId);
                if (success)
                {
                    FinishUpgrade();
                    return true;
                }
            }

            // Level 0 means the structure is still in its first build.
            string msgKey = this.level == 0 ? "crystals_needed_for_build" : 
                "crystals_needed_for_upgrade";
            UserMessages.Report(UIText.Get(msgKey, ComputeRunesForFinishingUpgradeNow().ToString()));
            
            DEDebug.LogError("Can't finish upgrade now.");
            return false;                        
        }
        else
            if (message.GetString("id") == "remove")
        {
            if (base.ProcessMessage(message))
            {
                // Owned connections are removed or handed over only after the base removal has
                // succeeded.
                RemoveRelatedConnections(); // destroy connections made to support this building
                return true;
            }
            else
            {
                return false;
            }
        }            

        return base.ProcessMessage(message);
    }

    public override void SetPosition(Vector2 pos)
    {
        base.SetPosition(pos);
        // Any move invalidates both the navigation cells and the cached network power.
        this._navigationGridNeedsUpdate = true;
        this._cnNeedsUpdate = true;
    }

    public bool CanFinishUpgradeNow()
    {        
        return world.gold >= this.ComputeRunesForFinishingUpgradeNow();
    }

    /// <summary>
    /// Gets the cost in runes to complete the upgrade now at this time
    /// </summary>
    public int ComputeRunesForFinishingUpgradeNow()
    {
        // The cost depends only on the hours remaining, so it drops as the upgrade progresses.
        return DECurrencyCalculator.TimeToPremiumCurrency(this.timeLeftToUpgrade.TotalHours);
    }

    public bool CanExistAtCurrentPosition()
    {
        bool res;
        if (world == null)
        {
            // Placement rules: no world, or outside the buildable bounds, fails. No overlap and no
            // ring needed succeeds. Otherwise only connections may be underneath, either with a
            // ring that can be built or as a structure allowed to sit on connections.
            res = false;
        }
        else
        if (!Map.IsWithinBuildableBounds(this))
        {
            res = false;
        }
        else
        if (!(surroundWithConnections || world.HasOverlappingStructures(this)))
        {
            res = true;
        }
        else {
            // A ring builder may overlap only roads, and every tile of its ring must be free of
            // blockers.
            bool isSufficientlySurrounded = surroundWithConnections && !HasNonConnectionOverlappingStructures() && CanBuildRequiredConnections();
            bool isValidObject = canCoExistWithConnection && HasNothingOrOnlyConnectionsUnderneath(); // allow building over existing roads
            
            res = isSufficientlySurrounded || isValidObject;
        }

        return res;
    }

    private bool HasNonConnectionOverlappingStructures()
    {
        // This structure itself and roads do not count as overlaps. A null list means no overlap.
        List<DEObject_Structure> objs = world.GetObjectsInArea<DEObject_Structure>(outerBounds, true);

        if (objs != null)
        {
            for (int i = 0; i < objs.Count; i++)
            {
                DEObject_Structure obj = objs[i];
                if (obj != this && !(obj is DEObject_Road))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool HasNothingOrOnlyConnectionsUnderneath()
    {
        // This is the inverse of HasNonConnectionOverlappingStructures: true when nothing is found
        // or only roads and this structure are found.
        List<DEObject_Structure> objs = world.GetObjectsInArea<DEObject_Structure>(outerBounds, true);

        for (int i = 0; objs != null && i < objs.Count; i++)
        {
            if ((objs[i] != this) && !(objs[i] is DEObject_Road))
            {
                return false;
            }
        }

        return true;
    }

    public void StartUpgrading()
    {        
        this._upgrading = true;
        // The start time comes from world.now, the same clock timeUpgrading subtracts from.
        upgradeStartTime = world.now;
    }

    public override DEObjectData Save()
    {
        DEObjectData saveData = base.Save();

        if (upgrading) {
            saveData.SetBool("upgrading", upgrading);
            saveData.SetString("upgradeStartTime", ServerTime.DateTimeToString(upgradeStartTime));
        }

        // make the position save smaller by storing position as an x,y pair of integers
        Vector2 pos = position2D;
        // The compact form is used only for half-integer positions within 0 to 100. Example:
        // (10.5, 20.5) saves as pos__XT2=21 and pos__YT2=41. Whole-number positions keep the
        // standard "pos" key.
        if (DE.Abs(pos.x % 1 - 0.5f) < 1e-4 && 
            DE.Abs(pos.y % 1 - 0.5f) < 1e-4 &&
            0 <= pos.x && pos.x <= 100 && 
            0 <= pos.y && pos.y <= 100)
        {
            int x = (int)(pos.x * 2); // doubled so that half-integer positions become integers
            int y = (int)(pos.y * 2); 

            // overwrite the standard pos with x,y values
            saveData.RemoveKey("pos");
            saveData.SetInt("pos__XT2", x);
            saveData.SetInt("pos__YT2", y);
        }

        return saveData;
    }

    public override bool Restore(DEObjectData data)
    {
        // compute the position if the optimized integer representations are present
        if (data.ContainsKey("pos__XT2"))
        {
            // Halving reverses the doubling in Save, so 21 becomes 10.5.
            Vector2 pos = new Vector2(data.GetInt("pos__XT2") * 0.5f, data.GetInt("pos__YT2") * 0.5f);
            SetPosition(pos);
        }

        if (!base.Restore(data)) { return false; }

        // Upgrade state is restored only when both keys exist and the time parses. Otherwise the
        // upgrade fields are left as they were.
        if (
            data.ContainsKey("upgrading") &&
            data.ContainsKey("upgradeStartTime"))
        {
            DateTime dt;
            if (ServerTime.ParseDateTimeFromString(data.GetString("upgradeStartTime"), out dt)) {

                _upgrading = data.GetBool("upgrading");
                upgradeStartTime = dt;
            }
        }

        return true;
    }

    public override void Shutdown()
    {
        // The footprint is cleared from the navigation grid before the base shutdown runs.
        UpdateNavigationGrid(false);
        base.Shutdown();
    }

    public override void TakeHit(float points, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect)
    {
        base.TakeHit(points, hitDirection, attacker, createTakeHitEffect);

        // keep track of hitpoints of all structure types
        if (world != null)
        {
            this.world.battleSummary.SetStructureHitpoints(this);
        }
    }

    public override bool HasMaxQuantityBeenReached()
    {
        DEObject_Mansion mansion = world == null ? null : world.RetrieveFirst<DEObject_Mansion>();        
        if (mansion == null)
        {
            DEDebug.LogError("Unable to find high command");
            return false;
        }

        int max = mansion.MaxNumberOfObjects(this.objectTypeId);
        int countOfThisType = world.CountObjectsWithId(this.objectTypeId);
        // Reaching the limit counts as reached. Without a mansion it reports not reached, so
        // building is not blocked.
        return countOfThisType >= max;
    }

    public override string GetShopWindowText()
    {
        return spreadsheet.niceName;
    }

	/// <summary>
	/// Return the string that goes in the bottom window.
	/// </summary>
    public string GetBottomWindowText()
    {
        DEObject_Mansion mansion = this.world == null ? null : world.RetrieveFirst<DEObject_Mansion>();

        // Without a world or mansion both values are 0, which shows as "0/0" and counts as at the
        // limit.
        int max = mansion == null ? 0 : mansion.MaxNumberOfObjects(this.objectTypeId);
        int countOfThisType = this.world == null ? 0 : world.CountObjectsWithId(this.objectTypeId);
        
        string niceName = this.spreadsheet.niceName;
        
        if (niceName == null || niceName.Length == 0)
		{
            niceName = objectTypeId;
		}

        string ret = countOfThisType + "/" + max;

        if (countOfThisType >= max)
        {
            int canHaveMoreAtLevel = (mansion == null) ? 0 : mansion.LevelWhenMoreIsAvailable(this.objectTypeId);
            
            // Only a negative level replaces the count text. A non-negative level keeps the
            // "count/max" text.
            if (canHaveMoreAtLevel < 0)
            {
                if (max == 0 && this is DEObject_Monument)
                {
                    ret = UIText.Get("locked");
                }
                else
                {
                    ret = UIText.Get("max_quantity_reached");
                }
            }
        }        

        return ret;
    }

	/// <summary>
	/// Gets the base name of the sprites to use in the atlas for this object
	/// </summary>
	public string GetBaseSpriteId()
	{
		return spreadsheet.spritePrefix + "_L_";
	}

    public UITextureAtlas GetTextureAtlas()
    {
        string key = spreadsheet.atlasPath;
        UITextureAtlas ret = TextureAtlasCache.Get(key);
        
        if (ret == null)
        {
            DEDebug.LogError("Unable to find atlas " + spreadsheet.atlasPath);
        }
        
        return ret;
    }

	/// <summary>
	/// Finds the sprite id in the atlas with the closest level match (i.e. where we want level 7 but only level one exists,
	/// it will select level 1, or a barrier at level 14, when level 7 is the closest without going over, level 7 will get chosen)
	/// </summary>
	/// <returns>The sprite identifier for current level.</returns>
	public string GetSpriteIdForCurrentLevel()
	{
        // The cache is static, so one entry serves every structure of the same type and level for
        // the life of the process. Atlas changes after the first lookup are not seen.
        int hash = this.objectTypeId.GetHashCode() + level;
        if (spriteIdForLevelCache.ContainsKey(hash))
        {
            return spriteIdForLevelCache[hash];
        }
        else
        {
            string result = _GetSpriteIdForCurrentLevel();
            spriteIdForLevelCache[hash] = result;
            return result;
        }
    }

    string _GetSpriteIdForCurrentLevel()
    {
        // An explicit sprite name in the spreadsheet overrides the level-based lookup.
        if (spreadsheet.spriteName != null && spreadsheet.spriteName.Length > 0)
        {
            return spreadsheet.spriteName;
        }
        else
        {
		    string id = GetBaseSpriteId() + level;
		    UITextureAtlas atlas = GetTextureAtlas();
		
		    // With no atlas, the exact-level id is returned without being checked.
		    if (atlas == null)
		    {
			    GetTextureAtlas();
			    return id;
		    }
		
		    // find the closest level without going over in the case where the level match doesn't exist
		    int levelToUse = level;
		    // Walks down one level at a time. Example: level 7 with sprites only for levels 1 and
		    // 5 ends at "_L_5". The walk stops at 0 even if nothing was found.
		    while (
			    atlas.FindSprite(id) == null &&
			    levelToUse > 0
			    )
		    {
			    levelToUse--;
			    id = spreadsheet.spritePrefix + "_L_" + levelToUse;
		    }
		
		    // make sure there's always a suitable sprite! robustness
		    if (levelToUse == 0 && atlas.FindSprite(id) == null)
		    {
			    // This is how a level 0 structure, still under construction, shows the level 1
			    // sprite.
			    string other = spreadsheet.spritePrefix + "_L_1";
                if (atlas.FindSprite(other) != null)
				{
			        id = other;
				}
			}

	        return id;
	    }
    }

    public override string ToString()
    {
        string res = base.ToString();

        res += "timeUpgrading=" + timeUpgrading + "\n";
        res += "timeLeftToUpgrade=" + timeLeftToUpgrade + "\n";
        return res;
    }

	/// <summary>
	/// Computes the network power by directly checking the neighboring cells & looking for connections. This is called by GetNetworkPower() if the status was marked as needing an update
	/// </summary>
	private int ComputeNetworkPower()
	{
		// mansion's power is always one
		if (this is DEObject_Mansion)
		{
			return 1;
		}

		// check the neighboring tiles
        if (world == null)
		{
            DEDebug.LogError("world is null!");
			return 0;
        }

		// if no mansion in the world, we bail under the principle that something is better than nothing
        if (world.RetrieveFirst<DEObject_Mansion>() == null)
		{
            return 1;
		}

        // Tile centre at the top-left of a band two tiles wide around the footprint. Example: a
        // 3x3 structure at (10.5, 10.5) starts at 7.5, and the 7 scanned columns run 7.5 to 13.5
        // around a footprint covering 9 to 12.
        Vector2 pos = this.position2D - gridArea*0.5f - new Vector2(1.5f, 1.5f);

		// now scan the band around the structure to find roads
	    float width = gridArea.x;
		float height = gridArea.y;
        
        for (float xx = 0; xx < width + 4; xx++)
        {
            for (float yy = 0; yy < height + 4; yy++)
            {
				// optimization: skip the corner blocks
                if ((xx < 2 && yy < 2) ||
                    (xx < 2 && yy >= height + 2) ||
                    (xx >= width + 2 && yy < 2) ||
                    (xx >= width + 2 && yy >= height + 2))
				{
					// Only the four 2x2 corner squares are skipped. Both edge rows and columns are
					// still scanned.
					continue;
				}	

				// if not on the map, skip these
                Vector2 scanPos = pos + new Vector2(xx, yy);
                // tilesPerRow bounds both axes here, so the map is taken to be square.
                if (scanPos.x >= 0 && scanPos.y >= 0 && scanPos.x < Map.tilesPerRow && scanPos.y < Map.tilesPerRow)
				{					
                    DEObject_Road road = world.navigationGrid[Map.PositionToTileIndex(scanPos)] as DEObject_Road;

                    if (road != null)
					{
                        int power, size;
                        road.ComputeNetworkPowerAndSize(out power, out size);
                        
                        // The first road found with a non-zero network size decides the result,
                        // scanning column by column from the top-left.
                        if (size > 0)
						{                           
                            return power;
						}
					}
				}
			}
		}
		
		return 0;
	}

	public void InvalidateNetworkPowerCache(int framesFromNow)
	{
		// Zero disables the countdown. A value n marks the cache stale on the nth following
		// Update. Example: 1 marks it stale on the next frame.
		this.Update_NetworkConnection_Timer = framesFromNow;
	}

	protected void UpdateNetworkConnection()
	{
		if (this.Update_NetworkConnection_Timer <= 0)
		{
			return;
		}
		
		this.Update_NetworkConnection_Timer--;
		if (this.Update_NetworkConnection_Timer > 0)
		{
			return;
		}
		
		_cnNeedsUpdate = true;
	}

    public int GetNetworkPower()
    {
        if (!_cnNeedsUpdate)
        {
            // The cached value is served until SetPosition, a move or the countdown marks it
            // stale.
            return _cnCachedNetworkPower;
        }
        else
        {
            _cnCachedNetworkPower = ComputeNetworkPower();
            _cnNeedsUpdate = false;
            return _cnCachedNetworkPower;
        }
    }

    public bool IsConnectedToNetwork()
    {
		return (GetNetworkPower() > 0);
    }

	/// <summary>
	/// Surrounds the building with connections if necessary & if possible
	/// </summary>
    public bool SurroundWithConnectionsIfNecessary()
    {
        if (!surroundWithConnections || !CanBuildRequiredConnections())
        {            
            // True also covers the case where no ring can be built. Only a failed tile inside the
            // ring returns false.
            return true;
        }

        // The old ring is dropped before the new one is built, so a moved structure does not keep
        // connections at its old spot.
        RemoveRelatedConnections();
        world.ProcessAddAndRemoveLists(); // ensure that connections are removed before we try to re-create them
		
		// build connections in blocks around
        Vector2 topLeft = topLeftTile + new Vector2(-1, -1);
        Vector2 botRight = bottomRightTile + new Vector2(+1, +1);

        for (float xx=topLeft.x; xx <= botRight.x; xx++)
		{
            for (float yy=topLeft.y; yy <= botRight.y; yy++)
			{
                Vector2 pos = new Vector2(xx, yy);

                if (!outerBounds.ContainsPoint(pos) && !BuildConnectionOwnedByThis(pos))
				{
                    // a connection could not be placed here
                    return false;
				}
			}
		}

        // We need to clear out any old connections as a result of this structure having been moved
        List<DEObject_Road> objs = world.GetObjectsInArea<DEObject_Road>(outerBounds, true);
        for (int i = 0; objs != null && i < objs.Count; i++)
		{
            objs[i].RemoveFromWorld();
		}

		return true;
    }

    private bool CanBuildRequiredConnections()
    {
        Vector2 topLeft = topLeftTile + new Vector2(-1, -1);
        Vector2 botRight = bottomRightTile + new Vector2(1, 1);

        for (float xx = topLeft.x; xx <= botRight.x; xx++)
        {
            for (float yy = topLeft.y; yy <= botRight.y; yy++)
            {
                Vector2 pos = new Vector2(xx, yy);
                if (!outerBounds.ContainsPoint(pos))
                {
                    // Verify that no unsuitable structures are underneath the c.n.
                    List<DEObject_Structure> objs = world.GetObjectsAtPosition<DEObject_Structure>(pos, 0.999f);
                    for (int i = 0; objs != null && i < objs.Count; i++)
                    {
                        if (!(objs[i] is DEObject_Road) && !objs[i].canCoExistWithConnection)
                        {                            
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Erase all connection structures connected to this one
    /// </summary>
    private void RemoveRelatedConnections()
    {
        for (int i = 0; i < world.ObjectCount(); i++)
        {
            DEObject_Road road = world.GetObjectByIndex(i) as DEObject_Road;

            // Only roads owned by this structure are handled. One that also borders another
            // ring-building structure is handed to it instead of being removed.
            if (road != null && road.ownerId == id)
            {
                if (road.renderObject != null)
				{
                    (road.renderObject as RenderObject_Road).MarkNeighboringSpritesAsNeedingUpdate();
				}

                bool foundAnotherSurroundingStructure = false;

                // Determine if the road piece is accounted for by another structure and if so, reassign it
                Vector2 topLeft = road.topLeftTile + new Vector2(-1, -1);
                Vector2 botRight = road.bottomRightTile + new Vector2(+1, +1);

                for (float xx = topLeft.x; xx <= botRight.x; xx++)
                {
                    for (float yy = topLeft.y; yy <= botRight.y; yy++)
                    {
                        Vector2 pos = new Vector2(xx, yy);
                        // Checks the eight tiles around the road piece, skipping the piece's own
                        // tile.
                        if (!road.outerBounds.ContainsPoint(pos))
                        {
                            List<DEObject_Structure> objs = world.GetObjectsAtPosition<DEObject_Structure>(pos, 1.0f);
                            for (int j = 0; objs != null && j < objs.Count; j++)
                            {
                                if (objs[j] != this && objs[j].surroundWithConnections)
                                {
                                    road.ownerId = objs[j].id;
                                    foundAnotherSurroundingStructure = true; 
                                    break;
                                }
                            }
                        }
                    }
                    if (foundAnotherSurroundingStructure)
                    {
                        break;
                    }
                }

                if (!foundAnotherSurroundingStructure)
                {
                    road.RemoveFromWorld();
                    road = null;
                }
            }
        }
    }

    /// <summary>
    /// Makes sure a connection owned by this structure exists at a specific location, building one if needed.
    /// </summary>
    private bool BuildConnectionOwnedByThis(Vector2 pos)
    {
        List<DEObject_Structure> objs = world.GetObjectsAtPosition<DEObject_Structure>(pos, 1.0f);

        for (int i = 0; objs != null && i < objs.Count; i++)
        {
            // An existing road is taken over instead of building a duplicate. Objects that may
            // share a tile with a connection are passed over.
            if (objs[i] is DEObject_Road)
            {
                // change ownership of the road
                ((DEObject_Road)objs[i]).ownerId = this.id;
                return true;
            }

            if (objs[i].canCoExistWithConnection)
            {
                continue;
            }

            // Something went wrong!
            DEDebug.LogError("Cannot build here - there's an object that is not a connection");
            return false;
        }

        // There was no connection, so build one!
        DEObject_Road connection = DEObjectFactory.Create<DEObject_Road>("connection");
        // A new connection starts at level 1, owned by this structure, with an id from
        // NextFixedObjectId.
        connection.level = 1;
        connection.SetPosition(pos);
        connection.ownerId = this.id;
        connection.RestoreHitpoints();
        connection.id = world.NextFixedObjectId();
        world.AddObject(connection);

        return true;
    }

	/// <summary>
	/// Amount of increase to player's power this structure would provide
	/// </summary>
	/// <returns>The power.</returns>
	public virtual int ComputePower()
	{
		// Example: level 3 gives 30.
		return this.level * 10;
	}
}
