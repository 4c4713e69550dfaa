// Stand-in for the maker's billing SDK: a product as the store described it.
namespace Zenmetor.IAP
{
	public interface IIAPProduct
	{
		string productIdentifier { get; }
		string title { get; }
		string description { get; }
		decimal price { get; }
		string priceAsString { get; }
		string currencySymbol { get; }
		string currencyCode { get; }
		string countryCode { get; }
		string localeIdentifier { get; }
	}
}
