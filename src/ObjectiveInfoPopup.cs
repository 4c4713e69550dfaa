/*
 * Banner that shows one localized objective text and can remove itself after a delay. Awake finds
 * its child widgets and records the start time. SetText fills the label and stretches the border,
 * background and glows when the text runs past two lines. Update destroys the parent object once
 * SelfDestruct is on and SelfDestroyTime has passed since Awake.
 */
using UnityEngine;

public class ObjectiveInfoPopup : MonoBehaviour
{
	private UILabel _textLabel;

	private int _lineCount = 1;

	private UITexture _speakerTexture;

	private UISprite _borderTexture;

	private UISprite _bgTexture;

	private UISprite _rightGlow;

	private UISprite _leftGlow;

	private float _defaultHeight = 200f;

	private float _selfDestroyTime;

	private float startTime;

	private bool m_selfDestruct;

	private Vector3 localScale;

	public float SelfDestroyTime
	{
		set
		{
			_selfDestroyTime = value;
		}
	}

	public bool SelfDestruct
	{
		get
		{
			return m_selfDestruct;
		}
		set
		{
			m_selfDestruct = value;
		}
	}

	private void Awake()
	{
		Util.GetComponent<UILabel>(this, out _textLabel, "text");
		Util.GetComponent<UISprite>(this, out _borderTexture, "BackBorder");
		Util.GetComponent<UISprite>(this, out _bgTexture, "BackBlur");
		Util.GetComponent<UISprite>(this, out _rightGlow, "RightGlow");
		Util.GetComponent<UISprite>(this, out _leftGlow, "LeftGlow");
		// Keeps the glows' original scale, so SetText changes only its x component.
		localScale = _leftGlow.transform.localScale;
		// The delay counts from Awake in real time, not from when SelfDestruct is set, so time
		// scaling does not affect it.
		startTime = Time.realtimeSinceStartup;
	}

	public void SetText(string localisationId)
	{
		string text = Singleton<HdLocalizationManager>.Instance.Localize(localisationId);
		_textLabel.text = text;
		// Floors the y of the printed size that the font reports. Only a result above 2 enlarges
		// the frame.
		_lineCount = Mathf.FloorToInt(_textLabel.font.CalculatePrintedSize(_textLabel.processedText, true, UIFont.SymbolStyle.None).y);
		if (_lineCount > 2)
		{
			// For example, a text height of 90 sets the border to 290, the background to 260 and
			// the glows' x scale to 290.
			UIUtil.SetHeight(_borderTexture, _defaultHeight + UIUtil.GetTextSize(_textLabel).y);
			UIUtil.SetHeight(_bgTexture, _defaultHeight + UIUtil.GetTextSize(_textLabel).y - 30f);
			localScale.x = _defaultHeight + UIUtil.GetTextSize(_textLabel).y;
			_rightGlow.transform.localScale = localScale;
			_leftGlow.transform.localScale = localScale;
		}
	}

	private void Update()
	{
		if (m_selfDestruct && Time.realtimeSinceStartup - startTime >= _selfDestroyTime)
		{
			// Destroys the parent object, so everything under that parent goes with this banner.
			Object.Destroy(base.transform.parent.gameObject);
		}
	}
}
