public class RenderObject_Club : RenderObject_Bunker
{
	public RenderObject_Club(DEObject_Club obj) : base(obj)
	{
		this.AddChild(new RenderObject_TimeDisplay_TroopRequest(obj));
	}
}
