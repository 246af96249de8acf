/// <summary>
/// Jailed unit state that shows idle (or dance, 1% of the time) and after a random wait of 200 to
/// 539 cycles switches to JailedMove.
/// </summary>
public class UnitState_Jailed : UnitState
{
    public const int UnitStateId = StateId.Jailed;
    private int cyclesToGo;

	public UnitState_Jailed(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		owner.animPlayer.SetAnim((!(owner.world.random.next < 0.01f)) ? "idle" : "dance");
		cyclesToGo = 200 + (int)(owner.world.random.nextUint % 340u);
	}

	public override void Update()
	{
		base.Update();
		// The post-decrement means a starting value of 200 switches on the 201st update.
		if (cyclesToGo-- <= 0)
		{
			SetState(StateId.JailedMove);
		}
	}
}
