/*
 * Mortar renderer that adds range and minimum-range children outside battle and pulses its scale
 * on each frame it fires.
 */
using UnityEngine;

public class RenderObject_Mortar : RenderObject_DefensiveStructure
{
	public RenderObject_Mortar(DEObject_Structure obj) : base(obj)
	{
		if (!obj.world.battleMode)
		{
			this.AddChild(new RenderObject_StructureRange(obj, null));
			this.AddChild(new RenderObject_StructureRange_Min(obj));
		}
	}

	public override void Update()
	{
		base.Update();
		if (this.deObject != null && (this.deObject as DEObject_Mortar).shotThisFrame)
		{
			// An existing pulse is reset instead of a second handler being added.
			RenderObjectHandler_QuickScale quickScale = this.FindFirstHandler<RenderObjectHandler_QuickScale>();
			if (quickScale == null)
			{
				this.AddHandler(new RenderObjectHandler_QuickScale());
			}
			else
			{
				quickScale.Reset();
			}
		}
	}
}
