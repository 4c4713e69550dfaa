/*
 * Plays a sequence of splash textures. Each configured profile gets a TextureState that times its
 * fade-in, hold and fade-out from the moment it starts. Intro starts the first state and sets the
 * current texture's alpha every frame. It advances only after the state's time has run out and
 * NextLogo has been called. The sequence ends when the index passes the last entry or lands on an
 * unconfigured one.
 */
using UnityEngine;

[System.Serializable]
public class IntroTextureProfile
{
	public UITexture texture;
	public bool resize = false;

	public float fadeInPeriod = 1f;
	public float showPeriod = 2f;
	public float fadeOutPeriod = 1f;
}

public class TextureState
{
	private float _fadeInTime;
	private float _showTime;
	private float _fadeOutTime;
	/// <summary>
	/// -1 marks the state as not started; currentTime reports -1 until Start.
	/// </summary>
	private float _startTime = -1f;
	private float _invFadeInPhase;

	/// <summary>
	/// Periods become cumulative end times. For example, periods 1, 2 and 1 give a fade-in end of
	/// 1, a show end of 3, a finish at 4 and an inverse of 1.
	/// </summary>
	public TextureState(IntroTextureProfile profile)
	{
		_fadeInTime = profile.fadeInPeriod;
		_showTime = profile.fadeInPeriod + profile.showPeriod;
		_fadeOutTime = _showTime + profile.fadeOutPeriod;		
		_invFadeInPhase = 1f / profile.fadeInPeriod;
	}

	public float currentTime
	{
		get { return _startTime != -1f ? Time.time - _startTime : -1f;}
	}

	public void Start()
	{
		_startTime = Time.time;
	}

	/// <summary>
	/// Alpha ramps linearly during fade-in (0.5 s into a 1 s fade gives 0.5). It then stays at 1
	/// through show and fade-out. Before Start it is 0.
	/// </summary>
	public float GetAlpha()
	{
		if (Util.InRange<float>(currentTime, 0f, _fadeInTime))
		{
			return currentTime * _invFadeInPhase;
		}
		else if (currentTime > _fadeInTime)
		{
			return 1f;
		}
		return 0f;
	}
	public bool HasFinished()
	{
		// Before Start currentTime is -1, so this stays false.
		return currentTime >= _fadeOutTime;
	}

}



public class Intro : MonoBehaviour
{
	public UILabel infoLabel;

	public IntroTextureProfile[] textures = new IntroTextureProfile[0];

	private float _startTime;
	private bool _logosFinished = false;

	private TextureState[] _states;
	private int _currentTextureIndex = -1;

	private TextureState currentState
	{
		get { return (_currentTextureIndex < 0 || _currentTextureIndex >= _states.Length) ? null : _states[_currentTextureIndex];}
	}

	private UITexture currentTexture
	{
		get { return (_currentTextureIndex < 0 || _currentTextureIndex >= textures.Length) ? null : textures[_currentTextureIndex].texture; }
	}
	

	private void Start()
	{
		// Makes this object the UI camera's generic event handler so it receives OnPress.
		// OnDestroy clears it.
		UICamera.genericEventHandler = gameObject;
	
		_states = new TextureState[textures.Length];

		for (int i = 0; i < textures.Length; ++i)
		{
			IntroTextureProfile profile = textures[i];

			// Skipped entries leave a null slot in _states, and reaching that slot ends the
			// sequence.
			if (profile == null || profile.texture == null)
			{
				continue;
			}

			profile.texture.alpha = 0f;
			if (profile.resize)
			{
				// Width becomes the screen width minus 200 and height keeps the aspect ratio. A
				// 400x200 texture on a 1280-wide screen becomes 1080x540.
				float newWidth = UIUtil.ScreenWidth() - 200f;
				float ratio = UIUtil.GetWidth(profile.texture) / UIUtil.GetHeight(profile.texture);
				UIUtil.SetSize(profile.texture, newWidth, newWidth / ratio);

			}
			_states[i] = new TextureState(profile);
		}

		// Player already watched introduction
		if (PlayerPrefs.GetInt("SeenLogos", 0) == 1)
		{
		}
		else
		{
			PlayerPrefs.SetInt("SeenLogos", 1);
		}

		// With no usable first entry nothing plays, and Update returns immediately from then on.
		if (_states == null || _states.Length == 0 || _states[0] == null)
		{
			_logosFinished = true;
		}
		else
		{
			// An empty label is deactivated, so it does not force the texture alpha to 0.
			SetInfoText(string.Empty);
			NextState();

		}
	}

	/// <summary>
	/// NextLogo sets this flag and NextState clears it, so each call advances at most one texture.
	/// </summary>
	bool _nextState = false;
	private void NextState()
	{
		// Hides the outgoing texture, moves the index forward, then starts the new state's clock.
		_nextState = false;
		if (currentTexture != null)
		{
			currentTexture.alpha = 0f;
		}
		
		++_currentTextureIndex;

		if (currentState != null)
		{
			currentState.Start();
		}
	}

	public void UpdateCurrentState()
	{
		if (currentTexture != null && currentState != null)
		{
			// Both conditions are required: a finished state keeps its texture at full alpha until
			// NextLogo is called.
			if (currentState.HasFinished() && _nextState)
			{
				NextState();
			}
			else
			{
				// While the info label is visible, the texture stays hidden whatever its timing.
				currentTexture.alpha = UIUtil.IsActive(infoLabel) ? 0f : currentState.GetAlpha();
			}
		}

		// An index past the end or on a skipped entry stops all further updates.
		if (currentState == null || currentTexture == null)
		{
			_logosFinished = true;
			return;
		}
	}

	public void OnPress(bool pressed)
	{
	}

	public bool IsLogoShowing()
	{
		// True only while the current texture is fully faded in and no advance is pending.
		return !_nextState && currentState != null && currentState.GetAlpha() == 1f;
	}

	public void NextLogo()
	{
		_nextState = true;
	}

	public float currentLogoTime
	{
		get { return currentState.currentTime; }
	}

	public void SetInfoText(string text)
	{
		infoLabel.text = text;
		UIUtil.SetActive(infoLabel, !string.IsNullOrEmpty(text));
	}

	void Update()
	{
		if (_logosFinished)
		{
			return;
		}	

		UpdateCurrentState();
	}

	void OnDestroy()
	{
		UICamera.genericEventHandler = null;
	}
}
