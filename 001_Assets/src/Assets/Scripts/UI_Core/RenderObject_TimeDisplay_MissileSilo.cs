/// <summary>
/// Shows the silo's rearm countdown, labelled with the "acquiring_missile" text, only while the
/// silo is alive, outside battle mode and has time left; each Update creates or destroys the render
/// as that condition changes.
/// </summary>
public class RenderObject_TimeDisplay_MissileSilo : RenderObject_TimeDisplay
{
    public RenderObject_TimeDisplay_MissileSilo(DEObject obj) : base(obj) { }

    public override void Update()
    {
        var silo = deObject as DEObject_MissileSilo;
        var rearmTimerTimeLeft = silo.GetTimeLeftToRearm();

        bool showTimeLeft = (silo != null && silo.hitPoints > 0.0f && !silo.world.battleMode && rearmTimerTimeLeft.TotalSeconds > 0.0f);

        if (showTimeLeft && drawCall == null)
        {
            CreateRender();
        }

        if (!showTimeLeft && drawCall != null)
        {
            DestroyRender();
        }

        if (drawCall != null)
        {
            SetTimeLeft(rearmTimerTimeLeft, Priralin.UIText.Get("acquiring_missile") + "\n");
        }
    }
}
