/*
 * Sound-system internals: a disposable provider hands audio source wrappers to owners, and IEvent
 * adds and removes handlers. An update pump exposes update and level-loaded events plus real game
 * time.
 */
using System;

namespace Zenmetor.SoundManager.Internals
{
	public interface IAudioSourceProvider : IDisposable
	{
		IAudioSourceWrapper GetSource(IAudioSourceOwner owner);
	}

	public interface IEvent
	{
		void AddHandler(Action handler);
		void RemoveHandler(Action handler);
	}

	public interface IUpdatePump
	{
		IEvent updateEvent { get; }
		IEvent levelLoadedEvent { get; }
		float realGameTime { get; }
	}
}
