// Stand-in for the HoneyTracks analytics SDK: the scene's tracking component; accepts the events and logs them.
using UnityEngine;

public class HoneyTracksManagerBase : MonoBehaviour {
	static HoneyTracksManagerBase current;

	public static HoneyTracksManagerBase Default() {
		return current;
	}

	void Awake() {
		current = this;
	}

	public void TrackLogin() {
		Track("login");
	}

	public void TrackLogout() {
		Track("logout");
	}

	public void TrackSignup() {
		Track("signup");
	}

	public void TrackLevelup(int level) {
		Track("levelup " + level);
	}

	public void TrackUserCustomStaticClassification(string classification) {
		Track("classification " + classification);
	}

	public void TrackFeatureUsage(string feature, string subFeature, string detail, int count) {
		TrackFeatureUsage(feature, subFeature, detail, null, count);
	}

	public void TrackFeatureUsage(string feature, string subFeature, string detail, HoneyTracks.GameCurrency currency, int count) {
		Track("feature " + feature + " " + subFeature + " " + detail + " x" + count + Describe(currency));
	}

	public void TrackVirtualCurrencyPurchase(int amount, string currencyName, string paymentType, double revenue, string revenueCurrency, double payout, string payoutCurrency) {
		Track("currency purchase " + amount + " " + currencyName + " by " + paymentType + " for " + revenue + " " + revenueCurrency + " (payout " + payout + " " + payoutCurrency + ")");
	}

	public void TrackVirtualGoodsFeaturePurchase(string feature, string subFeature, double amount, string currencyName, HoneyTracks.GameCurrency currency, int quantity, bool isFree) {
		Track("goods purchase " + feature + " " + subFeature + " x" + quantity + " for " + amount + " " + currencyName + Describe(currency) + (isFree ? " (free)" : ""));
	}

	static string Describe(HoneyTracks.GameCurrency currency) {
		string text = "";
		if (currency != null)
			foreach (var pair in currency)
				text += " " + pair.Key + "=" + pair.Value;
		return text;
	}

	static void Track(string text) {
		Debug.Log("HoneyTracks: " + text);
	}
}
