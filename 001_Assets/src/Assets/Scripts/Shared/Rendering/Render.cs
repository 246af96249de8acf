/*
 * Defines named depth offsets, ordered from -1080 up to 199, for stacking popups, loading screens,
 * HUD, effects, structures, floor markers and map tiles, plus a runtime lookup that turns a field
 * name string into its value.
 */
using UnityEngine;
using System;

[System.Serializable]
public static class RenderZOffsets
{
	public const float UI_CONFIRM_POPUPS 			 = -1080f;
	public const float UI_TRANSITIONSCREEN     		= -1071f;
	public const float UI_MESSAGES 			     	 = -1070f;

	public const float UI_LOADING_SCREEN_FRONT		 = -1066f;
	public const float UI_LOADING_SCREEN			 = -1065f;
	public const float UI_LOADING_SCREEN_BG			 = -1064f;
	public const float UI_SINGLE_PLAYER_MISSIONS_MENU= -1060f;
	public const float UI_SINGLE_PLAYER_MISSIONS	 = -1059f;

	public const float POP_UP_MENUS					 = -1055f;	// confirmationPopups etc
	public const float POP_UPS						 = -1050f;	// New popups design

	public const float FULL_SCREEN_WINDOW_ELEMENTS	 = -1045f;  // Content on full screen popups
	public const float FULL_SCREEN_WINDOW			 = -1040f;  // Full screen windows

	public const float UI_LEVEL_1                    = -1031f;
	public const float UI_LEVEL_0                    = -1030f;

	public const float HUD						   = -1027f;
	public const float POST_PROCESS_EFFECTS        = -1025f;
	public const float EXTRACTOR_POPUPS		 	   = -1021f;	// some selectable icons
	public const float UI_MOVEMENT_ARROWS            = -1019f;

    public const float DEBUG_RENDER                  = -1000f;

	public const float PROGRESS_BARS				= -995f;
	public const float PARTICLE_EFFECTS_GAME		= -990f;

	/// <summary>
	/// The front and back structure values straddle zero, so everything placed from structure
	/// depths lies between the game effects above and the floor layers below.
	/// </summary>
	public const float STRUCTURES_FRONT              = -973.02f;
    public const float STRUCTURES_BACK               = 173.018f;

	public const float FLOOR_INDICATORS				= 191f;

	public const float SPOT_SHADOWS					= 195f;
	public const float CARPET_DRAWCALLS_NEAR		= 197f;
	public const float CARPET_DRAWCALLS_FAR			= 198f;
	public const float MAP_TILES					= 199f;

	/// <summary>
	/// Scans the public fields by reflection and compares names exactly and case-sensitively; for
	/// example "HUD" returns -1027 and "hud" finds nothing.
	/// </summary>
	public static float ZOffsetFunc( string s )
	{
		if (s!=null)
		{
			Type type = typeof(RenderZOffsets);
			foreach( var info in type.GetFields() )
			{
				if (info.Name == s) 
				{
					// Every field here is a float constant, so the cast unboxes the value
					// directly.
					return (float) info.GetValue(null); 		// null as it's static so no object.
				}
			}
		}

		// Reached for null or any unmatched name; callers then get 0, which lies between the
		// structure offsets.
		DEDebug.LogError( "Couldn't locate RenderZOffset '"+s+"'" );
		return 0f;
	}
}
