public static class FRAction
{
	public const int ShrinkRadius = 0;
	public const int Damage = DEExplosion.FLAG_DAMAGE_DEFENDING_UNITS | DEExplosion.FLAG_DAMAGE_DEFENDING_BUILDINGS;
	public const int HarmFriendlies = DEExplosion.FLAG_DAMAGE_ATTACKING_UNITS;
}
