/*
 * Callback delegates and enums for the content-request service; every callback except
 * SimpleDismissHandler receives the integer id of the request it concerns.
 */
namespace PlayHaven
{
	public delegate void BadgeUpdateHandler(int requestId, string badge);
	public delegate void DidDisplayContentHandler(int requestId);
	public delegate void DismissHandler(int requestId, DismissType dismissType);

	/// <summary>
	/// Close reasons passed to DismissHandler, with Unknown as the default value 0.
	/// </summary>
	public enum DismissType
	{
		Unknown = 0,
		NoContent,
		BackButton,
		Emergency,
		Launch,
		NoThanks,
		OptIn,
		Purchase,
		Reward,
		SelfClose,
	}

	public delegate void ErrorHandler(int requestId, Error error);
	public delegate void PurchasePresentedTriggerHandler(int requestId, Purchase purchase);

	/// <summary>
	/// Purchase outcomes, with Unset kept apart from Invalid and Error.
	/// </summary>
	public enum PurchaseResolution
	{
		Bought = 0,
		Cancelled,
		Error,
		Invalid,
		Owned,
		Unset,
	}

	public delegate void RequestCompletedHandler(int requestId);
	public delegate void RequestRegisteredHandler(int requestId);

	/// <summary>
	/// Request kinds, numbered 0 to 4 in declared order.
	/// </summary>
	public enum RequestType
	{
		Open = 0,
		Metadata,
		Content,
		Preload,
		CrossPromotionWidget,
	}

	public delegate void RewardTriggerHandler(int requestId, Reward reward);
	public delegate void SimpleDismissHandler();
	public delegate void SuccessHandler(int requestId);
	public delegate void WillDisplayContentHandler(int requestId);
}
