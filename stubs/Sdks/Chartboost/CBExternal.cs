// Stand-in for the Chartboost SDK (ads): there are no ads here, so nothing gets cached and nothing is shown.
namespace ChartboostSDK
{
	public static class CBExternal {
		public static void init() {
		}

		public static void cacheMoreApps(CBLocation location) {
		}

		public static void showMoreApps(CBLocation location) {
		}
	}
}
