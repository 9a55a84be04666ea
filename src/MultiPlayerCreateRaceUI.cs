/*
 * Drives the create-race screen, where the player picks a track, car, time of day and lap count,
 * may turn on a private race with a name and password, and presses create to ask the Photon
 * manager for a new room. Selections stay in the toggle groups and are read only when create is
 * clicked. Laps are the exception: they are saved to player preferences as the slider moves and
 * read back from there. Listeners are attached in OnEnable and removed in OnDisable over the
 * toggle arrays that Awake fills, so Awake must run first.
 */
using System.Collections.Generic;
using System.Linq;
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

public class MultiPlayerCreateRaceUI : UIScreen
{
    [Header("Other")]
    public Button CreateRoomButton;

    // Track selection stuff
    [Header("Track selection")] 
    private Toggle[] _trackToggles;
    public ToggleGroup TrackToggleGroup;

    // Car selection stuff
    [Header("Car selection")] 
    public Toggle MidgetCarToggle;
    public Toggle WingedCarToggle;
    public Toggle NonWingedCarToggle;
    public ToggleGroup CarToggleGroup;
    public Image MidgetCarVisualImage;
    public Image WingedCarVisualImage;
    public Image NonWingedCarVisualImage;

    // Laps settings
    [Header("Laps Settings")] 
    public Slider LapsSlider;
    public Text NumberOfLapsText;
    
    [Header("Time of day selection")]
    private Toggle[] _timeOfDayToggles;
    public ToggleGroup TimeOfDayToggleGroup;
    
    [Header("Private Race")]
    public Text PrivateRaceText;
    public Sprite ToggleOnSprite;
    public Sprite ToggleOffSprite;
    public Toggle PrivateRaceToggle;
    public Image PrivateRaceToggleImage;
    /// <summary>
    /// Both stay empty for a public race; OnPrivateRaceToggleValueChanged clears them and
    /// SetNamePassword fills them.
    /// </summary>
    private string _privateRaceName = string.Empty;
    private string _privateRacePassword = string.Empty;

    private const int MIN_PLAYERS = 2;
    private const int MAX_PLAYERS = 21;
    private string _highlightColor = "#e9a70c";

    void Awake()
    {
        CreateRoomButton.CheckReferenceSet(this);
        TrackToggleGroup.CheckReferenceSet(this);
        MidgetCarToggle.CheckReferenceSet(this);
        WingedCarToggle.CheckReferenceSet(this);
        NonWingedCarToggle.CheckReferenceSet(this);
        CarToggleGroup.CheckReferenceSet(this);
        TimeOfDayToggleGroup.CheckReferenceSet(this);
        PrivateRaceText.CheckReferenceSet(this);
        PrivateRaceToggle.CheckReferenceSet(this);
        PrivateRaceToggleImage.CheckReferenceSet(this);
        MidgetCarVisualImage.CheckReferenceSet(this);
        WingedCarVisualImage.CheckReferenceSet(this);
        NonWingedCarVisualImage.CheckReferenceSet(this);

        // Child toggles are collected once here, so toggles added under these groups later get no
        // listeners.
        _trackToggles = TrackToggleGroup.GetComponentsInChildren<Toggle>();
        _timeOfDayToggles = TimeOfDayToggleGroup.GetComponentsInChildren<Toggle>();
        LapsSlider.CheckReferenceSet(this);
        NumberOfLapsText.CheckReferenceSet(this);
        
        LapsSlider.minValue = GameConstants.MIN_LAP_VALUE;
        LapsSlider.maxValue = GameConstants.MAX_LAP_VALUE;
    }

