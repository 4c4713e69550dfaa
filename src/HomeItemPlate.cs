using UnityEngine;

/// <summary>
/// Base of the home-screen item cards: a back, an icon, a name, a stat with its value and two
/// buttons. The appear animation fades the card's widgets in together and types its texts in.
/// </summary>
public abstract class HomeItemPlate : NUIElement
{
	public UISprite back;

	public UITexture icon;

	public UILabel nameLabel;

	public UILabel statLabel;

	public UILabel statValueLabel;

	public UIMainButton button1;

	public UIMainButton button2;

	private UIAnimationList _anims = new UIAnimationList(16);

	public void PlayAppearAnimation(float delay)
	{
		StopAllAnimations();
		UIAnimationAlpha alphaGeneral = base.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.3f, Interpolators.EasingType.Linear);
		alphaGeneral.animateChildren = false;
		AddAppearAnimations(_anims, alphaGeneral, delay);
		_anims.Play();
	}

	public void StopAllAnimations()
	{
		_anims.StopAndClear();
	}

	/// <summary>
	/// The shared fade covers only the widgets added to it; subclasses add theirs before calling
	/// this.
	/// </summary>
	protected virtual void AddAppearAnimations(UIAnimationList anims, UIAnimationAlpha alphaGeneral, float delay)
	{
		alphaGeneral.AddWidget(back);
		alphaGeneral.AddWidget(icon);
		alphaGeneral.AddWidget(nameLabel);
		alphaGeneral.AddWidget(statLabel);
		alphaGeneral.AddWidget(statValueLabel);
		anims.Add(alphaGeneral);
		if (back != null)
		{
			anims.Add(back.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
		}
		foreach (UILabel label in new UILabel[] { nameLabel, statLabel, statValueLabel })
		{
			if (label != null)
			{
				anims.Add(label.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f));
			}
		}
	}
}
