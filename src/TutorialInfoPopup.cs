/*
 * Shows a tutorial message popup with a title, body text, speaker line and up to two buttons.
 * Awake looks up the child widgets by path and saves the starting glow scale, clip range and
 * border height. Init fills in the text, enlarges the frame for long text and sets up each button
 * only when it has text. Pressing a button plays a tap sound, runs that button's action and closes
 * the popup.
 */
using Zenmetor.SoundManager;

public class TutorialInfoPopup : NUIPopup
{
    /// <summary>
    /// This base height is added to the text height when the frame grows for long text.
    /// </summary>
    public float _defaultHeight = 400f;

    private int _lineCount = 1;

	private UILabel _title;
	private UILabel _textLabel;
    private UILabel _rewardsLabel;
	private UIMainButton _button1;
	private UIMainButton _button2;
	private UITexture _speakerTexture;
	private UILabel _speakerLabel;

	private System.Action mButton1Action;
	private System.Action mButton2Action;

    private UISprite _borderTexture;
    private UISprite _bgTexture;
    private UISprite _rightGlow;
    private UISprite _leftGlow;
    private UIPanel _speakerTextureClip;

    /// <summary>
    /// These working copies of the glow scale and the clip range are taken once in Awake and
    /// changed on each Init that grows the frame.
    /// </summary>
    private UnityEngine.Vector3 localScale;
    private float _initialBorderHeight;
    private UnityEngine.Vector4 clipRange;

	public static TutorialInfoPopup Open()
	{
		return NUIWindow.Open<TutorialInfoPopup>();
	}

	void Awake()
	{
		this.GetComponent<UILabel>(ref _title, "MessageBlock/Title");
		this.GetComponent<UILabel>(ref _textLabel, "MessageBlock/TextLabel");
        this.GetComponent<UILabel>(ref _rewardsLabel, "MessageBlock/RewardsTextLabel");
		this.GetComponent<UIMainButton>(ref _button1, "Button1");
		this.GetComponent<UIMainButton>(ref _button2, "Button2");
		this.GetComponent<UITexture>(ref _speakerTexture, "SpeakerTexture/Image");
		this.GetComponent<UILabel>(ref _speakerLabel, "MessageBlock/SpeakerInfo");
        this.GetComponent<UIPanel>(ref _speakerTextureClip, "SpeakerTexture");
        this.GetComponent<UISprite>(ref _borderTexture, "Border");
        this.GetComponent<UISprite>(ref _bgTexture, "Background");
        this.GetComponent<UISprite>(ref _rightGlow, "RightGlow");
        this.GetComponent<UISprite>(ref _leftGlow, "LeftGlow");
        _title.color = Main.Instance.Nui.colors.fontPositive;
        _speakerLabel.color = Main.Instance.Nui.colors.fontHeading1;
        localScale = _leftGlow.transform.localScale;
        clipRange = _speakerTextureClip.clipRange;
        _initialBorderHeight = UIUtil.GetHeight(_borderTexture);
	}

    public void Init(string title, string text, string buttonText, Tutorial.Speakers speaker, System.Action onClick)
	{
		// With a single button, the second button gets no text and stays hidden, so onClick is
		// bound to the first button.
		this.Init(title, text, buttonText, null, UIMainButton.Style.Normal, UIMainButton.Style.Normal, speaker, onClick, null);
	}

    public void InitWithRewards(string title, string text, string rewardsText, string buttonText, Tutorial.Speakers speaker, System.Action onClick)
    {
        this.Init(title, text, buttonText, null, UIMainButton.Style.Normal, UIMainButton.Style.Normal, speaker, onClick, null);

        if (_rewardsLabel != null)
            _rewardsLabel.text = rewardsText;
    }

    /// <summary>
    /// Unlike the single-button overload, this one passes onClick to the second button, and the
    /// first button gets no action.
    /// </summary>
    public void Init(string title, string text, string buttonText1, string buttonText2, Tutorial.Speakers speaker, System.Action onClick)
	{
		this.Init(title, text, buttonText1, buttonText2, UIMainButton.Style.Normal, UIMainButton.Style.Normal, speaker, null, onClick);
	}

	public void Init(string title, string text, string buttonText1, string buttonText2, UIMainButton.Style buttonStyle1, UIMainButton.Style buttonStyle2, Tutorial.Speakers speaker, System.Action onClick1, System.Action onClick2)
	{
		_title.text = title;
		_textLabel.text = text;

        // The printed size is measured from the processed text with encoding on, and its y
        // component is floored.
        _lineCount = UnityEngine.Mathf.FloorToInt(_textLabel.font.CalculatePrintedSize(_textLabel.processedText, true, UIFont.SymbolStyle.None).y);

        // Above 8, the border and background heights and the glows' x scale become the default
        // height plus the text height. The clip y shrinks by as much as the border grew; for
        // example, with text height 300 the border is 700, and with an initial border of 600 the
        // clip y is 704 - 100 = 604.
        if(_lineCount > 8)
        {
            UIUtil.SetHeight(_borderTexture, _defaultHeight + UIUtil.GetTextSize(_textLabel).y);
            UIUtil.SetHeight(_bgTexture, _defaultHeight + UIUtil.GetTextSize(_textLabel).y);
            localScale.x = _defaultHeight + UIUtil.GetTextSize(_textLabel).y;
            _rightGlow.transform.localScale = localScale;
            _leftGlow.transform.localScale = localScale;
            clipRange.y = 704f - (UIUtil.GetHeight(_borderTexture) - _initialBorderHeight);
            _speakerTextureClip.clipRange = clipRange;
        }

        // A button is shown only when its text is non-empty. Its action and press handler are set
        // only in that case, and both buttons get the Positive style.
        _button1.gameObject.SetActive(!string.IsNullOrEmpty(buttonText1));
        if(_button1.gameObject.activeSelf)
        {
            mButton1Action = onClick1;
            _button1.SetText(buttonText1);
            _button1.SetStyle(UIMainButton.Style.Positive);
            _button1.onClick = OnButton1Press;
        }

        _button2.gameObject.SetActive(!string.IsNullOrEmpty(buttonText2));
        if(_button2.gameObject.activeSelf)
        {
            mButton2Action = onClick2;
            _button2.SetText(buttonText2);
            _button2.SetStyle(UIMainButton.Style.Positive);
            _button2.onClick = OnButton2Press;
        }

        // The speaker text is prefixed with the heading colour as an NGUI colour tag.
        string speakerColor = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontHeading1);
		_speakerLabel.text = speakerColor + HdLocalizationManager.Instance.Localize("loc_from_sgt_mariam");
	}

	/// <summary>
	/// The stored action runs before Close, so the action runs while the popup is still open.
	/// </summary>
	void OnButton1Press()
	{
		ISoundEffect tap = SoundManager.Instance.GetEffect("generic_button_tap");
		if (tap != null){
			tap.Play();
			tap.Dispose();
		}
		
		if (mButton1Action != null){
			mButton1Action();
		}
		
		Close();
	}

	void OnButton2Press()
	{
		ISoundEffect tap = SoundManager.Instance.GetEffect("generic_button_tap");
        if (tap != null){
			tap.Play();
			tap.Dispose();
		}

		if (mButton2Action != null){
			mButton2Action();
		}
		
		Close();
	}
	
	protected override void OnActivate()
	{
		// The base activation runs first, then the notification sound plays.
		base.OnActivate();
		
		ISoundEffect notification = SoundManager.Instance.GetEffect("notification");
		if (notification != null){
			notification.Play();
			notification.Dispose();
		}
	}
}
