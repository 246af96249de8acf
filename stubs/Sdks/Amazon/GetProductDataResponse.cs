// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the answer to GetProductData: the products on sale, by SKU.
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
	public class GetProductDataResponse {
		public string RequestId { get; set; }
		public Dictionary<string, ProductData> ProductDataMap { get; set; }
	}
}
