using Priralin;

public class InAppPurchaseValidatorBase
{
	public static string CreateAmazonOrderId(string amazonUserId, string receiptId)
	{
		if (receiptId == null || receiptId.Length < 3 || amazonUserId == null || amazonUserId.Length < 3)
		{
			DEDebug.LogErrorWithStackTrace("Invalid receiptId: " + receiptId + " or amazonUserId=" + amazonUserId);
			return null;
		}

		//The amazon user id may be too long, so truncate it, I chose 20 as it just means a potential small conflict if someone else finds our orderid and returns a too old receipt.
		if (amazonUserId.Length > 20)
		{
			amazonUserId = amazonUserId.Substring(0, 20);
		}

		string orderId = "AMZ_" + amazonUserId + "_" + receiptId;

		// With a 20-character user id the prefix "AMZ_" + id + "_" is 25 characters, so receipt
		// ids beyond 170 characters are cut.
		if (orderId.Length > 195)
		{
			orderId = orderId.Substring(0, 195);
		}

		return orderId;
	}
}	
