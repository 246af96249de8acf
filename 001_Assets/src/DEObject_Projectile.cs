/// <summary>
/// Base for projectiles, holding target, shooter, damage and faction flag; never targetable.
/// </summary>
public abstract class DEObject_Projectile : DEObject
{
    public DEObject target;
    public DEObject owner;
    public int damageCaused = 1;
    public bool isFromAttackingFaction = true;

    protected DEObject_Projectile()
    {
    }

    public override bool isTargetable { get { return false; } }
}
