/*
 * Shows a bubble on a living structure that is not connected to the network, unless it is the
 * first structure being moved. Collecting only reports a message.
 */
using System;
using UnityEngine;

public class RenderObject_RoadCollectBubble : RenderObject_CollectBubble
{
	public RenderObject_RoadCollectBubble(DEObject_Structure obj) : base(obj)
	{
	}

	protected override bool ShouldDisplay()
	{
		return (Input_StructureMovement.GetMovingStructures().Count <= 0 || Input_StructureMovement.GetMovingStructures()[0] != this.deObject) && this.deObject.hitPoints > 0f && !(this.deObject as DEObject_Structure).IsConnectedToNetwork();
	}

	protected override void DoCollect()
	{
		UserMessages.ReportId("structure_connect_operational");
	}

	protected override string GetSpriteId()
	{
		return "icon_connection_collect";
	}
}
