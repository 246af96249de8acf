/// <summary>
/// Shows a unit storage's party countdown and, while a party runs, a prefab effect and repeating
/// quick-scale pulses on the parent. Each Update checks that the storage is alive, outside battle
/// mode and has party time left, then creates any missing render and effect, or removes both.
/// Shutdown and Reposition drop the effect, so a running party brings it back at the current
/// position.
/// </summary>
public class RenderObject_TimeDisplay_Party : RenderObject_TimeDisplay
{
    Priralin.UIControl_Prefab partyEffect;


    public RenderObject_TimeDisplay_Party(DEObject obj) : base(obj) { }

    public override void Shutdown()
    {
        base.Shutdown();

        RemovePartyEffect();
    }

    void RemovePartyEffect()
    {
        if (partyEffect != null)
        {
            partyEffect.RemoveFromTree();
            partyEffect = null;
        }
    }

    public override void Reposition()
    {
        base.Reposition();

        RemovePartyEffect();
	}

    float timer;
    public override void Update()
    {
        var unitStorage = deObject as DEObject_UnitStorage;

        var partyTimerTimeLeft = unitStorage.partyTimeLeft;

        bool enableParticles = (unitStorage != null && unitStorage.hitPoints > 0.0f && !unitStorage.world.battleMode && partyTimerTimeLeft.TotalSeconds > 0.0f) ;

        if (enableParticles)
        {
            if (drawCall == null)
            {
                CreateRender();
            }

            if (partyEffect == null)
            {
                partyEffect = RenderObjectManager.CreatePrefabEffect("Effects/" + unitStorage.partyPrefabName, deObject.position3D + new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), -1.0f);
            }


            // The timer starts at zero, so the first pulse comes on the first enabled frame; after
            // that, 0.85 s is added back rather than reset, keeping the overshoot (-0.02 becomes
            // 0.83) so that pulses come about every 0.85 s.
            timer -= UnityEngine.Time.deltaTime;

            if (timer <= 0.0f)
            {
                var upgradeScale = new RenderObjectHandler_QuickScale();
                upgradeScale.growBy = 0.1f;
                // Each pulse is a new handler that grows the parent by 0.1.
                parent.AddHandler(upgradeScale);
                timer += 0.85f;
            }
        } else {
            if (drawCall != null)
            {
                DestroyRender();
            }

            if (partyEffect != null)
            {
                RemovePartyEffect();
            }
		}

        if (drawCall != null)
        {
            SetTimeLeft(partyTimerTimeLeft, Priralin.UIText.Get("party") + "\n");
        }
    }
}
