/// <summary>
/// Plays removal audio for an awarded removable; one granting runes on a live map also plays a
/// currency sound and spawns a currency effect, then the base shutdown runs.
/// </summary>
public class RenderObject_Removable : RenderObject_Structure
{
    public RenderObject_Removable(DEObject_Removable obj) : base(obj)
    {
    }

    public override void Shutdown()
    {    
        DEObject_Removable removable = this.deObject as DEObject_Removable;
        if (removable != null && removable.awarded)
        {
            if (removable.runesToGive > 0 && Map.mapRoot != null)
            {
                // At zero world updates only the visual effect is skipped; the sound still plays.
                if (deObject.world.updateCount > 0)
                {
                    RenderObjectManager.CreateGiveCurrencyEffect(this.deObject.position2D, DECurrencyType.CurrencyP, removable.runesToGive);
                }
                AudioManager.Play("ui_removable_givespecialcurrency");
            }
            AudioManager.Play("ui_removable_removed");
        }
        base.Shutdown();
    }
}
