/*
 * Callback signatures and settings enums for the offer and interstitial service. The handlers
 * carry messages, availability flags, coin deltas with transaction ids, error objects or currency
 * responses. The enums describe log level and user profile fields.
 */
namespace SponsorPay
{
	public delegate void BrandEngageRequestErrorReceivedHandler(string message);
	public delegate void BrandEngageRequestResponseReceivedHandler(bool offersAvailable);
	public delegate void BrandEngageResultHandler(string message);
	public delegate void DeltaOfCoinsResponseReceivedHandler(double deltaOfCoins, string transactionId);
	/// <summary>
	/// This ErrorHandler is separate from PlayHaven.ErrorHandler, which takes an int id and an
	/// Error; the two namespaces keep the names apart.
	/// </summary>
	public delegate void ErrorHandler(RequestError error);
	public delegate void InterstitialRequestErrorReceivedHandler(string message);
	public delegate void InterstitialRequestResponseReceivedHandler(bool offersAvailable);
	public delegate void InterstitialStatusCloseHandler(string closeReason);
	public delegate void InterstitialStatusErrorHandler(string message);
	public delegate void NativeExceptionHandler(string message);
	public delegate void OfferWallResultHandler(string message);

	/// <summary>
	/// Log levels rise in declared order from Verbose at 0 to Off at 6.
	/// </summary>
	public enum SPLogLevel
	{
		Verbose = 0,
		Debug,
		Info,
		Warn,
		Error,
		Fatal,
		Off,
	}

	/// <summary>
	/// This enum and each user-profile enum below start at 0 and number their members in declared
	/// order.
	/// </summary>
	public enum SPUserConnection
	{
		wifi = 0,
		three_g,
	}

	public enum SPUserEducation
	{
		other = 0,
		none,
		high_school,
		in_college,
		some_college,
		associates,
		bachelors,
		masters,
		doctorate,
	}

	public enum SPUserEthnicity
	{
		asian = 0,
		black,
		hispanic,
		indian,
		middle_eastern,
		native_american,
		pacific_islander,
		white,
		other,
	}

	public enum SPUserGender
	{
		male = 0,
		female,
		other,
	}

	public enum SPUserMaritalStatus
	{
		single = 0,
		relationship,
		married,
		divorced,
		engaged,
	}

	public enum SPUserSexualOrientation
	{
		straight = 0,
		bisexual,
		gay,
		unknown,
	}

	public delegate void SuccessfulCurrencyResponseReceivedHandler(SuccessfulCurrencyResponse response);
}
