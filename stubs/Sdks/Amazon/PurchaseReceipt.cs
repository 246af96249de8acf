// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): a purchase the store has taken payment for.

namespace com.amazon.device.iap.cpt
{
	public class PurchaseReceipt {
		public string ReceiptId { get; set; }
		public string Sku { get; set; }
		public long PurchaseDate { get; set; }
		public long CancelDate { get; set; }
	}
}
