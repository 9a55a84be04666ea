/*
 * Runs the track selection screen. The screen has a toggle group of tracks and day/sunset/night
 * toggles whose choices are saved to player preferences, plus apply and next/previous buttons.
 * Show restores the toggles from the saved preferences, scrolls to the saved track and takes input
 * focus. Keyboard commands arrive through OnInputCommand and move a current selection between two
 * viewports, the apply button, the track group and the time toggles; Submit enters a viewport, and
 * Escape backs out or closes the screen. Awake must run before OnEnable, since it collects the
 * track toggles and their TrackTag lookup used by every handler.
 */
using System.Linq;
using ControlFreak2;
using FSG.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;


public class TrackSelectionUI : UIScreen, InputManager.IInputHandler
{
    [Header("Day Time Toggles")]
    public ToggleGroup TimeToggleGroup = null;
    public Toggle DayTimeToggle = null;
    public Toggle SunsetTimeToggle = null;
    public Toggle NightTimeToggle = null;

    [Header("Controls and Title")]
    public Button ApplyButton = null;
    public Image CurrentRaceModeTitle = null;
    public Sprite HotLapsTitleText = null;
    public Sprite SinglePlayerTitleText = null;
    public Sprite MultiPlayerTitleText = null;

    [Header("Track Selection")]
    public ToggleGroup TrackSelectionToggleGroup = null;
    public Button NextTrackButton = null;
    public Button PreviousTrackButton = null;
    public ScrollRect TrackScrollBar = null;

    [Header("Focus Controls")]
    public Selectable TrackViewport = null;
    public Selectable DayTimeViewport = null;


    /// <summary>
    /// Includes inactive children, in hierarchy order; its length is the divisor in the scroll
    /// position math.
    /// </summary>
    private Toggle[] _trackToggles;
    /// <summary>
    /// Maps each track toggle to the TrackTag on the same GameObject; it is filled once in Awake.
    /// </summary>
    private Dictionary<Toggle, TrackTag> _trackTagToggle = new Dictionary<Toggle, TrackTag>();

    private GameObject _currentlySelectedObject;

    /// <summary>
    /// Setting this also moves the EventSystem selection when keyboard controls are on, so the
    /// highlighted element follows navigation.
    /// </summary>
    private GameObject CurrentlySelectedObject
    {
        set
        {
            _currentlySelectedObject = value;

            if (InputManager.Instance.KeyboardControls)
            {
                var selectable = _currentlySelectedObject.GetComponent<Selectable>();
                if (selectable != null)
                    selectable.Select();
            }
        }
        get { return _currentlySelectedObject; }
    }

    void Awake()
    {
        this.CheckReferenceSet(ApplyButton);
        this.CheckReferenceSet(NextTrackButton);
        this.CheckReferenceSet(PreviousTrackButton);
        this.CheckReferenceSet(TrackScrollBar);

        this.CheckReferenceSet(CurrentRaceModeTitle);

        this.CheckReferenceSet(TrackSelectionToggleGroup);
        this.CheckReferenceSet(TrackViewport);
        this.CheckReferenceSet(DayTimeViewport);

        this.CheckReferenceSet(TimeToggleGroup);


        // Passing true also collects inactive toggles, so hidden tracks still get tags and
        // listeners.
        _trackToggles = TrackSelectionToggleGroup.GetComponentsInChildren<Toggle>(true);
        // Runs once here; its Add calls would throw on a repeated toggle key.
        InitTrackTags();
    }

    void OnEnable()
    {
        ApplyButton.onClick.AddListener(OnApplyButtonClick);
        // The background button also acts as apply, which returns to the previous screen.
        MainBackgroundButton.onClick.AddListener(OnApplyButtonClick);

        NextTrackButton.onClick.AddListener(OnNextTrackButtonClick);
        PreviousTrackButton.onClick.AddListener(OnPreviousTrackButtonClick);

        DayTimeToggle.onValueChanged.AddListener(OnDaySunsetNightValueChanged);
        SunsetTimeToggle.onValueChanged.AddListener(OnDaySunsetNightValueChanged);
        NightTimeToggle.onValueChanged.AddListener(OnDaySunsetNightValueChanged);

        foreach (var toggle in _trackToggles)
            toggle.onValueChanged.AddListener(OnTrackToggleChanged);
    }

