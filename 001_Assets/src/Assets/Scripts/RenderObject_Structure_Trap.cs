/*
 * Draws traps, but only while they should be visible: destroyed traps, traps marked visible in
 * battle, and traps in the player's own world or group outside battle, never on the Town_Visit
 * screen. In battle, a trap that already had zero hit points on its first Update stays hidden
 * while it remains at zero. Update replaces the base logic and drops the floor and health bar, and
 * destroyed traps use the floorDestroyed sprite.
 */
using UnityEngine;

public class RenderObject_Structure_Trap : RenderObject_Structure {

	/// <summary>
	/// Whether the current draw call was built for a destroyed trap; a change in either direction
	/// drops it so it is rebuilt with the right sprite.
	/// </summary>
	bool wasDestroyed;

	bool wasArmedFirstUpdate;
	bool firstUpdate = true;

	public RenderObject_Structure_Trap(DEObject_Trap obj) : base(obj)
	{
		this.RemoveFirst<RenderObject_Floor>();
		this.RemoveFirst<RenderObject_ProgressBar_Health>();
		wasDestroyed = obj.hitPoints <= 0;
	}

	public override void Update()
	{
		// base.Update is not called, so in battle the children and handlers are not updated at
		// all.
		if (!deObject.world.battleMode)
		{
			UpdateChildrenAndHandlers();
		}

		if (firstUpdate)
		{
			wasArmedFirstUpdate = deObject.hitPoints > 0;
			firstUpdate = false;
		}

		bool visible =
			(
				(deObject.hitPoints == 0) ||
				(deObject.world.battleMode && (deObject as DEObject_Trap).visible) ||
				(!deObject.world.battleMode && deObject.world.groupId >= 0 && deObject.world.groupId == Game.lastKnownHomeTown.groupId) ||
				(!deObject.world.battleMode && deObject.world.worldId == Game.lastKnownHomeTown.worldId)
			);

		if (visible && Game.currentScreenId != GameScreenId.Town_Visit && (deObject.hitPoints != 0 || wasArmedFirstUpdate || !deObject.world.battleMode))
		{
			Update_Visible();
		}
		else
		{
			if (drawCall != null)
			{
				DestroyDrawCall();
			}
		}
	}

	void Update_Visible()
	{
		if (drawCall == null)
		{
			if (deObject.hitPoints > 0)
			{
				wasDestroyed = false;
			}
			else
			{
				wasDestroyed = true;
			}

			// Set before CreateDrawCall so that UpdateDrawOrder applies the value 15 to destroyed
			// mines.
			if (deObject is DEObject_Trap_Mine && deObject.hitPoints <= 0)
			{
				zOffsetTweak = 15;
			}
			else
			{
				zOffsetTweak = 0;
			}

			CreateDrawCall();
		}

		// A trap drawn armed that reaches zero is dropped here; the next frame's Update_Visible
		// rebuilds it with the destroyed sprite.
		if ((wasDestroyed == false && deObject.hitPoints <= 0)
			||
			(wasDestroyed && deObject.hitPoints > 0))
		{
			DestroyDrawCall();
			DestroyAnims();
		}

		if (deObject.hitPoints > 0 && displayedLevel != deObject.level)
		{
			AudioManager.Play("ui_structure_upgrade_complete");

			DestroyDrawCall();
			CreateDrawCall();
			RecreateAnims();
		}

		if (drawCall != null) {
			drawCall.UpdateGameObjectPosition();
		}
	}

	public override string GetSpriteIdForLevel()
	{
		if (deObject.hitPoints <= 0)
		{
			return deObject.spreadsheet.GetString("floorDestroyed");
		}
		return base.GetSpriteIdForLevel ();
	}
}
