/*
 * Message popup with a title, body text, a close button and a spinner found by child name in
 * Awake, which ShowSpinner toggles.
 */
using System;
using Zenmetor.Localization;
using UnityEngine;
using Zenmetor.SoundManager;

public class IAPRestorePopup : NUIPopup
{
    public UILabel _title;
    public UILabel _textLabel;
    public UIMainButton _button1;
    GameObject _spinner;

    public static IAPRestorePopup Open()
    {
        return NUIWindow.Open<IAPRestorePopup>();
    }

    void Awake()
    {
        _spinner = Util.FindChild(gameObject, "Spinner").gameObject;
        // The only button closes the popup.
        _button1.onClick = () =>
        {
            Close();
        };
    }

    protected override void OnActivate()
    {
        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
    }

    public virtual void Init(string title, string text)
    {
        SetText(text);
        // The title is shown in upper case, and SetTitle fades the label to zero alpha when the
        // text is empty.
        SetTitle(title.ToUpper());
    }

    public void SetText(string text)
    {
        _textLabel.text = text;
    }

    public void SetTitle(string text)
    {
        _title.text = text;
        if (_title != null)
        {
            _title.alpha = (text != string.Empty) ? 1f : 0f;
        }
    }

    public void ShowSpinner(bool flag = true)
    {
        if (_spinner != null)
        {
            _spinner.SetActive(flag);
        }
    }
}
