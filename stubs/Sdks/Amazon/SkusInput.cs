// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the products to ask the store about.
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
	public class SkusInput {
		public List<string> Skus { get; set; }
	}
}
