/*
 * Video-ad provider contract to activate, deactivate, show and check availability. Events signal
 * start and finish, and onReward carries the reward as an unsigned count; debugInfo gives
 * diagnostic text.
 */
using System;

namespace Zenmetor.VideoAds.Providers
{
	public interface IProviderImpl
	{
		event Action onStarted;
		event Action onFinished;
		event Action<uint> onReward;

		void Activate();
		void Deactivate();
		void Show();

		bool isAvailable { get; }

		uint GetExpectedReward();

		string debugInfo { get; }
	}
}
