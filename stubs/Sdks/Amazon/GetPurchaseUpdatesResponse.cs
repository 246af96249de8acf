// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the answer to GetPurchaseUpdates: the receipts not yet fulfilled.
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
	public class GetPurchaseUpdatesResponse {
		public string RequestId { get; set; }
		public AmazonUserData AmazonUserData { get; set; }
		public List<PurchaseReceipt> Receipts { get; set; }
	}
}
