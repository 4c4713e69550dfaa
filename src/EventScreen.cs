/*
 * Shows the mission event screen, with a row of reward plates (one per event mission), a plate for
 * the final event mission, and a countdown to the event's end. Awake finds the scene elements and
 * wraps the hidden template row, and Init, which must come next, clones that row for each event
 * mission. Every frame, Update refreshes the timer, eases the rows left toward the current mission
 * and moves the drag collider to their middle. While the screen is active, a press low on the map
 * starts the current mission once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventScreen : BaseHomeScreen
{
	/// <summary>
	/// Wraps one row of the reward strip, which is its GameObject plus the child sprites and label
	/// found by name. The template instance stays hidden, while clones are shown and placed by
	/// Init.
	/// </summary>
	private class MissionRewardItem
	{
		private GameObject _gameObject;

		private UISprite _checkPoint;

		private UISprite[] _points;

		private UISprite _arrow;

		private UILabel _missionLabel;

		private EventMissionRewardPlate _plate;

		private bool _isCurrent;

		public bool isCurrent
		{
			get
			{
				return _isCurrent;
			}
		}

		public GameObject gameObject
		{
			get
			{
				return _gameObject;
			}
		}

		/// <summary>
		/// Used for the template. It captures the children and hides the row, so the row only
		/// serves as a source for clones.
		/// </summary>
		public MissionRewardItem(GameObject obj)
		{
			_gameObject = obj;
			CaptureUIElements();
			_gameObject.SetActive(false);
		}

		/// <summary>
		/// Clones the template under the same parent with the same local position, rotation and
		/// scale, so each row starts where the template is until Init offsets it.
		/// </summary>
		public MissionRewardItem(MissionRewardItem template)
		{
			_gameObject = UnityEngine.Object.Instantiate(template._gameObject) as GameObject;
			_gameObject.transform.SetParent(template._gameObject.transform.parent);
			_gameObject.transform.localPosition = template._gameObject.transform.localPosition;
			_gameObject.transform.localRotation = template._gameObject.transform.localRotation;
			_gameObject.transform.localScale = template._gameObject.transform.localScale;
			CaptureUIElements();
			_gameObject.SetActive(true);
		}

		private void CaptureUIElements()
		{
			Util.GetComponent(_gameObject.transform, ref _checkPoint, "CheckPoint");
			// Three point sprites are expected, named Point0 to Point2, and Init hides all of them
			// on the last row.
			_points = new UISprite[3];
			Util.GetComponent(_gameObject.transform, ref _points[0], "Point0");
			Util.GetComponent(_gameObject.transform, ref _points[1], "Point1");
			Util.GetComponent(_gameObject.transform, ref _points[2], "Point2");
			Util.GetComponent(_gameObject.transform, ref _arrow, "Arrow");
			Util.GetComponent(_gameObject.transform, ref _missionLabel, "MissionLabel");
		}

		public void Init(int index, MissionReward missionReward, bool completed, bool current, bool last)
		{
			_plate = EventMissionRewardPlate.Create();
			Util.SetParentAndReset(_plate.cachedTransform, gameObject.transform);
			_plate.Init(missionReward, false);
			// Clones keep the check mark visible, so only rows that are not completed have to hide
			// it.
			if (!completed)
			{
				_checkPoint.gameObject.SetActive(false);
			}
			_isCurrent = current;
			if (current)
			{
				// The index starts at zero, so the first row reads Mission 1.
				_missionLabel.text = HdLocalizationManager.Instance.Localize("Mission") + " " + (index + 1);
			}
			else
			{
				_arrow.gameObject.SetActive(false);
				_missionLabel.gameObject.SetActive(false);
			}
			if (last)
			{
				UISprite[] points = _points;
				foreach (UISprite uISprite in points)
				{
					uISprite.gameObject.SetActive(false);
				}
			}
			// Rows sit 512 local units apart, so index 0 stays at the template position and index
			// 2 moves 1024 to the right.
			_gameObject.transform.localPosition += Vector3.right * 512f * index;
		}

		public void Destroy()
		{
			// Removes the plate before destroying the row object that it is parented under.
			_plate.Remove();
			UnityEngine.Object.Destroy(_gameObject);
			_gameObject = null;
			_checkPoint = null;
			_points = null;
		}
	}

	private MissionData _mission;

	private bool _beforeMission;

	private bool _wasPressed;

	private HomeBottomMenu _bottomMenu;

	private UILabel _caption;

	private UILabel _timerLabel;

	private Transform _center;

	private BoxCollider _dragInput;

	private EventMissionRewardPlate _finalMissionRewardPlate;

	private MissionRewardItem _missionRewardItemTemplate;

	private MissionRewardItem[] _missionRewardItems;

	private bool _firstTimeMode;

	public static EventScreen Open()
	{
		return NUIWindow.Open<EventScreen>();
	}

	protected override bool IsWithHomeOverlay()
	{
		return false;
	}

	private void Awake()
	{
		GetComponent(ref _caption, "Center/Caption");
		GetComponent(ref _timerLabel, "Center/Timer/TimeLabel");
		GetComponent(ref _center, "Center");
		GetComponent(ref _dragInput, "Center/Items/List/Input");
		Transform obj = null;
		GetComponent(ref obj, "Center/Items/List/Tree/MissionRewardTemplate");
		_missionRewardItemTemplate = new MissionRewardItem(obj.gameObject);
	}

	public void Init(MissionData mission, bool beforeMission)
	{
		_mission = mission;
		_beforeMission = beforeMission;
		if (_beforeMission)
		{
			_homeOverlay = HomeOverlay.Open();
			_homeOverlay.PlayCloseAnimation();
		}
		// The sequence is enumerated again by Last, Count and the loop below, each time in the
		// missions dictionary's enumeration order. Last throws on an empty sequence.
		IEnumerable<MissionData> enumerable = Main.Instance.Data.missions.Where((KeyValuePair<string, MissionData> p) => p.Value.IsEvent()).Select((KeyValuePair<string, MissionData> p) => p.Value);
		MissionData missionData = enumerable.Last();
		_caption.text = string.Empty;
		if (missionData != null)
		{
			MissionReward missionReward = new MissionReward(Mission1.ExitReason.Success, missionData, Mission.Difficulty.Easy);
			_finalMissionRewardPlate = EventMissionRewardPlate.Create();
			Util.SetParentAndReset(_finalMissionRewardPlate.cachedTransform, _center);
			Util.SetLocal(_finalMissionRewardPlate.cachedTransform, 175f, -250f, 0f);
			_finalMissionRewardPlate.Init(missionReward, true);
		}
		// The array has one entry per event mission, each a clone of the template; Update,
		// CorrectDragInput and OnDeactivate all read through them.
		_missionRewardItems = new MissionRewardItem[enumerable.Count()];
		int slotIndex = 0;
		bool reachedCurrent = false;
		foreach (MissionData eventMission in enumerable)
		{
			// reachedCurrent turns on at the current slot itself, so only the slots before it
			// count as completed. With event missions A, B and C and _mission set to B, A is
			// completed, B is current but not completed, and C is neither. Update reads the
			// current slot, so _mission is expected to be one of the event missions.
			bool isCurrentSlot = eventMission == _mission;
			if (isCurrentSlot)
			{
				reachedCurrent = true;
			}
			_missionRewardItems[slotIndex] = new MissionRewardItem(_missionRewardItemTemplate);
			_missionRewardItems[slotIndex].Init(slotIndex, new MissionReward(Mission1.ExitReason.Success, eventMission, Mission.Difficulty.Easy), !reachedCurrent, isCurrentSlot, slotIndex == _missionRewardItems.Length - 1);
			slotIndex++;
		}
		_firstTimeMode = false;
		if (_firstTimeMode)
		{
			MissionRewardItem missionRewardItem = _missionRewardItems[_missionRewardItems.Length - 1];
			float num = 0f - _missionRewardItemTemplate.gameObject.transform.position.x;
			float num2 = missionRewardItem.gameObject.transform.position.x - num;
			MissionRewardItem[] missionRewardItems = _missionRewardItems;
			foreach (MissionRewardItem missionRewardItem2 in missionRewardItems)
			{
				missionRewardItem2.gameObject.transform.position += new Vector3(0f - num2, 0f, 0f);
			}
		}
		CorrectDragInput();
	}

	/// <summary>
	/// Moves the drag collider's world x to the average x of all rows and keeps its y and z, so
	/// rows at x 0, 1 and 2 put it at 1. After Init there is at least one row to divide by.
	/// </summary>
	private void CorrectDragInput()
	{
		Vector3 position = _dragInput.transform.position;
		position.x = 0f;
		MissionRewardItem[] missionRewardItems = _missionRewardItems;
		foreach (MissionRewardItem missionRewardItem in missionRewardItems)
		{
			position.x += missionRewardItem.gameObject.transform.position.x;
		}
		position.x /= _missionRewardItems.Length;
		_dragInput.transform.position = position;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		// Clearing the flag lets each activation start the mission once.
		_wasPressed = false;
		Home.instance.mapView.mapCamera.dragEnabled = false;
		Home.instance.mapView.mapCamera.onPress += OnMapPress;
		_bottomMenu = AttachElement<HomeBottomMenu>(cachedTransform);
		// Puts the bottom menu at the lower screen edge, half the screen height below the center.
		Util.SetLocal(_bottomMenu.cachedTransform, 0f, (0f - UIUtil.ScreenHeight()) / 2f, 0f);
		_bottomMenu.PlayAppear(false);
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		// Unhooking the handler and turning map dragging back on are skipped when Home.instance is
		// gone.
		if ((bool)Home.instance)
		{
			Home.instance.mapView.mapCamera.dragEnabled = true;
			Home.instance.mapView.mapCamera.onPress -= OnMapPress;
		}
		_finalMissionRewardPlate.Remove();
		_finalMissionRewardPlate = null;
		MissionRewardItem[] missionRewardItems = _missionRewardItems;
		foreach (MissionRewardItem missionRewardItem in missionRewardItems)
		{
			missionRewardItem.Destroy();
		}
		_missionRewardItems = null;
	}

	private void OnMapPress(bool isPressed)
	{
		if (!isPressed)
		{
			return;
		}
		UICamera.MouseOrTouch currentTouch = UICamera.currentTouch;
		float pixelHeight = UICamera.currentCamera.pixelHeight;
		float y = currentTouch.pos.y;
		// Only the first press in the bottom fifth of the screen counts, because screen y counts
		// up from the bottom. With a 1080-pixel camera, y must be at most 216.
		if (!_wasPressed && !(y > pixelHeight * 0.2f))
		{
			_wasPressed = true;
			Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("mission_complete_hotglow");
			// A missing effect only skips the sound, and the mission still starts.
			if (effect != null)
			{
				effect.Play();
				effect.Dispose();
			}
			Main.Instance.AppGame.GoToGameLevel(_mission);
		}
	}

	private void Update()
	{
		TimeSpan timeLeft = Main.Instance.Data.missionEvent.timeLeft;
		_timerLabel.text = Util.ToRBCStyleString(timeLeft, true) + " " + HdLocalizationManager.Instance.Localize("left!");
		if (_firstTimeMode)
		{
			float num = _missionRewardItemTemplate.gameObject.transform.position.x - _missionRewardItems[0].gameObject.transform.position.x;
			if (!(num <= float.Epsilon))
			{
				float num2 = Mathf.Sqrt(num);
				float num3 = ((!(num2 * Time.deltaTime < num)) ? num : (num2 * Time.deltaTime));
				MissionRewardItem[] missionRewardItems = _missionRewardItems;
				foreach (MissionRewardItem missionRewardItem in missionRewardItems)
				{
					missionRewardItem.gameObject.transform.position += new Vector3(num3, 0f, 0f);
				}
				CorrectDragInput();
			}
			return;
		}
		// The rows ease left until the current row reaches world x 0 or the last row reaches the
		// template's x mirrored to the right, whichever distance is smaller. That way the strip
		// stops before its end.
		MissionRewardItem missionRewardItem2 = _missionRewardItems[_missionRewardItems.Length - 1];
		MissionRewardItem missionRewardItem3 = null;
		MissionRewardItem[] missionRewardItems2 = _missionRewardItems;
		foreach (MissionRewardItem missionRewardItem4 in missionRewardItems2)
		{
			if (missionRewardItem4.isCurrent)
			{
				missionRewardItem3 = missionRewardItem4;
				break;
			}
		}
		float x = 0f - _missionRewardItemTemplate.gameObject.transform.position.x;
		float x2 = missionRewardItem3.gameObject.transform.position.x;
		float x3 = missionRewardItem2.gameObject.transform.position.x - x;
		// Takes the smaller of the two remaining distances.
		float num4 = ((!(x2 < x3)) ? x3 : x2);
		if (!(num4 <= float.Epsilon))
		{
			float num5 = Mathf.Sqrt(num4);
			// Each frame moves the rows by sqrt(distance) times deltaTime, capped at the remaining
			// distance, so they slow down near the target. A distance of 4 at deltaTime 0.02 gives
			// a step of 0.04. Once the distance is at most float.Epsilon, the rows stop and the
			// collider is no longer moved.
			float num6 = ((!(num5 * Time.deltaTime < num4)) ? num4 : (num5 * Time.deltaTime));
			MissionRewardItem[] missionRewardItems3 = _missionRewardItems;
			foreach (MissionRewardItem missionRewardItem5 in missionRewardItems3)
			{
				missionRewardItem5.gameObject.transform.position += new Vector3(0f - num6, 0f, 0f);
			}
			CorrectDragInput();
		}
	}
}
