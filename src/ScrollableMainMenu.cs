using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollableMainMenu : UIScreen,
	IDragHandler, IDropHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler
{
	private float _totalCurrentDrag = 0;
	public float MinXBounds = -2500; // The absolute minimum distance the menu can go left
	public float MaxXBounds = 100; // The absolute maximum distance the menu can go right
	private bool _isPointerOffScreen = false;

	#region Scrollable Menu Animation variables

	private Vector2 _currentMenuPosition; // The current position of the menu
	private bool _shouldAnimateToTarget; // Animate, you say?
	private Vector2 _closestMenuPosition; // This is the of the position the main menu should be at
	private float _totalTimeToAnimateMenu; // The total time in seconds to animate the menu
	private float _elapsedTimeAnimatingMenu; // How long the animation is taking
	private RectTransform _dragObjectInternal;
	private int _lastDragDeltaIndex = 0; // The index since the last drag
	private float[] _lastDragDeltasArray = null; // The last movements
	private const int COUNT_OF_DRAGS_TO_AVERAGE = 3;
	private const int AVERAGE_DRAG_DELTA_THRESHOLD = 30;
	private const float MIN_DRAG_DELTA_BEFORE_START_DRAG = 20f;
	#endregion

	private GameConstants.ScrollableMenu _currentScrollableMenu;

	public bool  IsDragging { get; private set; }

	public GameConstants.ScrollableMenu CurrentScrollableMenu
	{
		get { return _currentScrollableMenu;  }
	}

	public float NormalisedMenuPosition
	{
		get
		{
			// Maps position to 0 at the first screen and 1 at the last; x runs from 0 down to
			// minus SCREEN_PIXEL_WIDTH times (screens - 1).
			return _dragObjectInternal.localPosition.x / (- SCREEN_PIXEL_WIDTH * (Enum.GetNames(typeof(GameConstants.ScrollableMenu)).Length - 1));
		}
	}

    // => 0, 0.5, 1
    public float ScrollPercentage
    {
        get
        {
            // Divides by a fixed 2400, which equals 800 times 3, so it reaches 1 only at that
            // offset.
            return Mathf.Abs(_dragObjectInternal.localPosition.x) / 2400;
        }
    }

	private void Awake()
	{
		_dragObjectInternal = GetComponent<RectTransform>();
		_dragObjectInternal.localPosition = Vector2.zero;

		BottomBarElements = new Dictionary<GameConstants.ScrollableMenu, BottomBarElement>();
	}

	private void Update()
	{
		if (_shouldAnimateToTarget)
		{
			// Reaching the target exactly stops the animation without advancing time.
			if (_currentMenuPosition == _closestMenuPosition)
			{
				_shouldAnimateToTarget = false;
				return;
			}

			_elapsedTimeAnimatingMenu += Time.deltaTime; 

			// t is clamped so the lerp lands exactly on the target and the t == 1 check ends the
			// animation.
			var t = Mathf.Clamp01(_elapsedTimeAnimatingMenu / _totalTimeToAnimateMenu);
			_dragObjectInternal.localPosition = Vector2.Lerp(_currentMenuPosition, _closestMenuPosition, t);

			if (t == 1)
			{
				_elapsedTimeAnimatingMenu = 0;
				_shouldAnimateToTarget = false;
				_currentMenuPosition = _closestMenuPosition;
			}
		}

		if (!IsShowing || !FSGSingleton<UIManager>.Instance.IsOnScrollableMenu)
			return;
	}

	#region IDragHandler methods

	public void OnDrag(PointerEventData eventData)
	{
		// Drags are ignored while snapping or after the pointer left, so a swipe cannot fight the
		// animation.
		if (_shouldAnimateToTarget || _isPointerOffScreen) return;

		_totalCurrentDrag += Mathf.Abs(eventData.delta.x);

		// Horizontal movement below 20 pixels in total is treated as a tap, not a drag.
		if (_totalCurrentDrag < MIN_DRAG_DELTA_BEFORE_START_DRAG)
			return;

		if (_lastDragDeltasArray == null)
		{
			_lastDragDeltasArray = new float[COUNT_OF_DRAGS_TO_AVERAGE];
		}
			


		// Keeps the last three x deltas in a ring buffer; OnDrop averages them to judge swipe
		// speed.
		_lastDragDeltasArray[_lastDragDeltaIndex] = eventData.delta.x;
		_lastDragDeltaIndex++;
		_lastDragDeltaIndex %= COUNT_OF_DRAGS_TO_AVERAGE;

		IsDragging = true;
		_shouldAnimateToTarget = false;

		// The menu is only ever moved horizontally, within MinXBounds and MaxXBounds.
		var clampedPosX = Mathf.Clamp(_dragObjectInternal.localPosition.x + eventData.delta.x, MinXBounds, MaxXBounds);
		_dragObjectInternal.localPosition = new Vector2(clampedPosX, 0);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		IsDragging = false;
		_isPointerOffScreen = true;
		_shouldAnimateToTarget = true;
		_currentMenuPosition = _dragObjectInternal.localPosition;
		// Snaps back to the current screen's slot; screen index n sits at x = -800 * n.
		_closestMenuPosition = new Vector2((int)_currentScrollableMenu * -(SCREEN_PIXEL_WIDTH), 0);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// When you start dragging, this is always called first
		_totalCurrentDrag = 0;
		_isPointerOffScreen = false;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		OnPointerExit(eventData);
	}

	public void OnDrop(PointerEventData eventData)
	{
		IsDragging = false;

		// The index since the last drag
		int indexCount = 0;
		// The last movements average
		float averageDragResult = 0;

		for (int i = 0; i < COUNT_OF_DRAGS_TO_AVERAGE; i++)
		{
			if (_lastDragDeltasArray == null)
			{
				// Release was triggered without any OnDrag events occuring
				// We can bail out here since we don't have anything to do
				return;
			}

			// Zero entries are slots never written, so they are left out of the average.
			if (Mathf.Abs(_lastDragDeltasArray[i]) > 0)
			{
				// We've moved since the last drag, let's increment the index
				indexCount++;
				averageDragResult += _lastDragDeltasArray[i];
			}
		}

		_lastDragDeltasArray = null;
		// If every entry was zero, indexCount is 0 and this division gives NaN, which fails the
		// threshold test.
		averageDragResult /= indexCount;

		// Did we move fast enough to trigger a scroll?
		if (Mathf.Abs(averageDragResult) > AVERAGE_DRAG_DELTA_THRESHOLD)
		{
			var newScrollableMenu = CurrentScrollableMenu;

			if (averageDragResult > 0)
			{
				newScrollableMenu--;
			}
			else
			{
				newScrollableMenu++;
			}

			SetScrollableMenu((GameConstants.ScrollableMenu)Mathf.Clamp((int)newScrollableMenu, 0, Enum.GetNames(typeof(GameConstants.ScrollableMenu)).Length - 1));
		}
		else
		{
			// Check for swipe back to home
			if (_dragObjectInternal.localPosition.x > 400)
			{
				SetScrollableMenu(GameConstants.ScrollableMenu.HomeScreen);
			}
			else
			{
				// Clamp value
				var distanceFromOX = Mathf.Abs(_dragObjectInternal.localPosition.x);
				// Snaps to the nearest 800-pixel slot, e.g. a distance of 1300 rounds to 1600,
				// screen 2.
				var roundedX = MathExtensions.Round((int)distanceFromOX, SCREEN_PIXEL_WIDTH);
				roundedX = Mathf.Clamp(roundedX, 0, SCREEN_PIXEL_WIDTH * (Enum.GetNames(typeof(GameConstants.ScrollableMenu)).Length-1));

				var newScrollableMenu = (GameConstants.ScrollableMenu)Mathf.RoundToInt(roundedX / SCREEN_PIXEL_WIDTH);
				if (CurrentScrollableMenu != newScrollableMenu) {
					SetScrollableMenu(newScrollableMenu);
				} else {
					// What, snap back to the same position? Eh, fine I suppose.
					SetScrollableMenu (newScrollableMenu, false);
				}
			}
		}
	}
	#endregion

	public void Show(bool state)
	{
		if (IsShowing == state) return;

		IsShowing = state;

		MainBackgroundButton.gameObject.SetActive(state);
	}

	public void ScrollRight() {
		SetScrollableMenu (ClampMenu ((int)CurrentScrollableMenu + 1));
	}

	public void ScrollLeft() {
		SetScrollableMenu (ClampMenu ((int)CurrentScrollableMenu - 1));
	}

	#region Scrollable Menu methods

	// Shortcuts!
    public void OnInputCommandUp()
    {
        if (CurrentScrollableMenu == GameConstants.ScrollableMenu.SinglePlayer)
            FSGSingleton<UIManager>.Instance.HotLapsUIInstance.SetFocus(true);
    }
	public void SetScrollableMenu(GameConstants.ScrollableMenu scrollableMenu, bool updateUIManager = true)
	{
		// Check how far it has to travel
		int distanceToAnimate = Mathf.Max (1, Mathf.Abs ((int)_currentScrollableMenu - (int)scrollableMenu));

		// Animate it 0.2 secs per menu screen
		_totalTimeToAnimateMenu = BASE_TIME_TO_ANIMATE_MENU * distanceToAnimate;
		_shouldAnimateToTarget = true;
		_elapsedTimeAnimatingMenu = 0;
		_currentScrollableMenu = scrollableMenu;
		if (updateUIManager)
		{
			// Relies on each ScrollableMenu name also existing in UIManager.UIScreen; Enum.Parse
			// throws otherwise.
			var scrollableMenuUIScreen = (UIManager.UIScreen)Enum.Parse (typeof(UIManager.UIScreen), _currentScrollableMenu.ToString ());
			FSGSingleton<UIManager>.Instance.ShowUI (scrollableMenuUIScreen);
		}
		// The animation starts from wherever the drag left the menu.
		_currentMenuPosition = _dragObjectInternal.localPosition;
		_closestMenuPosition = new Vector2((int)_currentScrollableMenu * -(SCREEN_PIXEL_WIDTH), 0);

		// Make sure the bottom bar is denoting selected element
		foreach (var element in BottomBarElements)
		{
			element.Value.ToggleButton.isOn = (element.Key == _currentScrollableMenu);
		}

	}

	GameConstants.ScrollableMenu ClampMenu(int value) {
		return (GameConstants.ScrollableMenu)Mathf.Clamp (value, 0, Enum.GetValues(typeof(GameConstants.ScrollableMenu)).Length - 1);
	}
	#endregion

    #region Constants
	private const int SCREEN_PIXEL_WIDTH = 800;
	private const float BASE_TIME_TO_ANIMATE_MENU = 0.2f;
    #endregion

    public Dictionary<GameConstants.ScrollableMenu, BottomBarElement> BottomBarElements;
}
