// Stands in for Prime31's GooglePurchase (Google billing plugin): an owned purchase.
namespace P31
{
	public class GooglePurchase
	{
		public string packageName;
		public string productId;
		public string purchaseToken;
	}
}