    void OnEnable()
    {
        LapsSlider.onValueChanged.AddListener(OnLapsValueChanged);
        
        MidgetCarToggle.onValueChanged.AddListener(OnCarToggleValueChanged);
        WingedCarToggle.onValueChanged.AddListener(OnCarToggleValueChanged);
        NonWingedCarToggle.onValueChanged.AddListener(OnCarToggleValueChanged);
        
        CreateRoomButton.onClick.AddListener(OnCreateRoomButtonClicked);

        PrivateRaceToggle.onValueChanged.AddListener(OnPrivateRaceToggleValueChanged);
        
        foreach (var toggle in _trackToggles)
        {
            toggle.onValueChanged.AddListener(OnTrackSelectionChanged);
        }
        
        foreach (var toggle in _timeOfDayToggles)
        {
            toggle.onValueChanged.AddListener(OnTimeOfDaySelectionChanged);
        }
    }
    
    void OnDisable()
    {
        LapsSlider.onValueChanged.RemoveListener(OnLapsValueChanged);
        CreateRoomButton.onClick.RemoveListener(OnCreateRoomButtonClicked);
        
        MidgetCarToggle.onValueChanged.RemoveListener(OnCarToggleValueChanged);
        WingedCarToggle.onValueChanged.RemoveListener(OnCarToggleValueChanged);
        NonWingedCarToggle.onValueChanged.RemoveListener(OnCarToggleValueChanged);
        
        PrivateRaceToggle.onValueChanged.RemoveListener(OnPrivateRaceToggleValueChanged);
        
        foreach (var toggle in _trackToggles)
        {
            toggle.onValueChanged.RemoveListener(OnTrackSelectionChanged);
        }
        
        foreach (var toggle in _timeOfDayToggles)
        {
            toggle.onValueChanged.RemoveListener(OnTimeOfDaySelectionChanged);
        }
    }
    
    public void Show(bool state)
    {
        if (state == IsShowing)
        {
            return;
        }

        IsShowing = state;
        
        // The private-race display is refreshed on both showing and hiding.
        RefreshPrivateRaceToggleState();
        MainBackgroundButton.gameObject.SetActive(state);

        if (state)
        {
            // Showing restores the last saved lap count and refreshes its label, then calls
            // OnCarToggleValueChanged with false to redraw the car sprites without playing a
            // sound.
            LapsSlider.SilentValueChange(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastLapsCount);
            RefreshLapsSliderText();
            
            OnCarToggleValueChanged(false);
            FSGSingleton<UIManager>.Instance.MultiplayerUIInstance.TopTitleImage.sprite = FSGSingleton<UIManager>.Instance.MultiplayerUIInstance.TitleCreateRaceSprite;
        }
    }

    /// <summary>
    /// The toggle turns on only when both values are non-empty.
    /// </summary>
    public void SetNamePassword(string name, string password)
    {
        _privateRaceName = name;
        _privateRacePassword = password;
        RefreshPrivateRaceToggleState();
    }
    
