// Stand-in for the maker's sound manager (Zenmetor.SoundManager). No audio device is rebuilt: the
// manager keeps the bookkeeping the game relies on (effects by name, spawned instances playing or
// stopped, music and effect volumes, pause state, the audio bundles it loaded through the game's
// BundleManager) and plays nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.SoundManager
{
	public interface ISoundEffect : IDisposable
	{
		void Play();
		void Play(Vector3 position);
		ISoundEffectInstance SpawnInstance();
	}

	public interface ISoundEffectInstance : IDisposable
	{
		Vector3 position { get; set; }
		void Play();
		void Stop();
	}

	public abstract class SoundManager
	{
		/// <summary>
		/// Null until boot starts loading the main audio bundles.
		/// </summary>
		public static SoundManager Instance { get; private set; }

		public abstract float VolumeSounds { get; set; }
		public abstract float VolumeMusic { get; set; }

		/// <summary>
		/// Null for an empty name.
		/// </summary>
		public abstract ISoundEffect GetEffect(string name);
		public abstract ISoundEffectInstance GetEffectInstance(string name);
		public abstract void PauseSoundSystem(float fadeTime);
		public abstract void ResumeSoundSystem(float fadeTime);

		/// <summary>
		/// Creates the manager on first use and loads the main audio bundle, "audio_main", through the
		/// game's BundleManager when the bundle map holds it.
		/// </summary>
		public static void StartLoadingMainAudioBundles()
		{
			if (Instance == null)
			{
				Instance = new SoundManagerImplementation();
			}
			((SoundManagerImplementation)Instance).LoadAudioBundle(SoundManagerImplementation.MainAudioBundle);
		}
	}

	public class SoundManagerImplementation : SoundManager
	{
		public const string MainAudioBundle = "audio_main";

		private readonly Dictionary<string, SoundEffect> _effects = new Dictionary<string, SoundEffect>();
		private readonly HashSet<string> _loadedBundles = new HashSet<string>();
		private readonly Dictionary<string, BundleHandle> _bundleHandles = new Dictionary<string, BundleHandle>();
		private float _volumeSounds = 1f;
		private float _volumeMusic = 1f;

		public override float VolumeSounds
		{
			get { return _volumeSounds; }
			set { _volumeSounds = Mathf.Clamp01(value); }
		}

		public override float VolumeMusic
		{
			get { return _volumeMusic; }
			set { _volumeMusic = Mathf.Clamp01(value); }
		}

		public bool IsPaused { get; private set; }

		public bool IsBundleLoaded(string bundleName)
		{
			return _loadedBundles.Contains(bundleName);
		}

		public override ISoundEffect GetEffect(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			SoundEffect effect;
			if (!_effects.TryGetValue(name, out effect))
			{
				effect = new SoundEffect(name);
				_effects.Add(name, effect);
			}
			return effect;
		}

		public override ISoundEffectInstance GetEffectInstance(string name)
		{
			ISoundEffect effect = GetEffect(name);
			return (effect != null) ? effect.SpawnInstance() : null;
		}

		public override void PauseSoundSystem(float fadeTime)
		{
			IsPaused = true;
		}

		public override void ResumeSoundSystem(float fadeTime)
		{
			IsPaused = false;
		}

		/// <summary>
		/// The asset path of an effect's clip, "Assets/Resources/Audio/NAME.wav", which the game
		/// looks up in the bundle map to load the clip's bundle.
		/// </summary>
		public string GetAudioPath(string name)
		{
			return "Assets/Resources/Audio/" + name + ".wav";
		}

		/// <summary>
		/// How far the playing music clip has got, from 0 to 1. No clip plays on this machine, so no
		/// progress is ever made.
		/// </summary>
		public float GetPlayingAudioClipTimeProgress()
		{
			return 0f;
		}

		internal void LoadAudioBundle(string bundleName)
		{
			if (_bundleHandles.ContainsKey(bundleName) || string.IsNullOrEmpty(BundleManager.Instance.GetBundlePath(bundleName)))
			{
				return;
			}
			BundleHandle handle = new BundleHandle(bundleName);
			_bundleHandles.Add(bundleName, handle);
			BundleManager.Instance.LoadBundleAsync(bundleName, OnAudioBundleLoaded, handle, BundleJob.AssetType.Audio);
		}

		private void OnAudioBundleLoaded(string bundleName)
		{
			_loadedBundles.Add(bundleName);
		}
	}

	/// <summary>
	/// A sound effect by name, shared by every caller that asks for the name. Disposing a caller's
	/// reference leaves the effect and its spawned instances alone.
	/// </summary>
	public class SoundEffect : ISoundEffect
	{
		internal SoundEffect(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>
		/// A one-shot play: with no audio device it ends as soon as it starts.
		/// </summary>
		public void Play()
		{
		}

		public void Play(Vector3 position)
		{
		}

		public ISoundEffectInstance SpawnInstance()
		{
			return new SoundEffectInstance();
		}

		public void Dispose()
		{
		}
	}

	public class SoundEffectInstance : ISoundEffectInstance
	{
		private bool _disposed;

		public Vector3 position { get; set; }

		public bool IsPlaying { get; private set; }

		public void Play()
		{
			IsPlaying = !_disposed;
		}

		public void Stop()
		{
			IsPlaying = false;
		}

		public void Dispose()
		{
			IsPlaying = false;
			_disposed = true;
		}
	}
}
