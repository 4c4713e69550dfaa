/*
 * Single-method contract that produces an ABTestingResolution.
 */
namespace Zenmetor.ABTesting
{
	public interface IABTestingResolver
	{
		ABTestingResolution Resolve();
	}
}
