// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the answer to GetUserData.

namespace com.amazon.device.iap.cpt
{
	public class GetUserDataResponse {
		public string RequestId { get; set; }
		public AmazonUserData AmazonUserData { get; set; }
	}
}
