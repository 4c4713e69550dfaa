/*
 * Contracts for hearing locale changes and for opening a data stream by name.
 */
using System.IO;

namespace Zenmetor.Localization
{
	public interface ILocaleListener
	{
		void HandleLocaleChanged(string locale);
	}

	public interface IStreamGetter
	{
		Stream GetStream(string name);
	}
}
