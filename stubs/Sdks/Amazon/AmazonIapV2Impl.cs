// Stand-in for the Amazon In-App Purchasing v2 plugin (com.amazon.device.iap.cpt): a store where nothing is paid.
// Like the real plugin, it answers each request on a later frame through the registered listeners:
// the user is the device's, no product is on sale, every purchase fails and there are never any receipts.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace com.amazon.device.iap.cpt
{
	public class AmazonIapV2Impl : MonoBehaviour, IAmazonIapV2 {
		static AmazonIapV2Impl instance;

		public static IAmazonIapV2 Instance {
			get {
				if (instance == null)
					instance = new GameObject("AmazonIapV2Impl").AddComponent<AmazonIapV2Impl>();
				return instance;
			}
		}

		readonly List<Action> answers = new List<Action>();
		AmazonUserData user;

		Action<GetUserDataResponse> userDataListeners = delegate { };
		Action<GetProductDataResponse> productDataListeners = delegate { };
		Action<PurchaseResponse> purchaseListeners = delegate { };
		Action<GetPurchaseUpdatesResponse> purchaseUpdatesListeners = delegate { };

		void Awake() {
			user = new AmazonUserData { UserId = SystemInfo.deviceUniqueIdentifier, Marketplace = RegionInfo.CurrentRegion.TwoLetterISORegionName };
		}

		void Update() {
			Action[] due = answers.ToArray();
			answers.Clear();
			foreach (Action answer in due)
				answer();
		}

		RequestOutput NewRequest() {
			return new RequestOutput { RequestId = Guid.NewGuid().ToString() };
		}

		public RequestOutput GetUserData() {
			RequestOutput request = NewRequest();
			answers.Add(delegate { userDataListeners(new GetUserDataResponse { RequestId = request.RequestId, AmazonUserData = user }); });
			return request;
		}

		public RequestOutput GetProductData(SkusInput skusInput) {
			RequestOutput request = NewRequest();
			answers.Add(delegate { productDataListeners(new GetProductDataResponse { RequestId = request.RequestId, ProductDataMap = new Dictionary<string, ProductData>() }); });
			return request;
		}

		public RequestOutput Purchase(SkuInput skuInput) {
			RequestOutput request = NewRequest();
			answers.Add(delegate { purchaseListeners(new PurchaseResponse { RequestId = request.RequestId, Status = "FAILED" }); });
			return request;
		}

		public RequestOutput GetPurchaseUpdates(ResetInput resetInput) {
			RequestOutput request = NewRequest();
			answers.Add(delegate { purchaseUpdatesListeners(new GetPurchaseUpdatesResponse { RequestId = request.RequestId, AmazonUserData = user, Receipts = new List<PurchaseReceipt>() }); });
			return request;
		}

		public void NotifyFulfillment(NotifyFulfillmentInput notifyFulfillmentInput) {
		}

		public void AddGetUserDataResponseListener(Action<GetUserDataResponse> listener) {
			userDataListeners += listener;
		}

		public void AddGetProductDataResponseListener(Action<GetProductDataResponse> listener) {
			productDataListeners += listener;
		}

		public void AddPurchaseResponseListener(Action<PurchaseResponse> listener) {
			purchaseListeners += listener;
		}

		public void AddGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> listener) {
			purchaseUpdatesListeners += listener;
		}
	}
}
