// Stands in for Prime31's GoogleSkuInfo (Google billing plugin): a SKU of the store's catalogue.
namespace P31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string description;
		public string price;
		public string priceCurrencyCode;
	}
}
