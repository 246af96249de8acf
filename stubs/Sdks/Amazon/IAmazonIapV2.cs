// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): the store's interface.
using System;

namespace com.amazon.device.iap.cpt
{
	public interface IAmazonIapV2 {
		RequestOutput GetUserData();
		RequestOutput GetProductData(SkusInput skusInput);
		RequestOutput Purchase(SkuInput skuInput);
		RequestOutput GetPurchaseUpdates(ResetInput resetInput);
		void NotifyFulfillment(NotifyFulfillmentInput notifyFulfillmentInput);

		void AddGetUserDataResponseListener(Action<GetUserDataResponse> listener);
		void AddGetProductDataResponseListener(Action<GetProductDataResponse> listener);
		void AddPurchaseResponseListener(Action<PurchaseResponse> listener);
		void AddGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> listener);
	}
}
