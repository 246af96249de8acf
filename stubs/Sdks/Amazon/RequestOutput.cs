// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the id the store gives a request; its answer carries the same id.

namespace com.amazon.device.iap.cpt
{
	public class RequestOutput {
		public string RequestId { get; set; }
	}
}
