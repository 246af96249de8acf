public class RenderObject_Bunker : RenderObject_Structure
{
	public RenderObject_Bunker(DEObject_Bunker obj) : base(obj)
	{
		this.AddChild(new RenderObject_StructureRange(obj, obj.ComputeMaxAttackRange));
	}
}
