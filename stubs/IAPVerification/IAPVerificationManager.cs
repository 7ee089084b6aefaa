// Stands in for the IAPVerification receipt check: its server can't be reached, so it refuses.
namespace IAPVerification
{
	public static class IAPVerificationManager
	{
		public static bool IsReceiptAuthentic(string packageName, string productId, string purchaseToken)
		{
			return false;
		}
	}
}
