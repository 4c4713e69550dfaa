// Stand-in for the PlayHaven ad SDK's callback payloads. On this device no content is ever shown,
// so no error, purchase or reward is ever reported; the game only names these types in its
// handler delegates.
namespace PlayHaven
{
	public class Error
	{
	}

	public class Purchase
	{
	}

	public class Reward
	{
	}
}
