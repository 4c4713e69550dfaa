/*
 * Base for screens that share a home overlay. Activation reloads shop data, opens the overlay when
 * the subclass allows it, runs the base activation and then applies the subclass's PR-button
 * visibility. Deactivation closes the overlay and drops the reference before the base
 * deactivation. Back-button calls forward to the overlay and do nothing while none is open.
 */
using System;

using UnityEngine;

public abstract class BaseHomeScreen : NUIScreen {
	protected HomeOverlay _homeOverlay;

	protected virtual bool IsWithHomeOverlay() {
		return true;
	}

	protected virtual bool ArePRButtonsVisible() {
		return true;
	}

	public Action GetLastBackAction() {
		return _homeOverlay != null ? _homeOverlay.lastBackButtonAction : null;
	}

	public override bool IsCached() {
		return Main.Exists && Main.Instance.QualitySetter != null && Main.Instance.QualitySetter.ScreenCachingEnabled;
	}

	/// <summary>
	/// Use this to reset back button action!
	/// </summary>
	public void SetBackButtonAction(Action action) {
		if (_homeOverlay != null) {
			_homeOverlay.SetBackButtonAction(action);
		}
	}

	public void AddBackButtonAction(Action action) {
		if (_homeOverlay != null) {
			_homeOverlay.AddBackButtonAction(action);
		}
	}

	protected override void OnActivate() {
		Main.Instance.ShopData.TryReload();

		if (IsWithHomeOverlay()) {
			_homeOverlay = HomeOverlay.Open();
		}

        base.OnActivate();

        // Checked again because a subclass can return false from IsWithHomeOverlay, which leaves
        // the field null.
        if (_homeOverlay != null) {
            _homeOverlay.SetPRButtonsVisible(ArePRButtonsVisible());
        }
	}

	protected override void OnDeactivate() {
		if (_homeOverlay != null) {
			_homeOverlay.Close();
			_homeOverlay = null;
		}

		base.OnDeactivate();
	}
}