    void OnDisable()
    {
        ApplyButton.onClick.RemoveListener(OnApplyButtonClick);
        MainBackgroundButton.onClick.RemoveListener(OnApplyButtonClick);

        NextTrackButton.onClick.RemoveListener(OnNextTrackButtonClick);
        PreviousTrackButton.onClick.RemoveListener(OnPreviousTrackButtonClick);

        DayTimeToggle.onValueChanged.RemoveListener(OnDaySunsetNightValueChanged);
        SunsetTimeToggle.onValueChanged.RemoveListener(OnDaySunsetNightValueChanged);
        NightTimeToggle.onValueChanged.RemoveListener(OnDaySunsetNightValueChanged);

        foreach (var toggle in _trackToggles)
            toggle.onValueChanged.RemoveListener(OnTrackToggleChanged);
    }

    /// <summary>
    /// Only saves the track; the toggles and scroll position are not touched here.
    /// </summary>
    public void UpdateSelectedTrack(GameConstants.Tracks track)
    {
        PlayerPreferencesManager.Instance.SetLastPlayedTrack(track);
    }

    public void Show(bool state)
    {
        // Repeat calls with the same state do nothing.
        if (IsShowing == state)
            return;

        IsShowing = state;

        // Toggles are restored from preferences only when showing; hiding leaves them as they are.
        if (IsShowing)
            RefreshVisuals();
        
        MainBackgroundButton.gameObject.SetActive(state);
        SetFocus(IsShowing);
    }

    public GameObject GetSelectedGameObject()
    {
        return _currentlySelectedObject;
    }

