// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the product to buy.

namespace com.amazon.device.iap.cpt
{
	public class SkuInput {
		public string Sku { get; set; }
	}
}
