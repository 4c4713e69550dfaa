/*
 * Reveals a UILabel's text a character at a time. OnPlay captures the text and may start a typing
 * sound. OnUpdate rebuilds the visible prefix from factor, and OnStop stops and disposes the
 * sound.
 */
using System;
using UnityEngine;
using Zenmetor.SoundManager;

public class UIAnimationTypingText : UIAnimation {
    string _text;
    string _readyText;
    int _length;
    UILabel _label;
    string _forcedText;
    public string typingSound;
    ISoundEffectInstance _typingSoundEffect;

    /// <summary>
    /// A positive speed makes OnPlay derive duration from the text length. The default of -1 keeps
    /// the configured duration.
    /// </summary>
    public float speed = -1f;

    public UIAnimationTypingText Setup(
        float speed,
        float delay,
        float duration,
        Interpolators.EasingType easingType
    ) {
        this.speed = speed;
        return base.Setup(delay, duration, easingType) as UIAnimationTypingText;
    }
    
    public UIAnimationTypingText Setup(
        string forcedText,
        float delay,
        float duration,
        Interpolators.EasingType easingType
    ) {
        // Used for the next play only, because OnPlay clears it.
        _forcedText = forcedText;
        return base.Setup(delay, duration, easingType) as UIAnimationTypingText;
    }

    protected override void OnPlay() {
        _label = GetComponent<UILabel>();
        if (_label != null) {
            _text = string.IsNullOrEmpty(_forcedText) ? _label.text : _forcedText;
            _length = _text.Length;
            _readyText = string.Empty;
            _forcedText = null;
        }

        if (!string.IsNullOrEmpty(typingSound)) {
            _typingSoundEffect = SoundManager.Instance.GetEffectInstance(typingSound);
            _typingSoundEffect.Play();
        }
        
        if (speed > 0f) {
            // For example, 40 characters at speed 20 give a duration of 2.
            this.duration = this._length / speed;
        }
    }

    protected override void OnUpdate(float factor) {
        if (_label != null && _length > 0) {
            // With 10 characters and factor 0.5, the target is 5 revealed characters.
            int length = Mathf.RoundToInt(Mathf.Lerp(0, _length, factor));

            while ((length - _readyText.Length) > 0) {
                var character = _text[_readyText.Length];
                _readyText += character;

                // After a '[', two more characters are copied if the next one is '-', otherwise
                // seven. A bracketed tag therefore appears in a single step, and its characters
                // count toward the revealed length.
                if (character == '[') {
                    var count = (_text[_readyText.Length] == '-') ? 2 : 7;
                    _readyText += _text.Substring(_readyText.Length, count);
                }
            }

            string currentText = _readyText;
            // While typing is unfinished, a letter or digit at the next position is shown as a
            // random character from a fixed range that matches its case.
            if (length < _length && length > 0) {
                if (char.IsLetterOrDigit(_text[length])) {
                    if (char.IsUpper(_text, length)) {
                        currentText += ((char) UnityEngine.Random.Range(0x41, 0x5a)).ToString();
                    }
                    else {
                        currentText += ((char) UnityEngine.Random.Range(0x61, 0x7a)).ToString();
                    }
                }
            }
            _label.text = currentText;
        }
    }

    protected override void OnStop() {
        if (_typingSoundEffect != null) {
            _typingSoundEffect.Stop();
            _typingSoundEffect.Dispose();
        }
    }
}
