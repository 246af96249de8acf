public static class DEObjectImpactType
{
	public const int Explosive = DEExplosion.FLAG_DAMAGE_DEFENDING_UNITS | DEExplosion.FLAG_DAMAGE_ATTACKING_UNITS | DEExplosion.FLAG_DAMAGE_DEFENDING_BUILDINGS;
}
