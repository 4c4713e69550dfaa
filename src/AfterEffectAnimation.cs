using System.Collections.Generic;
using System.Xml;
using UnionAssets.FLE;
using UnityEngine;

/// <summary>
/// Plays a cutscene exported from the animation editor as frames over time. The data file gives
/// the length in frames and the frame rate:
/// <code>&lt;animation&gt;&lt;totalFrames&gt;300&lt;/totalFrames&gt;&lt;frameRate&gt;30&lt;/frameRate&gt;&lt;/animation&gt;</code>
/// The frame images stay in imagesFolder of the bundle; the engine stand-in draws nothing, so they
/// are not loaded. "animation_complete" is dispatched when a run that does not loop reaches its
/// last frame, and "animation_failedtoload" when the data cannot be read.
/// </summary>
public class AfterEffectAnimation : MonoBehaviour
{
	public const string AnimationCompleteEvent = "animation_complete";

	public const string AnimationFailedToLoadEvent = "animation_failedtoload";

	public TextAsset dataFile;

	public string imagesFolder;

	public BundleHandle bundleHandle;

	public bool Loop;

	public bool PlayOnStart = true;

	private float _frameRate = 30f;

	private int _totalFrames;

	private float _time;

	private bool _isPlaying;

	private Dictionary<string, List<EventHandlerFunction>> _listeners = new Dictionary<string, List<EventHandlerFunction>>();

	public bool isPlaying
	{
		get
		{
			return _isPlaying;
		}
	}

	public int totalFrames
	{
		get
		{
			return _totalFrames;
		}
	}

	public int currentFrame
	{
		get
		{
			return Mathf.FloorToInt(_time * _frameRate);
		}
		set
		{
			_time = value / _frameRate;
		}
	}

	public void addEventListener(string eventName, EventHandlerFunction handler)
	{
		List<EventHandlerFunction> handlers;
		if (!_listeners.TryGetValue(eventName, out handlers))
		{
			handlers = new List<EventHandlerFunction>();
			_listeners.Add(eventName, handlers);
		}
		handlers.Add(handler);
	}

	private void dispatch(string eventName)
	{
		List<EventHandlerFunction> handlers;
		if (_listeners.TryGetValue(eventName, out handlers))
		{
			foreach (EventHandlerFunction handler in handlers.ToArray())
			{
				handler();
			}
		}
	}

	/// <summary>
	/// Reads the data file again and starts at the first frame, playing at once with PlayOnStart.
	/// </summary>
	public void OnAnimationDataChange()
	{
		Stop();
		_time = 0f;
		_totalFrames = 0;
		if (dataFile != null)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(dataFile.text);
				_totalFrames = HdXmlUtils.GetInt(doc.DocumentElement, "totalFrames", 0);
				_frameRate = HdXmlUtils.GetFloat(doc.DocumentElement, "frameRate", 30f);
			}
			catch (XmlException)
			{
				_totalFrames = 0;
			}
		}
		if (_totalFrames <= 0 || _frameRate <= 0f)
		{
			dispatch(AnimationFailedToLoadEvent);
			return;
		}
		if (PlayOnStart)
		{
			Play();
		}
	}

	public void Play()
	{
		if (_totalFrames > 0)
		{
			_isPlaying = true;
		}
	}

	public void Stop()
	{
		_isPlaying = false;
	}

	private void Update()
	{
		if (!_isPlaying)
		{
			return;
		}
		_time += Time.deltaTime;
		if (currentFrame < _totalFrames)
		{
			return;
		}
		if (Loop)
		{
			_time -= _totalFrames / _frameRate;
			return;
		}
		_time = _totalFrames / _frameRate;
		_isPlaying = false;
		dispatch(AnimationCompleteEvent);
	}
}
