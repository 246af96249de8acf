public static class UnitStateEnum
{
	public const int pursue = StateId.Pursue, destroyinside = StateId.TakeCover;
}
