/*
 * Plays the story sequence around a mission. Init picks the boss dialog for before or after the
 * mission and flags a show, which Update starts as a coroutine on the next frame. The coroutines
 * fill a horizontal strip with boss plates for a tier and scroll it using scrollCurve. They then
 * run the dialog through two speakers, advancing on taps on the map. OnMapPress latches presses in
 * _wasPressed and CheckPress consumes them; when the dialog ends the mission loads or the home
 * screen opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoryScreen : BaseHomeScreen
{
	/// <summary>
	/// Multiplier on how fast _scrollTime advances; reset to 1 for each scroll and set to 5 when a
	/// tap hurries the intro.
	/// </summary>
	private float _scrollSpeed = 1f;

	private const float platesSpacing = 20f;

	private const float maxSpeed = 1000f;

	private const float minSpeed = 50f;

	public AnimationCurve scrollCurve;

	private UILabel _generalText;

	private Transform _items;

	private List<StoryBossPlate> _plates = new List<StoryBossPlate>();

	private List<BossDialogData> _dialogs;

	/// <summary>
	/// Left edge x of the next plate slot inside _items, reset to 0 by ClearAll.
	/// </summary>
	private float _nextItemX;

	private MissionData _mission;

	private bool _beforeMission;

	private StoryBossPlate _selectedPlate;

	private BossData _currentBoss;

	/// <summary>
	/// Set once a tier's plates are rebuilt; the coroutines poll it before scrolling.
	/// </summary>
	private bool _populated;

	private bool _isScrolling;

	private float _scrollProgress;

	private float _scrollFrom;

	private float _scrollTo;

	private float _scrollTime;

	private bool _wasPressed;

	private StoryScreenSpeaker _speaker1;

	private StoryScreenSpeaker _speaker2;

	/// <summary>
	/// Set by Init and cleared by Update once a show coroutine starts, so each Init starts one
	/// show.
	/// </summary>
	private bool _runShow;

	public static StoryScreen Open()
	{
		return NUIWindow.Open<StoryScreen>();
	}

	protected override bool IsWithHomeOverlay()
	{
		return false;
	}

	private void Awake()
	{
		base.GetComponent<Transform>(ref this._items, "Left/Items");
		base.GetComponent<StoryScreenSpeaker>(ref this._speaker1, "Right/Speaker1");
		base.GetComponent<StoryScreenSpeaker>(ref this._speaker2, "Right/Speaker2");
		base.GetComponent<UILabel>(ref this._generalText, "Center/GeneralText");
	}

	public void Init(MissionData mission, bool beforeMission)
	{
		this._mission = mission;
		this._beforeMission = beforeMission;
		int num;
		if (beforeMission)
		{
			// Moment 0 selects the lines spoken before the mission, 1 the lines after it.
			num = 0;
		}
		else
		{
			num = 1;
		}
		int moment = num;
		// Keeps only this boss's lines for the chosen moment, in ascending num order.
		this._dialogs = (from d in (from d in Main.Instance.Data.bossDialogs.Values
		where d.boss == mission.storyBoss && d.moment == moment
		select d)
		orderby d.num
		select d).ToList<BossDialogData>();
		this._currentBoss = Main.Instance.Data.bosses[this._mission.storyBoss];
		this._speaker1.Hide(true);
		this._speaker2.Hide(true);
		if (this._beforeMission)
		{
			// Before a mission, opens the home overlay and plays its closing animation.
			this._homeOverlay = HomeOverlay.Open();
			this._homeOverlay.PlayCloseAnimation();
		}
		this._runShow = true;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Home.instance.mapView.mapCamera.dragEnabled = false;
		// Map dragging is off while the screen is up and taps go to OnMapPress; OnDeactivate
		// undoes both.
		Home.instance.mapView.mapCamera.onPress += new Action<bool>(this.OnMapPress);
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		this._plates.Clear();
		this._dialogs.Clear();
		// Guarded because Home may already be gone when the screen deactivates.
		if (Home.instance != null)
		{
			Home.instance.mapView.mapCamera.dragEnabled = true;
			// Removing a new delegate for the same method and target unsubscribes the one added in
			// OnActivate.
			Home.instance.mapView.mapCamera.onPress -= new Action<bool>(this.OnMapPress);
		}
	}

	private void OnMapPress(bool isPressed)
	{
		if (isPressed)
		{
			this._wasPressed = true;
		}
	}

	/// <summary>
	/// Returns true once per latched press and clears it; calling it just before a wait loop drops
	/// taps made earlier.
	/// </summary>
	private bool CheckPress()
	{
		if (this._wasPressed)
		{
			this._wasPressed = false;
			return true;
		}
		return false;
	}

	private void SetGeneralText(string text)
	{
		UIAnimationTypingText uIAnimationTypingText = Util.GetOrAddComponent<UIAnimationTypingText>(this._generalText.gameObject);
		// Stops any running typing; null or empty text is set without starting a new animation.
		uIAnimationTypingText.Stop();
		this._generalText.text = text;
		if (!string.IsNullOrEmpty(text))
		{
			uIAnimationTypingText.Setup(0f, 0.3f, Interpolators.EasingType.Linear).Play();
		}
	}

	/// <summary>
	/// Fades out the current plates and then, from the last one's hide callback, rebuilds the strip
	/// with the bosses of the given tier; _populated stays false until that rebuild ends.
	/// </summary>
	private void PopulateWithBosses(int tier)
	{
		Home.instance.mapView.SwitchTier(tier);
		this._populated = false;
		Action callback = delegate
		{
			this.ClearAll();
			// All bosses here share one tier, so this effectively sorts by order.
			var source = from p in Main.Instance.Data.bosses.Values
			where p.tier == tier
			orderby 1000 * p.tier + p.order
			select p;
			foreach (BossData boss in source)
			{
				this.AddPlate(boss);
			}
			this._populated = true;
		};
		if (this._plates.Count > 0)
		{
			for (int i = 0; i < this._plates.Count; i++)
			{
				// Each plate starts fading 0.1 s after the previous one; with 3 plates the delays
				// are 0, 0.1 and 0.2 s, and only the last gets the callback, which fires at 0.2 +
				// 0.3 = 0.5 s.
				this._plates[i].Hide((float)i * 0.1f, (i != this._plates.Count - 1) ? null : callback);
			}
		}
		else
		{
			// With no plates to hide, the rebuild runs at once.
			callback();
		}
	}

	private void AddPlate(BossData boss)
	{
		// Bosses in a lower tier than the mission's boss, or earlier in the same tier, count as
		// neutralized.
		bool neutralized = boss.tier < this._currentBoss.tier || (boss.tier == this._currentBoss.tier && boss.order < this._currentBoss.order);
		StoryBossPlate storyBossPlate = base.AttachElement<StoryBossPlate>();
		Util.SetParentAndReset(storyBossPlate.cachedTransform, this._items);
		storyBossPlate.SetScale(1.2f);
		storyBossPlate.Init(boss, neutralized);
		// Centres each plate in its slot: a normal plate at scale 1.2 is 435 × 1.2 = 522 wide, so
		// the first sits at 261 and the next slot starts at 522 + 20 = 542.
		this._nextItemX += storyBossPlate.width / 2f;
		Util.SetLocalX(storyBossPlate.cachedTransform, this._nextItemX);
		this._nextItemX += storyBossPlate.width / 2f + platesSpacing;
		this._plates.Add(storyBossPlate);
	}

	private void ClearAll()
	{
		this._plates.ForEach(delegate(StoryBossPlate e)
		{
			e.Remove();
		});
		this._plates.Clear();
		this._nextItemX = 0f;
	}

	/// <summary>
	/// Moves _items so the plate's centre lands 60 plus half its width from the left screen edge,
	/// or that far from the right edge. momentally jumps there and sets progress to 1; otherwise
	/// Update animates from the current x.
	/// </summary>
	private void ScrollTo(StoryBossPlate plate, bool left, bool momentally)
	{
		if (plate != null)
		{
			this._scrollFrom = this._items.localPosition.x;
			float num = 60f + plate.width / 2f;
			float num2 = (!left) ? ((float)UIUtil.ScreenWidth() - num) : num;
			// Plates are children of _items, so the container x is the wanted screen x minus the
			// plate's local x.
			this._scrollTo = num2 - plate.cachedTransform.localPosition.x;
			if (momentally)
			{
				Util.SetLocalX(this._items, this._scrollTo);
				this._isScrolling = false;
				this._scrollProgress = 1f;
			}
			else
			{
				this._isScrolling = true;
				this._scrollProgress = 0f;
				this._scrollTime = 0f;
				this._scrollSpeed = 1f;
			}
		}
	}

	private float distanceToScrollPos
	{
		get
		{
			return Mathf.Abs(this._items.localPosition.x - this._scrollTo);
		}
	}

	private void Update()
	{
		if (this._isScrolling)
		{
			// The curve is sampled at the speed-scaled elapsed time and its value blends between
			// the start and end x.
			this._scrollProgress = this.scrollCurve.Evaluate(this._scrollTime);
			Util.SetLocalX(this._items, Mathf.Lerp(this._scrollFrom, this._scrollTo, this._scrollProgress));
			this._scrollTime += Time.deltaTime * this._scrollSpeed;
			// Scrolling stops once the curve value passes 0.98, leaving the position last set.
			this._isScrolling = (this._scrollProgress <= 0.98f);
		}
		if (this._runShow)
		{
			// Only the first story mission, before it is played, gets the tier-by-tier
			// introduction.
			if (this._mission.id == "story-1-1" && this._beforeMission)
			{
				base.StartCoroutine(this.FirstTimeShow());
			}
			else
			{
				base.StartCoroutine(this.UsualShow());
			}
			this._runShow = false;
		}
	}

	/// <summary>
	/// Walks through every tier from 1 to tierMax: rebuilds the plates, shows that tier's
	/// description, jumps to the first plate and scrolls until the last plate is right-aligned,
	/// then waits 2 s or for a tap; ends by starting UsualShow.
	/// </summary>
	private IEnumerator FirstTimeShow()
	{
		WaitForEndOfFrame nextFrame = new WaitForEndOfFrame();
		string[] texts = new string[]
		{
			Singleton<HdLocalizationManager>.Instance.Localize("Tier 1 Story Description"),
			Singleton<HdLocalizationManager>.Instance.Localize("Tier 2 Story Description"),
			Singleton<HdLocalizationManager>.Instance.Localize("Tier 3 Story Description"),
			Singleton<HdLocalizationManager>.Instance.Localize("Tier 4 Story Description"),
			Singleton<HdLocalizationManager>.Instance.Localize("Tier 5 Story Description")
		};
		int maxTier = Main.Instance.Data.tierMax;
		for (int i = 1; i <= maxTier; i++)
		{
			this.SetGeneralText(null);
			this.PopulateWithBosses(i);
			while (!this._populated)
			{
				yield return nextFrame;
			}
			// Descriptions repeat if tierMax exceeds the five texts, e.g. tier 6 reuses the tier 1
			// text.
			this.SetGeneralText(texts[(i - 1) % texts.Length]);
			this.ScrollTo(this._plates.First<StoryBossPlate>(), true, true);
			yield return new WaitForSeconds(0.5f);
			this.ScrollTo(this._plates.Last<StoryBossPlate>(), false, false);
			while (this._scrollProgress < 0.9f)
			{
				if (this.CheckPress())
				{
					// A tap during the scroll makes it five times faster.
					this._scrollSpeed = 5f;
				}
				yield return nextFrame;
			}
			// Waits until 2 s times Time.timeScale has passed, or until a tap made after the
			// scroll.
			float timeStart = Time.time + 2f * Time.timeScale;
			this.CheckPress();
			while (!this.CheckPress() && Time.time < timeStart)
			{
				yield return nextFrame;
			}
		}
		this.SetGeneralText(null);
		base.StartCoroutine(this.UsualShow());
		yield break;
	}

	/// <summary>
	/// Shows the mission's tier, scrolls from the last plate to the mission boss's plate at the
	/// left, hides the other plates, and plays the dialog one line per tap before leaving the
	/// screen.
	/// </summary>
	private IEnumerator UsualShow()
	{
		WaitForEndOfFrame nextFrame = new WaitForEndOfFrame();
		this.PopulateWithBosses(this._mission.tier);
		while (!this._populated)
		{
			yield return nextFrame;
		}
		this._selectedPlate = this._plates.Find((StoryBossPlate p) => p.boss.id == this._mission.storyBoss);
		this.ScrollTo(this._plates.Last<StoryBossPlate>(), false, true);
		yield return new WaitForSeconds(0.5f);
		this.ScrollTo(this._selectedPlate, true, false);
		while (this._scrollProgress < 0.9f)
		{
			yield return nextFrame;
		}
		foreach (StoryBossPlate plate in this._plates)
		{
			if (!(plate == this._selectedPlate))
			{
				plate.Hide();
			}
		}
		yield return new WaitForSeconds(1f);
		if (!this._beforeMission)
		{
			// After the mission the boss card switches to its neutralized look.
			this._selectedPlate.PlayNeutralizedAnimation();
		}
		this._speaker1.Show();
		this._speaker2.Show();
		for (int i = 0; i < this._dialogs.Count; i++)
		{
			BossDialogData dialog = this._dialogs[i];
			// Lines with speaker 1 go to the first speaker; any other value goes to the second.
			StoryScreenSpeaker speaker = (dialog.speaker != 1) ? this._speaker2 : this._speaker1;
			speaker.SetText(Singleton<HdLocalizationManager>.Instance.Localize(dialog.text));
			this.CheckPress();
			while (!this.CheckPress())
			{
				yield return nextFrame;
			}
		}
		// Before the mission the game level loads; after it the home screen opens.
		if (this._beforeMission)
		{
			Main.Instance.AppGame.GoToGameLevel(this._mission);
		}
		else
		{
			Main.Instance.Nui.OpenHomeScreen();
		}
		yield break;
	}
}
