// Stand-in for OnePF's Windows Phone 8 plugin: Go() opens the store's rating page, and there is no Windows Phone store here.
namespace OnePF.WP8
{
	public static class RatingSystem {
		public static void Go() {
		}
	}
}
