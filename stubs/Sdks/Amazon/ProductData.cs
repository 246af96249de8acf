// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): a product on sale.

namespace com.amazon.device.iap.cpt
{
	public class ProductData {
		public string Price { get; set; }
	}
}
