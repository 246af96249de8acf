// Stand-in for the Chartboost SDK (ads): the named places in the game where an ad may be shown.
namespace ChartboostSDK
{
	public sealed class CBLocation {
		public static readonly CBLocation Default = new CBLocation();
	}
}