    void OnLapsValueChanged(float lapsValue)
    {
        int factor = 5;
        // Snaps to the nearest multiple of 5, then clamps to the lap limits. For example, 12 gives
        // 2.4, rounded to 2, so 10; 13 gives 2.6, so 15; 12.5 gives 2.5, which Mathf.RoundToInt
        // rounds to the even 2, so 10.
        var rounded = Mathf.Clamp(Mathf.RoundToInt(lapsValue/factor) * factor, GameConstants.MIN_LAP_VALUE, GameConstants.MAX_LAP_VALUE);

        // The label reads LapsSlider.value, which at this point still holds the unrounded value.
        // Assigning the rounded value next raises onValueChanged again when it differs, so the
        // handler runs once more with the rounded value and the label catches up.
        RefreshLapsSliderText();
        LapsSlider.value = rounded;
        // OnCreateRoomButtonClicked reads laps from the saved LastLapsCount rather than from the
        // slider.
        FSGSingleton<PlayerPreferencesManager>.Instance.SetNumberOfLaps(rounded);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, LapsSlider);
    }
    
    private void RefreshLapsSliderText()
    {
        NumberOfLapsText.text = string.Format("Laps: <color={0}>{1}</color>", _highlightColor, LapsSlider.value);
    }

    void OnCarToggleValueChanged(bool state)
    {
        // All three sprites are redrawn from each toggle's own isOn, whichever toggle fired. The
        // state only decides whether the selection sound plays, so the toggle turning on plays it
        // and the one turning off does not.
        MidgetCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.MidgetCar, MidgetCarToggle.isOn);
        WingedCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.WingedCar, WingedCarToggle.isOn);
        NonWingedCarVisualImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(GameConstants.CarTypes.NonWingedCar, NonWingedCarToggle.isOn);
        
        if (state)
        {
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.leaderboardtabs, null);
        }
    }

    void OnCreateRoomButtonClicked()
    {
        // The race counts as private in analytics as soon as a name is set, while the toggle
        // display also needs a password.
        var isPrivateRace = !string.IsNullOrEmpty(_privateRaceName);
        // Each group is read through its first active toggle and the tag component on it; a group
        // with no active toggle gives an empty list, and indexing it throws.
        var car = CarToggleGroup.ActiveToggles().ToList()[0].GetComponent<CarTag>().Car;
        var track = TrackToggleGroup.ActiveToggles().ToList()[0].GetComponent<TrackTag>().Track;
        var time = TimeOfDayToggleGroup.ActiveToggles().ToList()[0].GetComponent<TimeTag>().Time;
        var laps = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastLapsCount;
        // The player count is always the fixed default and is not chosen on this screen.
        const byte maxPlayers = GameConstants.MULTIPLAYER_DEFAULT_PLAYER_COUNT;
            
        FSGPunSingleton<PhotonManager>.Instance.CreateRoom(_privateRaceName, _privateRacePassword, track, car, time, laps, maxPlayers);
            
        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerPleaseWait);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, null);

        var customEvent = new Dictionary<string, object>
        {
            {AnalyticsConstants.SelectedLaps, laps},
            {AnalyticsConstants.SelectedTrack, track.Description()},
            {AnalyticsConstants.SelectedCarType, car.Description()},
            {AnalyticsConstants.SelectedTime, time.Description()},
            {AnalyticsConstants.IsPublicOrPrivateRace, isPrivateRace ? AnalyticsConstants.PrivateRace : AnalyticsConstants.PublicRace}
        };
        
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.CreateMpRace, customEvent);
    }
    
    void OnPrivateRaceToggleValueChanged(bool state)
    {
        // Turning the toggle on only opens the private race creation screen; nothing is stored
        // here.
        if (state)
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.PrivateRaceCreation);
        }
        else
        {
            // Turning it off discards both values, so the race is public again.
            _privateRaceName = string.Empty;
            _privateRacePassword = string.Empty;
            RefreshPrivateRaceToggleState();
        }
        FSGSingleton<AudioManager>.Instance.PlaySound(state ? SoundNames.CarNitro : SoundNames.ExplosionGeneric, null);
    }
    
    private void RefreshPrivateRaceToggleState()
    {
        PrivateRaceToggleImage.sprite = PrivateRaceToggle.isOn ? ToggleOnSprite : ToggleOffSprite;
        // Assigning isOn raises onValueChanged when the value changes. While the listener is
        // attached, switching it off here re-enters OnPrivateRaceToggleValueChanged, which clears
        // both fields and calls this method again; that second call changes nothing and stops.
        PrivateRaceToggle.isOn = !string.IsNullOrEmpty(_privateRaceName) &&
                                 !string.IsNullOrEmpty(_privateRacePassword);
        PrivateRaceText.color = Color.white;
        // With name Night and password abc, the text is the highlighted Night followed by " -
        // [abc]".
        PrivateRaceText.text = PrivateRaceToggle.isOn
            ? string.Format("<color={0}>{1}</color> - [{2}]", _highlightColor, _privateRaceName, _privateRacePassword)
            : "Private race off";
    }
    
    void OnTrackSelectionChanged(bool state)
    {
        // Only the toggle turning on plays the sound, so the toggle the group turns off plays
        // nothing.
        if (state)
        {
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.leaderboardtabs, null);
        }
    }
    
    void OnTimeOfDaySelectionChanged(bool state)
    {
        if (state)
        {
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.leaderboardtabs, null);
        }
    }
}
