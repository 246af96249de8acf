/*
 * Renders a wall whose sprite depends on its level and on whether live walls sit at its north-east
 * and north-west neighbours. The sprite id is cached and recomputed only when hitpoints cross
 * zero, the level changes or the wall moves. Each such change also refreshes the walls at its
 * south-west and south-east, whose own sprites look at this position.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderObject_Wall : RenderObject_Structure
{
    private string currentSpriteId = null;
    private Vector2 prevPos;
    private RenderObject_ProgressBar_Health healthBar;
    /// <summary>
    /// Starting both at -1 makes the first Update refresh the sprite when the wall has hitpoints or
    /// a level other than -1.
    /// </summary>
    private float prevHitpoints = -1;
    private int prevLevel = -1;

	/// <summary>
	/// South-west plus north-west returns to the start, as does south-east plus north-east, which
	/// is why dependent neighbours are refreshed at those two positions.
	/// </summary>
	private readonly Vector2 northEastOffset = new Vector2(1, 0);
	private readonly Vector2 northWestOffset = new Vector2(0, -1);
	private readonly Vector2 southEastOffset = new Vector2(-1, 0);
	private readonly Vector2 southWestOffset = new Vector2(0, 1);
	
	/// <summary>
	/// Starts at -1000 so the first Update runs the base update unless hitpoints equal that value.
	/// </summary>
	private float previousHitpoints = -1000;

    public RenderObject_Wall(DEObject_Wall obj) : base(obj)
    {
        // The wall shows neither an upgrade progress bar nor an upgrade timer.
        RemoveFirst<RenderObject_ProgressBar_Upgrade>();
        RemoveFirst<RenderObject_TimeDisplay_Upgrade>();
			
		healthBar = GetFirstChild<RenderObject_ProgressBar_Health>();
		if (healthBar == null)
			DEDebug.LogError("healthbar is null!");
    }

    public override string GetSpriteIdForLevel()
    {
        if (currentSpriteId == null)
            currentSpriteId = ComputeSpriteId();
        return currentSpriteId;
    }
    
    public string ComputeSpriteId()
    {
		bool northWestIsWall = false;
		bool northEastIsWall = false;

        DEObject_Wall wall = null;

        // A neighbour counts only if the world exists and the wall there has positive hitpoints,
        // so destroyed walls do not join up.
        wall = deObject.world == null ? null : deObject.world.GetObjectAtPosition<DEObject_Wall>(deObject.position2D + northWestOffset);
        northWestIsWall = (wall != null && wall.hitPoints > 0);

        wall = deObject.world == null ? null : deObject.world.GetObjectAtPosition<DEObject_Wall>(deObject.position2D + northEastOffset);
        northEastIsWall = (wall != null && wall.hitPoints > 0);

        string spriteId = null;

        if (northEastIsWall && northWestIsWall)
            spriteId = "wall_NWE_L_";
        else if (northEastIsWall)
            spriteId = "wall_NE_L_";
        else if (northWestIsWall)
            spriteId = "wall_NW_L_";
        else
            spriteId = "wall_L_";

        // For example, a live wall only to the north-east at level 3 gives "wall_NE_L_3".
        return spriteId + deObject.level;
    }

    public override Priralin.UIControl_DrawCall CreateDrawCallControl()
    {
        Priralin.UIControl_DrawCall control = base.CreateDrawCallControl();
        if (control != null)
            currentSpriteId = GetSpriteIdForLevel();
        else
            currentSpriteId = null;
        return control;
    }

    private void UpdateWallSprite()
    {
        // The id is recomputed before the draw call is rebuilt because GetSpriteIdForLevel returns
        // the cached value; a wall without hitpoints gets no draw call.
        currentSpriteId = ComputeSpriteId();
        DestroyDrawCall();
        if (deObject != null && deObject.hitPoints > 0)
            CreateDrawCall();
    }

    private void UpdateWallSpritesAtPos(Vector2 pos)
    {
        List<DEObject_Wall> wallList = deObject.world.GetObjectsAtPosition<DEObject_Wall>(pos, 1);
        for (int i = 0; wallList != null && i < wallList.Count; i++)
        {
            RenderObject_Wall renderWall = wallList[i].renderObject as RenderObject_Wall;
            if (renderWall != null && renderWall != this)
                renderWall.UpdateWallSprite();
        }
    }

    public override void Update()
    {
        // To save time do this before the rest of the update
        if ((prevHitpoints <= 0 && deObject.hitPoints > 0) ||
            (prevHitpoints > 0 && deObject.hitPoints <= 0) ||
            prevLevel != deObject.level)
        {
            UpdateWallSprite();

            // Have to update neighbouring walls as well.
            UpdateWallSpritesAtPos(deObject.position2D + southWestOffset);
			UpdateWallSpritesAtPos(deObject.position2D + southEastOffset);

            prevHitpoints = deObject.hitPoints;
            prevLevel = deObject.level;
            base.Update();
            
			if (deObject.hitPoints == 0)
                DestroyDrawCall();
        }
		
		// to save time, only render when hitpoints are different from last frame or healthbar is visible
		if(previousHitpoints != deObject.hitPoints || healthBar.IsVisible())
		{
			base.Update();
			previousHitpoints = deObject.hitPoints;
		}
		
        // Dependent neighbours at both the old and new positions are refreshed, so walls that lost
        // or gained this wall as a neighbour redraw.
        if (prevPos != deObject.position2D)
        {
            UpdateWallSpritesAtPos(prevPos + southWestOffset);
			UpdateWallSpritesAtPos(prevPos + southEastOffset);
            UpdateWallSpritesAtPos(deObject.position2D + southWestOffset);
			UpdateWallSpritesAtPos(deObject.position2D + southEastOffset);
            UpdateWallSprite();
            prevPos = deObject.position2D;
        }
    }

    public override Priralin.UIControl_DrawCall CreateGhostedVersion(Vector2 direction)
    {
        // The level is forced to 1 only on the home town screen and restored before returning; the
        // ghost is half transparent and uses the plain "wall_L_" sprite regardless of neighbours.
        int prevLevel = deObject.level;
        if (Game.currentScreenId == GameScreenId.Town_Home)
            deObject.level = 1;
        Priralin.UIControl_DrawCall control = CreateDrawCallControl();
        control.FindControl<Priralin.UIControl_Sprite>(true).MakeInfoUnique().SetColor(new Color(1, 1, 1, .5f));
        control.FindControl<Priralin.UIControl_Sprite>(true).info.spriteId = "wall_L_" + deObject.level;
        deObject.level = prevLevel;
        return control;
    }
}
