/*
 * Generic titled message popup with two built-in buttons, plus extra buttons added from a prefab
 * as needed. Awake creates a button grid, and OnActivate plays the notification sound and clears
 * that grid. Init hides both built-in buttons, so later AddButton calls fill _button1, then
 * _button2, then new prefab buttons. SetText also sizes the popup height to the text.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

public class InfoPopup : BasePopup
{
    [SerializeField]
    UILabel _title;
    [SerializeField]
    UILabel _textLabel;
    [SerializeField]
    protected UIMainButton _button1;
    [SerializeField]
    protected UIMainButton _button2;
    [SerializeField]
    protected GameObject _particlesObj;   

    protected UIGridLayout _buttons = null;

    public static InfoPopup Open()
    {
        return NUIWindow.Open<InfoPopup>();
    }

    public override bool IsCached()
    {
        return false;
    }


    public bool UseAnimation { get; set; }

    void Awake()
    {
        // The two energy popup subclasses start with both built-in buttons hidden.
        if (this is NotEnoughEnergyPopup ||
            this is NotEnoughFuryEnergyPopup)
        {
            _button1.gameObject.SetActive(false);
            _button2.gameObject.SetActive(false);
        }

        _buttons = new GameObject("Buttons").AddComponent<UIGridLayout>();
        Util.SetParentAndReset(_buttons.transform, transform);
        _buttons.Width = 1000f;
        SetZOrder(_buttons, -1);
    }

    protected override void OnActivate()
    {
        base.OnActivate();


		if(Zenmetor.SoundManager.SoundManager.Instance != null)
		{
        	// The effect is played and then disposed at once; this is skipped when there is no
        	// sound manager or no effect by that name.
        	Zenmetor.SoundManager.ISoundEffect soundEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("notification");
			if( soundEffect != null )
			{
        		soundEffect.Play();
				soundEffect.Dispose();
			}
		}


        closeButtonEnabled = false;
        _buttons.Clear();
    }

    public void PlayParticles()
    {
        // Turning the object off and then on retriggers it even when it was already active.
        _particlesObj.SetActive(false);
        _particlesObj.SetActive(true);
    }

    public virtual void Init(string title, string text)
    {
        _button1.gameObject.SetActive(false);
        _button2.gameObject.SetActive(false);
        // Hiding both built-in buttons here is what lets AddButton fill them again in order.
        mBackPanel.gameObject.SetActive(false);

        SetText(text);
        SetTitle(title.ToUpper());
    }

   public void Init(string title, string text, string buttonText1, string buttonText2, UIMainButton.Style buttonStyle1, UIMainButton.Style buttonStyle2, Tutorial.Speakers speaker, Action onClick1, Action onClick2)
    {
        Init(title, text);
        if (!string.IsNullOrEmpty(buttonText1))
        {
            AddButton(buttonText1, buttonStyle1, onClick1);
        }
        if (!string.IsNullOrEmpty(buttonText2))
        {
            AddButton(buttonText2, buttonStyle2, onClick2);
        }
    }

    public void SetText(string text)
    {
        _textLabel.text = text;
        // The height follows the text: a label 300 units tall gives a popup height of 800.
        height = UIUtil.GetTextSize(_textLabel).y + 500f;
    }

    public override void SetSize(float width, float height)
    {
        base.SetSize(width, height);

        // A width of 1100 gives the button grid 1000 before it is laid out again.
        _buttons.Width = width - 100;
        _buttons.UpdateLayout();
    }


    public void SetTitle(string text)
    {
        _title.text = text;
        if (_title != null)
        {
            _title.alpha = (text != string.Empty) ? 1f : 0f;
        }
    }
	
    public void SetTitleColor(Color _titleColor)
    {
        _title.color = _titleColor;
    }

    public UIMainButton AddButton(string text)
    {
        return AddButton(text, UIMainButton.Style.Normal);
    }

    public UIMainButton AddButton(string text, UIMainButton.Style style)
    {
        return AddButton(text, style, null);
    }

    public UIMainButton AddButton(string text, UIMainButton.Style style, Action action)
    {
        return AddButton(text, style, action, true);
    }

    /// <summary>
    /// Takes the first hidden built-in button, then the second, and creates a new MainButton prefab
    /// only when both are in use.
    /// </summary>
    public UIMainButton AddButton(string text, UIMainButton.Style style, Action action, bool close)
    {
        UIMainButton button;

        if (!_button1.gameObject.activeSelf)
        {
            button = _button1;
        }
        else if (!_button2.gameObject.activeSelf)
        {
            button = _button2;
        }
        else
        {
            button = AttachPrefab<UIMainButton>("MainButton", transform);
        }

        button.gameObject.SetActive(true);
        button.SetText(text);
        // Handlers are cleared first, so a reused button keeps no actions from an earlier call;
        // Close is added before action, so it runs first.
        button.onClick = null;
        button.SetStyle(style);

        button.FitSizeToText();

        if (close)
        {
            button.onClick += Close;
        }
        if (action != null)
        {
            button.onClick += action;
        }

        if (UseAnimation)
        {
            // The appear delay grows with the grid's column count, for example 0.4 for two
            // columns.
            button.PlayAppearAnimation(_buttons.colCount * 0.2f);
            button.pressSound = "generic_button_tap";
        }

        return button;
    }
}
