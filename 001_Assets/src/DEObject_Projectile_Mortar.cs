/// <summary>
/// Projectile: DEObject_Projectile_Mortar
/// </summary>
public class DEObject_Projectile_Mortar : DEObject_Projectile
{
	/// <summary>
	/// Flight time in seconds; the same value is passed as the explosion's fourth argument.
	/// </summary>
	const float timeToTarget = 1.5f;

	/// <summary>
	/// Both ends are fixed at launch, so the shell lands at targetPosition even if the target has
	/// moved.
	/// </summary>
	public UnityEngine.Vector2 initialPosition;
	public UnityEngine.Vector2 targetPosition;

	private float timer;

	public DEObject_Projectile_Mortar()
    {
        shape = new FShape_Rect(UnityEngine.Vector2.one * 0.1f);
        hitPoints = 100f;
        level = 1;

        timer = 0;
    }

    public override string objectTypeId
    {
        get { return "projectile_mortar"; }
    }

    public override string spreadsheetName
    {
        get { return null; }
    }

    public override bool isSavedWithGameState
    {
        get { return false; }
    }

    public override FShape_Rect outerBounds
    {
        get { return shape as FShape_Rect; }
    }

    public override void AlignToGrid()
    {
    }

    public override void Update()
    {
        base.Update();

        timer += DE.gameFrameLength;

        float realTime = timer / timeToTarget;
        // Height comes from the bounce curve alone. The ground part of the position is set
        // separately below.
        SetPosition((UnityEngine.Vector3)position2D + new UnityEngine.Vector3(0, 0, DE.BounceFunction(realTime, 1f, 18, 1f, 0f, 0f)));

        if (realTime >= 1f)
        {
            // Explodes at ground position with the FLAG_DAMAGE_ATTACKING_UNITS flag, then shakes
            // the camera and removes the shell.
            DEExplosion.Create(world, position2D, (float)damageCaused, timeToTarget, "Effects/MortarExplode", "game_mortar_explode",
                true,
               DEExplosion.FLAG_DAMAGE_ATTACKING_UNITS,
                owner,                
                true,
                true,
                true
            );
            RenderObjectManager.CameraShakeEffect();
            RemoveFromWorld();
        }
        else 
        {
            // Linear ground path. Example: timer 0.75 gives realTime 0.5, so the shell is halfway
            // from initialPosition to targetPosition.
            UnityEngine.Vector2 newPos = initialPosition + (targetPosition - initialPosition) * realTime;            
            SetPosition(newPos);
        }
    }
}
