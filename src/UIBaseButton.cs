/*
 * Base button that turns OnClick, OnDoubleClick and OnPress handlers into Action callbacks and a
 * per-button delegate carrying an id and user data, plays a tap sound on press, and tracks a
 * disabled flag. While disabled, onClick, onDoubleClick and onPress are blocked and isPressed
 * stays false, but onButtonClicked still fires. Deactivation drops the three Action callbacks.
 * Disabling the object mid-press sends a release, so isPressed does not stay set.
 */
using System;
using UnityEngine;

public class UIBaseButton : NUIElement
{	
    public Action onClick;
	public Action onDoubleClick;
    public Action<bool> onPress;
    public Action onEnable;

    public bool isPressed { get; private set; }

    private bool _isDisabled;
    
    public OnButtonClicked onButtonClicked;
	
	public string buttonId;
	public string userData;

    public delegate void OnButtonClicked(UIBaseButton button, string buttonID,string data);
	
    protected Vector3 _originalScale;

	public string pressSound = "generic_button_tap";
	public BoxCollider boxCollider { get; private set; }

    protected virtual void Awake()
    {
        isPressed = false;
        ResetOriginalScale();

        // Makes sure a BoxCollider exists. Subclasses such as UIBigButton size it.
        boxCollider = Util.GetOrAddComponent<BoxCollider>(gameObject);
    }
    
    protected virtual void OnDisable()
    {
        if (isPressed)
        {
            // Sends a synthetic release when the object is disabled while pressed, so listeners
            // and isPressed do not remain in the pressed state.
            OnPress(false);
        }
    }

    protected virtual void OnEnable()
    {
        if (onEnable != null)
        {
            onEnable();
        }
    }

    public override bool IsCached()
    {
        // Caching follows the quality setting and is off when Main does not exist.
        return Main.Exists && Main.Instance.QualitySetter != null && Main.Instance.QualitySetter.ScreenCachingEnabled;
    }

    protected override void OnDeactivate()
    {
        onClick = null;
        onPress = null;
        onDoubleClick = null;
    }

    public void ResetOriginalScale()
    {
        _originalScale = cachedTransform.localScale;
    }

    public bool isDisabled
    {
		get { return _isDisabled;}
		set { SetDisabled(value); }
    }

	private void SetDisabled(bool disabled)
	{
		// OnDisabled fires only on an actual change, so setting the same value twice calls it
		// once.
		bool hasChanged = _isDisabled != disabled;
		_isDisabled = disabled;

		if (hasChanged)
			OnDisabled(_isDisabled);
	}

    private void OnClick()
    {
		if (onButtonClicked != null)
		{
			// Unlike onClick, this delegate fires even while the button is disabled.
			onButtonClicked(this, buttonId,userData);
		}
        if (onClick != null && !isDisabled)
        {
            onClick();
        }
    }

    private void OnDoubleClick()
    {
        if (onDoubleClick != null && !isDisabled)
        {
            onDoubleClick();
        }
    }
    
    protected virtual void OnPress(bool isPressed)
    {
        // isPressed stays false while disabled. The sound check below uses the raw argument, so a
        // disabled button still plays its press sound.
        this.isPressed = isPressed && !isDisabled;
        
        if (onPress != null && !isDisabled)
        {
			onPress(isPressed);
        }

        // An empty pressSound turns the press sound off.
        if (isPressed && pressSound != string.Empty)
        {
			using (Zenmetor.SoundManager.ISoundEffect tapSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(pressSound))
			{
				if (tapSound != null)
				{
					tapSound.Play();
				}
			}
        }
    }

    public void SetDelegateForButtonClicked(OnButtonClicked onClick,string data)
    {
        onButtonClicked = onClick;
        userData = data;
    }

    protected virtual void OnDisabled(bool disabled)
    {
    }
}
