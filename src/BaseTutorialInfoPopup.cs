/*
 * Steps through a set of tutorial pages with previous and next buttons, showing one page at a
 * time. OnActivate plays a notification sound and resets to the first page each time the popup
 * opens, and OnClickPreviousOrNext hides the current page, shows its neighbour and updates which
 * buttons are visible.
 */
using UnityEngine;

public class BaseTutorialInfoPopup : NUIPopup {

	[SerializeField]
	private UISimpleButton _prevButton;

	[SerializeField]
	private UISimpleButton _nextButton;

	[SerializeField]
	private UISimpleButton _closeButton;

	[SerializeField]
	private GameObject[] _pages;

	private int _currentPage;	

	public static BaseTutorialInfoPopup Open() {
		return NUIWindow.Open<BaseTutorialInfoPopup>();
	}
	
	public UISimpleButton CloseButton {
		get {
			return _closeButton;
		}
	}
	
	private void Awake() {
		// The prev and next buttons are found by child name, replacing whatever the inspector set;
		// the close button keeps its serialized reference.
		GetComponent<UISimpleButton>(out _prevButton, "PrevButton");
		GetComponent<UISimpleButton>(out _nextButton, "NextButton");

		_currentPage = 0;

		_prevButton.onClick = () => OnClickPreviousOrNext(-1);
		_nextButton.onClick = () => OnClickPreviousOrNext(1);

		_closeButton.onClick = Close;
	}

	/// <summary>
	/// No bounds check here; the caller relies on the buttons being hidden at the ends. At page 0
	/// only next shows, at the last page only prev shows, and in between both show.
	/// </summary>
	private void OnClickPreviousOrNext(int add) {
		_pages[_currentPage].SetActive(false);
		_currentPage += add;
		_pages[_currentPage].SetActive(true);

		if (_currentPage == 0) {
			_prevButton.gameObject.SetActive(false);
			_nextButton.gameObject.SetActive(true);
		} else if (_currentPage == _pages.Length - 1) {
			_nextButton.gameObject.SetActive(false);
			_prevButton.gameObject.SetActive(true);
		} else {
			_prevButton.gameObject.SetActive(true);
			_nextButton.gameObject.SetActive(true);
		}
	}

	protected override void OnActivate() {
		base.OnActivate();


		Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("notification");
		if (effect != null) {
			effect.Play();
			effect.Dispose();
		}
		_currentPage = 0;
		foreach (var page in _pages) {
			page.SetActive(false);
		}
		_pages[_currentPage].SetActive(true);
		_prevButton.gameObject.SetActive(false);
		// With a single page, both buttons stay hidden.
		if (_pages.Length > 1) {
			_nextButton.gameObject.SetActive(true);
		} else {
			_nextButton.gameObject.SetActive(false);
		}
	}
}
