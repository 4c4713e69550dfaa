// Stand-in for the maker's billing SDK: the product record filled from the store's item list.
namespace Zenmetor.IAP
{
	public class Product : IIAPProduct
	{
		public string productIdentifier { get; set; }
		public string title { get; set; }
		public string description { get; set; }
		public decimal price { get; set; }
		public string priceAsString { get; set; }
		public string currencySymbol { get; set; }
		public string currencyCode { get; set; }
		public string countryCode { get; set; }
		public string localeIdentifier { get; set; }
	}
}
