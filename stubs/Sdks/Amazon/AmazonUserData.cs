// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the store's user and marketplace (two-letter country code).

namespace com.amazon.device.iap.cpt
{
	public class AmazonUserData {
		public string UserId { get; set; }
		public string Marketplace { get; set; }
	}
}
