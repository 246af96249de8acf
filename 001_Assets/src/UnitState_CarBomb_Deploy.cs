/// <summary>
/// Deploys like any vehicle, but counts down two seconds of deltaTime from OnStart and then sets
/// hit points to zero.
/// </summary>
internal class UnitState_CarBomb_Deploy : UnitState_Vehicle_Deploy
{
	float explosionTimer;

	public UnitState_CarBomb_Deploy(DEObject_Vehicle_CarBomb owner) : base(owner)
	{
	}


	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		AudioManager.Play("carbomb_deploy", owner);

		explosionTimer = 2f;
	}

	public override void Update()
	{
		explosionTimer -= UnityEngine.Time.deltaTime;
		if (explosionTimer <= 0)
		{
			// Hit points are zeroed before base.Update runs, so the base check sends the state to
			// kReset in the same update.
			owner.hitPoints = 0;
		}

		base.Update();
	}
}
