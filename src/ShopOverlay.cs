/*
 * A bottom bar of shop buttons for weapons, packs, missions, costumes and the resistance base,
 * shown as a window that does not block input. Awake finds the buttons and their sale badges by
 * hierarchy path and wires each click to a screen opener. Start styles the labels and lays out the
 * row, and each activation re-initialises the badges and refreshes the base-under-attack marker.
 * The visibility setters redo the layout only when a button's active state really changes, so the
 * row stays centred on whichever buttons remain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ShopOverlay : NUIWindow {
	/// <summary>
	/// Layout width of one button. UpdateRootPosition adds 180, half of this, so that the first
	/// button is centred in its slot.
	/// </summary>
	private const float buttonWidth = 360f;
	private const float gap = 50f;

	private UISimpleButton _weaponsButton;
	private UISimpleButton _specialsButton;
	private UISimpleButton _missionsButton;
	private UISimpleButton _skinsButton;
	private UISimpleButton _baseDefenseButton;
	private GameObject _baseUnderAttackStatus;

	private SaleBadge _weaponsSaleBadge;
	private SaleBadge _specialsSaleBadge;
	private SaleBadge _skinsSaleBadge;

	private int childCount = 0;
	private float width = 0;

	/// <summary>
	/// Parent whose direct children are laid out in a row. Every active child counts, not only the
	/// five buttons, and this must be assigned before Start runs.
	/// </summary>
	public Transform root;

	public static ShopOverlay Open() {
		return Open<ShopOverlay>();
	}

	public override bool IsBlockingInput() {
		return false;
	}

	public UISimpleButton WeaponsButton {
		get { return _weaponsButton; }
	}

	public UISimpleButton SpecialsButton {
		get { return _specialsButton; }
	}

	public UISimpleButton MissionsButton {
		get { return _missionsButton; }
	}

	public UISimpleButton SkinsButton {
		get { return _skinsButton; }
	}

	public UISimpleButton BaseDefenseButton {
		get { return _baseDefenseButton; }
	}

	public override bool IsCached() {
		return Main.Exists && Main.Instance.QualitySetter != null && Main.Instance.QualitySetter.ScreenCachingEnabled;
	}

	private void Awake() {
		GetComponent(ref _weaponsButton, "Bottom/root/WeaponsButton");
		GetComponent(ref _specialsButton, "Bottom/root/SpecialsButton");
		GetComponent(ref _missionsButton, "Bottom/root/MissionsButton");
		GetComponent(ref _skinsButton, "Bottom/root/SkinsButton");
		GetComponent(ref _baseDefenseButton, "Bottom/root/BaseDefenseButton");

		_weaponsButton.onClick += () => {
			Main.Instance.Nui.OpenShopScreenWeapons();
		};

		_specialsButton.onClick += () => {
			Main.Instance.Nui.OpenShopScreenPacks();
		};

		_missionsButton.onClick += () => {
			Main.Instance.Nui.OpenMissionsScreen();

			// After the missions screen opens, the Mopub plugin is asked to show an interstitial
			// for the main-screen-to-missions transition.
			Singleton<PluginManager>.Instance.Mopub.ShowInterstitial(PluginMopub.PrefetchType.MainScreenToMissions);
		};

		_skinsButton.onClick += () => {
			// Hands the costume screen a callback that opens the home screen.
			Main.Instance.Nui.OpenShopScreenCostumes(() => { Main.Instance.Nui.OpenHomeScreen(); }, string.Empty);
		};

		_baseDefenseButton.onClick += () => {
			HandleBaseDefenseButton();
		};

		GetComponent(ref _weaponsSaleBadge, "Bottom/root/WeaponsButton/Sale");
		GetComponent(ref _specialsSaleBadge, "Bottom/root/SpecialsButton/Sale");
		GetComponent(ref _skinsSaleBadge, "Bottom/root/SkinsButton/Sale");
	}

	private void Start() {
		// set effect on texts
		UIUtil.SetMaterial(_weaponsButton.textLabel, Main.Instance.Nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_skinsButton.textLabel, Main.Instance.Nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_specialsButton.textLabel, Main.Instance.Nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_missionsButton.textLabel, Main.Instance.Nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_baseDefenseButton.textLabel, Main.Instance.Nui.effectsManager.fontDistortion);

		UpdateRootPosition();
	}

	protected override void OnActivate() {

		// The badges are re-initialised on every activation with the shop categories each one
		// watches; the weapons badge covers four categories.
		_weaponsSaleBadge.Init(new List<string> { "WeaponShortRange", "WeaponMediumRange", "WeaponLongRange", "WeaponSecondaryFire" });
		_specialsSaleBadge.Init(new List<string> { "packs" });
		_skinsSaleBadge.Init(new List<string> { "costumePack" });

		// The marker is looked up again on each activation and starts hidden. It is shown only
		// when an invasion is in progress and the resistance-base tutorial has reached its final
		// state.
		_baseUnderAttackStatus = _baseDefenseButton.FindChildInHierarchy("BaseUnderAttack");
		if (_baseUnderAttackStatus != null) {
			_baseUnderAttackStatus.SetActive(false);
			TimeSpan timeLeft = new TimeSpan();
			if (Singleton<InvasionManager>.Instance.IsBeingInvaded(out timeLeft) && Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName) {
				_baseUnderAttackStatus.SetActive(true);
			}
		}
	}

	protected override void OnDeactivate() {}

	/// <summary>
	/// Setting true only sets the flag; setting false also forces the label alpha back to 1. The
	/// other disabled-status setters follow the same pattern.
	/// </summary>
	public void SetWeaponButtonDisabledStatus(bool status) {
		_weaponsButton.isDisabled = status;
		if (!status) {
			_weaponsButton.textLabel.alpha = 1.0f;
		}
	}

	public void SetBaseButtonDisabledStatus(bool status) {
		_baseDefenseButton.isDisabled = status;
		if (!status) {
			_baseDefenseButton.textLabel.alpha = 1.0f;
		}
	}

	public void SetMissionButtonDisabledStatus(bool status) {
		_missionsButton.isDisabled = status;
		if (!status) {
			_missionsButton.textLabel.alpha = 1.0f;
		}
	}

	public void SetSpecialsButtonDisabledStatus(bool status) {
		_specialsButton.isDisabled = status;
		if (!status) {
			_specialsButton.textLabel.alpha = 1.0f;
		}
	}

	public void SetSkinsButtonDisabledStatus(bool status) {
		_skinsButton.isDisabled = status;
		if(!status) {
			_skinsButton.textLabel.alpha = 1.0f;
		}
	}

	/// <summary>
	/// Toggles only on a real change and then re-centres the row; the other visibility setters work
	/// the same way.
	/// </summary>
	public void SetSkinsButtonVisibleStatus(bool status) {
		if(_skinsButton.gameObject.activeSelf != status) {
			_skinsButton.gameObject.SetActive(status);
			UpdateRootPosition();
		}
	}

	public void SetBaseDefenceButtonVisibleStatus(bool status) {
		if (_baseDefenseButton.gameObject.activeSelf != status) {
			_baseDefenseButton.gameObject.SetActive(status);
			UpdateRootPosition();
		}
	}

	public void SetWeaponButtonVisibleStatus(bool status) {
		if (_weaponsButton.gameObject.activeSelf != status) {
			_weaponsButton.gameObject.SetActive(status);
			UpdateRootPosition();
		}
	}

	public void SetMissionButtonVisibleStatus(bool status) {
		if (_missionsButton.gameObject.activeSelf != status) {
			_missionsButton.gameObject.SetActive(status);
			UpdateRootPosition();
		}
	}

	public void SetSpecialsButtonVisibleStatus(bool status) {
		if (_specialsButton.gameObject.activeSelf != status) {
			_specialsButton.gameObject.SetActive(status);
			UpdateRootPosition();
		}
	}

	/// <summary>
	/// Centres the active children of root as a row of equal slots. With four active children,
	/// width = 4 * 360 + 3 * 50 = 1590, so the first x = -795 + 180 = -615, followed by -205, 205
	/// and 615, symmetric about zero. With no active child the width comes out as -50, but no child
	/// is moved.
	/// </summary>
	private void UpdateRootPosition() {
		childCount = 0;

		foreach (Transform child in root.transform) {
			if (child.gameObject.activeSelf) { 
				childCount++;
			}
		}

		width = (childCount * buttonWidth) + gap * (childCount - 1);

		float xVal = width / 2;
		xVal = xVal * -1;
		xVal += 180f;

		foreach (Transform child in root.transform) {
			if (child.gameObject.activeSelf) { 
				// Only x changes; each child keeps its own y and z.
				child.gameObject.transform.localPosition = new Vector3(xVal, child.gameObject.transform.localPosition.y, child.gameObject.transform.localPosition.z);
				xVal += buttonWidth + gap;
			}
		}
	}

	private void HandleBaseDefenseButton() {
		// When invasions are disabled, this shows an info popup built from two localized keys
		// instead of opening the resistance base screen.
		if (!Singleton<InvasionManager>.Instance.IsInvasionEnabled()) {
			Main.Instance.Nui.ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_from_sgt_mariam"), Singleton<HdLocalizationManager>.Instance.Localize("loc_enable_resistance"), false);
		} else {
			Main.Instance.Nui.OpenResistanceBaseScreen();
		}
	}

	/// <summary>
	/// Runs the same check as OnActivate but both shows and hides the marker. It relies on the
	/// marker having been found during activation.
	/// </summary>
	public void Debug_RefreshBaseDefenseButton() {
		TimeSpan timeLeft = new TimeSpan();
		if (Singleton<InvasionManager>.Instance.IsBeingInvaded(out timeLeft) && Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName) {
			_baseUnderAttackStatus.SetActive(true);
		} else {
			_baseUnderAttackStatus.SetActive(false);
		}
	}
}
