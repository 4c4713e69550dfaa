// Stand-in for the SponsorPay offer-wall SDK's callback payloads. On this device the offer wall
// never answers, so no error or currency response is ever reported; the game only names these
// types in its handler delegates.
namespace SponsorPay
{
	public class RequestError
	{
	}

	public class SuccessfulCurrencyResponse
	{
	}
}