    /// <summary>
    /// Gaining focus selects the track viewport and registers this screen as the input handler.
    /// Losing focus only clears the EventSystem selection; the handler is not unregistered.
    /// </summary>
    public void SetFocus(bool state)
    {
        if (state)
        {
            CurrentlySelectedObject = TrackViewport.gameObject;
            InputManager.Instance.CurrentActiveInputHandler = this;
        }
        else
            EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Commands are ignored unless keyboard controls are on. Each command value matches at most one
    /// of the checks.
    /// </summary>
    public void OnInputCommand( InputManager.Command command )
    {
        if (!InputManager.Instance.KeyboardControls)
            return;

        if (command == InputManager.Command.Left) HandleLeftInput();
        if (command == InputManager.Command.Right) HandleRightInput();
        if (command == InputManager.Command.Up) HandleUpInput();
        if (command == InputManager.Command.Down) HandleDownInput();

        if (command == InputManager.Command.Submit) HandleSubmitInput();
        if (command == InputManager.Command.Escape)  HandleEscapeInput();
    }

    private void OnApplyButtonClick()
    {
        UIManager.Instance.ShowPreviousScreen();
        AudioManager.Instance.PlaySound(SoundNames.close);
    }

    /// <summary>
    /// Both the toggle turning off and the one turning on raise this event; only the on event acts.
    /// The listener receives just the bool, so the loop finds the toggle that is now on.
    /// </summary>
    private void OnTrackToggleChanged(bool state)
    {
        if (state)
        {
            foreach (var toggle in _trackToggles)
            {
                if(toggle.isOn)
                {
                    // Goes through the instance registered on UIManager, which saves the track to
                    // preferences.
                    UIManager.Instance.TrackSelectionUIInstance.UpdateSelectedTrack(_trackTagToggle[toggle].Track);
                    AudioManager.Instance.PlaySound(SoundNames.leaderboardtabs, TrackSelectionToggleGroup);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as track toggles: only the toggle turning on saves a value. While the three
    /// toggles share TimeToggleGroup, only one is on, so one time of day is written.
    /// </summary>
    private void OnDaySunsetNightValueChanged(bool state)
    {
        if (state)
        {
            if (DayTimeToggle.isOn)
                PlayerPreferencesManager.Instance.SetTimeTrack(GameConstants.DayNight.Day);
            if (SunsetTimeToggle.isOn)
                PlayerPreferencesManager.Instance.SetTimeTrack(GameConstants.DayNight.SunSet);
            if (NightTimeToggle.isOn)
                PlayerPreferencesManager.Instance.SetTimeTrack(GameConstants.DayNight.Night);

            AudioManager.Instance.PlaySound(SoundNames.leaderboardtabs, TimeToggleGroup);
        }
    }

    private void OnPreviousTrackButtonClick()
    {
        // Takes the first active toggle in the group; its siblings under the same parent form the
        // track list.
        var current = TrackSelectionToggleGroup.ActiveToggles().ToList()[0].transform;

        var indexInHierachy = current.GetSiblingIndex();
        // Stops at the first track rather than wrapping; at index 0 the same toggle is selected
        // again.
        if (indexInHierachy > 0)
            indexInHierachy--;

        var targetTrack = current.parent.GetChild(indexInHierachy);
        targetTrack.GetComponent<Toggle>().isOn = true;
        // Turning the toggle on fires OnTrackToggleChanged, which saves the track; this call only
        // scrolls the list.
        SetCurrentTrackPosition(indexInHierachy);
    }

    private void OnNextTrackButtonClick()
    {
        var current = TrackSelectionToggleGroup.ActiveToggles().ToList()[0].transform;

        var indexInHierachy = current.GetSiblingIndex();
        // Stops at the last child rather than wrapping.
        if (indexInHierachy < current.parent.childCount - 1)
            indexInHierachy ++;

        var targetTrack = current.parent.GetChild(indexInHierachy);
        targetTrack.GetComponent<Toggle>().isOn = true;
        SetCurrentTrackPosition(indexInHierachy);
    }

    void HandleLeftInput()
    {
        // Left moves from the day-time viewport to the apply button. Inside the track group it
        // steps to the previous track. Among the time toggles it turns on and selects the left
        // neighbour; Day has none, so Left does nothing there.
        if (CurrentlySelectedObject == DayTimeViewport.gameObject)
        {
            CurrentlySelectedObject = ApplyButton.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.select);
        }
        else if (CurrentlySelectedObject == TrackSelectionToggleGroup.gameObject)
            OnPreviousTrackButtonClick();
        else if (CurrentlySelectedObject == NightTimeToggle.gameObject)
        {
            SunsetTimeToggle.isOn = true;
            CurrentlySelectedObject = SunsetTimeToggle.gameObject;
        }
        else if (CurrentlySelectedObject == SunsetTimeToggle.gameObject)
        {
            DayTimeToggle.isOn = true;
            CurrentlySelectedObject = DayTimeToggle.gameObject;
        }
    }

    void HandleRightInput()
    {
        // Right enters the day-time side from either the track viewport or the apply button.
        // Inside a group it mirrors Left; Night is the right end.
        if (CurrentlySelectedObject == TrackViewport.gameObject || CurrentlySelectedObject == ApplyButton.gameObject)
        {
            CurrentlySelectedObject = DayTimeViewport.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.select);
        }
        else if (CurrentlySelectedObject == TrackSelectionToggleGroup.gameObject)
            OnNextTrackButtonClick();
        else if (CurrentlySelectedObject == DayTimeToggle.gameObject)
        {
            SunsetTimeToggle.isOn = true;
            CurrentlySelectedObject = SunsetTimeToggle.gameObject;
        }
        else if (CurrentlySelectedObject == SunsetTimeToggle.gameObject)
        {
            NightTimeToggle.isOn = true;
            CurrentlySelectedObject = NightTimeToggle.gameObject;
        }
    }

    void HandleUpInput()
    {
        // Up and Down only move between the track viewport and the apply button level; Up from the
        // day-time viewport also returns to the track viewport.
        if (CurrentlySelectedObject == DayTimeViewport.gameObject || CurrentlySelectedObject == ApplyButton.gameObject)
        {
            CurrentlySelectedObject = TrackViewport.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.select);
        }
    }

    void HandleDownInput()
    {
        // Down from the track viewport goes to the apply button, so the apply button sits below
        // the tracks and left of the day-time viewport.
        if (CurrentlySelectedObject == TrackViewport.gameObject)
        {
            CurrentlySelectedObject = ApplyButton.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.select);
        }
    }

    /// <summary>
    /// Submit enters a viewport's inner group, applies from the apply button, or backs out of a
    /// group to its viewport.
    /// </summary>
    void HandleSubmitInput()
    {
        if (CurrentlySelectedObject == TrackViewport.gameObject)
        {
            CurrentlySelectedObject = TrackSelectionToggleGroup.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.click);
        }
        else if (CurrentlySelectedObject == DayTimeViewport.gameObject)
        {
            // Selects whichever time toggle is on; this relies on one being on, which
            // RefreshVisuals sets for Day, SunSet and Night.
            CurrentlySelectedObject = TimeToggleGroup.ActiveToggles().ToList()[0].gameObject;
            AudioManager.Instance.PlaySound(SoundNames.click);
        }

        else if (CurrentlySelectedObject == ApplyButton.gameObject)
        {
            OnApplyButtonClick();
        }
        else if (CurrentlySelectedObject == TrackSelectionToggleGroup.gameObject)
        {
            CurrentlySelectedObject = TrackViewport.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.close);
        }
        else if(CurrentlySelectedObject == DayTimeToggle.gameObject || CurrentlySelectedObject == NightTimeToggle.gameObject || CurrentlySelectedObject == SunsetTimeToggle.gameObject)
        {
            CurrentlySelectedObject = DayTimeViewport.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.close);
        }
    }

    void HandleEscapeInput()
    {
        // Escape backs out of a group to its viewport, as Submit does inside a group.
        if (CurrentlySelectedObject == TrackSelectionToggleGroup.gameObject)
        {
            CurrentlySelectedObject = TrackViewport.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.close);
        }
        else if (CurrentlySelectedObject == DayTimeToggle.gameObject || CurrentlySelectedObject == NightTimeToggle.gameObject || CurrentlySelectedObject == SunsetTimeToggle.gameObject)
        {
            CurrentlySelectedObject = DayTimeViewport.gameObject;
            AudioManager.Instance.PlaySound(SoundNames.close);
        }
        else
        {
            // At viewport or apply-button level, Escape closes the screen like the apply button.
            OnApplyButtonClick();
        }
    }

    /// <summary>
    /// Turns on the toggle whose track matches the saved last played track, turns the others off
    /// and scrolls to the match, then sets the time toggles from the saved time of day.
    /// </summary>
    void RefreshVisuals()
    {
        foreach (var toggle in _trackToggles)
        {
            // Every toggle's lookup must hold a TrackTag here, since .Track is read for each one.
            if (_trackTagToggle[toggle].Track == PlayerPreferencesManager.Instance.Prefs.Tracks.LastPlayedTrack)
            {
                // While listeners are attached, these assignments fire the change handlers, which
                // save the same values back.
                toggle.isOn = true;
                SetCurrentTrackPosition(toggle.transform.GetSiblingIndex());
            }
            else
                toggle.isOn = false;
        }

        // A saved value other than Day, SunSet or Night leaves the time toggles unchanged.
        switch (PlayerPreferencesManager.Instance.Prefs.Tracks.LastPlayedTrackDayNight)
        {
            case GameConstants.DayNight.Day:
                DayTimeToggle.isOn = true;
                SunsetTimeToggle.isOn = false;
                NightTimeToggle.isOn = false;
                break;
            case GameConstants.DayNight.SunSet:
                DayTimeToggle.isOn = false;
                SunsetTimeToggle.isOn = true;
                NightTimeToggle.isOn = false;
                break;
            case GameConstants.DayNight.Night:
                DayTimeToggle.isOn = false;
                SunsetTimeToggle.isOn = false;
                NightTimeToggle.isOn = true;
                break;
        }
    }

    /// <summary>
    /// Converts a track's sibling index into a horizontal scroll fraction.
    /// </summary>
    private void SetCurrentTrackPosition(int siblingIndex)
    {
        // Indices above 0 are shifted up by one before dividing. With 5 toggles, index 0 gives 0,
        // index 1 gives 0.4, index 3 gives 0.8 and index 4 gives 1.0.
        if (siblingIndex > 0)
            siblingIndex++;

        // The cast to float comes before the division, so the result is fractional rather than
        // integer division.
        var pos = (float) siblingIndex/_trackToggles.Count();
        TrackScrollBar.horizontalNormalizedPosition = pos;
    }

    /// <summary>
    /// Each toggle maps to the TrackTag on its own GameObject; the lookups in the handlers and in
    /// RefreshVisuals depend on this.
    /// </summary>
    void InitTrackTags()
    {
        foreach (var toggle in _trackToggles)
        {
            _trackTagToggle.Add(toggle, toggle.GetComponent<TrackTag>());
        }
    }
}
