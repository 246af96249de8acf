// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): tells the store a receipt has been served.

namespace com.amazon.device.iap.cpt
{
	public class NotifyFulfillmentInput {
		public string ReceiptId { get; set; }
		public string FulfillmentResult { get; set; }
	}
}
