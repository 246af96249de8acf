// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the answer to Purchase (Status "SUCCESSFUL", "FAILED", ...).

namespace com.amazon.device.iap.cpt
{
	public class PurchaseResponse {
		public string RequestId { get; set; }
		public string Status { get; set; }
	}
}
