/*
 * Static rate-the-app interface whose public methods each forward to a private method of matching
 * name and arguments.
 */
namespace Zenmetor.Appirater
{
	public static class Appirater
	{
		private static void _AppiraterUserDidSignificantEvent()
		{
		}

		private static void _AppiraterRateApp()
		{
		}

		private static void _AppiraterSetSettings(double daysUntilPrompt, int usesUntilPrompt, int eventsUntilPrompt, double timeBeforeReminding, string url)
		{
		}

		private static void _AppiraterSetStrings(string msg, string msgTitle, string msgCancel, string msgRate, string msgLater)
		{
		}

		private static void _AppiraterSetReady()
		{
		}

		private static void _AppiraterEnteredForeground()
		{
		}

		public static void UserDidSignificantEvent()
		{
			_AppiraterUserDidSignificantEvent();
		}

		public static void RateApp()
		{
			_AppiraterRateApp();
		}

		public static void SetSettings(double daysUntilPrompt, int usesUntilPrompt, int eventsUntilPrompt, double timeBeforeReminding, string url)
		{
			_AppiraterSetSettings(daysUntilPrompt, usesUntilPrompt, eventsUntilPrompt, timeBeforeReminding, url);
		}

		public static void SetStrings(string title, string messageBody, string yes, string no, string later)
		{
			// The public parameters are remapped: messageBody becomes msg, title becomes msgTitle,
			// no becomes msgCancel and yes becomes msgRate.
			_AppiraterSetStrings(messageBody, title, no, yes, later);
		}

		public static void SetReady()
		{
			_AppiraterSetReady();
		}

		public static void EnteredForeground()
		{
			_AppiraterEnteredForeground();
		}
	}
}
