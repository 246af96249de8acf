// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): whether to ask for all purchase updates from the beginning.

namespace com.amazon.device.iap.cpt
{
	public class ResetInput {
		public bool Reset { get; set; }
	}
}
