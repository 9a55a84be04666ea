/*
 * Runs the race options screen, which sets laps, AI difficulty and AI count, the input control
 * mode and a steering sensitivity for each mode. Awake checks the inspector references, caches the
 * toggles and canvas groups, and sets the slider ranges. OnEnable and OnDisable add and remove the
 * same set of listeners. Show pauses the SFX bus while the screen is open and loads the stored
 * preferences into the controls. Each slider handler updates its label, writes the new value to
 * PlayerPreferencesManager and plays a sound. The apply, resume and background buttons all close
 * the screen.
 */
using FSG.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

public class RaceOptionsUI : UIScreen
{
    [Header("Window controls")]
    public Button ApplyButton;
    public Button ResumeButton;

    [Header("Laps Settings")]
    public Slider LapsSlider;
    public Text NumberOfLapsText;
	/// <summary>
	/// Hidden by RefreshVisuals only when a race is running and the last race mode was multiplayer.
	/// </summary>
	public LayoutElement SlidersLayoutElement;

    [Header("Controls")]
    public ToggleGroup ControlsToggleGroup;

    public Slider TiltSensitivitySlider;
    public Text TiltSensitivitySliderText;

    public Slider ArrowSensitivitySlider;
    public Text ArrowSensitivitySliderText;

    public Slider SteeringSensitivitySlider;
    public Text SteeringSensitivitySliderText;

    /// <summary>
    /// Pairs of toggle and control mode; RefreshVisuals turns on only the toggle whose mode equals
    /// the stored preferred mode.
    /// </summary>
    public InputControlMode[] InputControlModes;

    [Header("AI")]
    public Slider AILevelSlider;
    public Button AILevelButton;
    public Text AILevelSliderText;
    public Slider AIQuantitySlider;
    public Button AIQuantityButton;
    public Text AIQuantitySliderText;

    /// <summary>
    /// Read from the sensitivity sliders in Awake and used unchecked by RefreshSensitivityToggle,
    /// so each of those sliders needs a CanvasGroup on the same object.
    /// </summary>
    private CanvasGroup _tiltSensitivitySliderCanvasGroup;
    private CanvasGroup _arrowSensitivitySliderCanvasGroup;
    private CanvasGroup _steeringSensitivitySliderCanvasGroup;

    /// <summary>
    /// Filled once in Awake, so only toggles that exist under the group at that moment get the
    /// sound listener.
    /// </summary>
    private Toggle[] _controlsToggleGroup;

    private void Awake()
    {
        this.CheckReferenceSet(ApplyButton);
        this.CheckReferenceSet(ResumeButton);
        this.CheckReferenceSet(MainBackgroundButton);

        this.CheckReferenceSet(ControlsToggleGroup);
        // GetComponentsInChildren without includeInactive skips inactive children, so a toggle
        // that is inactive during Awake is never subscribed.
        _controlsToggleGroup = ControlsToggleGroup.GetComponentsInChildren<Toggle>();

        this.CheckReferenceSet(TiltSensitivitySlider);
        this.CheckReferenceSet(TiltSensitivitySliderText);

        this.CheckReferenceSet(ArrowSensitivitySlider);
        this.CheckReferenceSet(ArrowSensitivitySliderText);

        this.CheckReferenceSet(SteeringSensitivitySlider);
        this.CheckReferenceSet(SteeringSensitivitySliderText);

        _tiltSensitivitySliderCanvasGroup = TiltSensitivitySlider.GetComponent<CanvasGroup>();
        _arrowSensitivitySliderCanvasGroup = ArrowSensitivitySlider.GetComponent<CanvasGroup>();
        _steeringSensitivitySliderCanvasGroup = SteeringSensitivitySlider.GetComponent<CanvasGroup>();

        this.CheckReferenceSet(AILevelSlider);
        this.CheckReferenceSet(AILevelButton);
        this.CheckReferenceSet(AILevelSliderText);
        this.CheckReferenceSet(AIQuantitySlider);
        this.CheckReferenceSet(AIQuantityButton);
        this.CheckReferenceSet(AIQuantitySliderText);

        // All three sensitivity sliders share the same range from GameConstants, so stored
        // sensitivities of any mode fit any of them.
        TiltSensitivitySlider.minValue = GameConstants.MIN_SENSITIVITY;
        TiltSensitivitySlider.maxValue = GameConstants.MAX_SENSITIVITY;

        ArrowSensitivitySlider.minValue = GameConstants.MIN_SENSITIVITY;
        ArrowSensitivitySlider.maxValue = GameConstants.MAX_SENSITIVITY;

        SteeringSensitivitySlider.minValue = GameConstants.MIN_SENSITIVITY;
        SteeringSensitivitySlider.maxValue = GameConstants.MAX_SENSITIVITY;

        this.CheckReferenceSet(LapsSlider);
        this.CheckReferenceSet(NumberOfLapsText);
		this.CheckReferenceSet(SlidersLayoutElement);
        // OnLapsValueChanged clamps to these same bounds, so the slider and the saved lap count
        // stay in one range.
        LapsSlider.minValue = GameConstants.MIN_LAP_VALUE;   
        LapsSlider.maxValue = GameConstants.MAX_LAP_VALUE; 
    }

    private void OnEnable()
    {
        // The background, Apply and Resume buttons share one handler, so a tap on any of them
        // closes the screen the same way.
        MainBackgroundButton.onClick.AddListener(OnApplyButtonClick);
        ApplyButton.onClick.AddListener(OnApplyButtonClick);
        ResumeButton.onClick.AddListener(OnApplyButtonClick);

        foreach(var toggle in _controlsToggleGroup)
        {
            toggle.onValueChanged.AddListener(OnControlGroupToggleChanged);
        }

        TiltSensitivitySlider.onValueChanged.AddListener(OnTiltValueChanged);
        ArrowSensitivitySlider.onValueChanged.AddListener(OnArrowValueChanged);
        SteeringSensitivitySlider.onValueChanged.AddListener(OnSteeringValueChanged);

        AILevelSlider.onValueChanged.AddListener(OnAILevelSliderChanged);
        AIQuantitySlider.onValueChanged.AddListener(OnAIQuantitySliderChanged);

        AILevelButton.onClick.AddListener(OnAILevelButtonClicked);
        AIQuantityButton.onClick.AddListener(OnAIQuantityButtonClicked);

        LapsSlider.onValueChanged.AddListener(OnLapsValueChanged);
    }

    /// <summary>
    /// Removes the same method groups that OnEnable added, so each disable and re-enable cycle
    /// leaves exactly one subscription per handler.
    /// </summary>
    private void OnDisable()
    {
        ApplyButton.onClick.RemoveListener(OnApplyButtonClick);
        MainBackgroundButton.onClick.RemoveListener(OnApplyButtonClick);
        ResumeButton.onClick.RemoveListener(OnApplyButtonClick);

        foreach (var toggle in _controlsToggleGroup)
        {
            toggle.onValueChanged.RemoveListener(OnControlGroupToggleChanged);
        }

        TiltSensitivitySlider.onValueChanged.RemoveListener(OnTiltValueChanged);
        ArrowSensitivitySlider.onValueChanged.RemoveListener(OnArrowValueChanged);
        SteeringSensitivitySlider.onValueChanged.RemoveListener(OnSteeringValueChanged);

        AILevelSlider.onValueChanged.RemoveListener(OnAILevelSliderChanged);
        AIQuantitySlider.onValueChanged.RemoveListener(OnAIQuantitySliderChanged);

        AILevelButton.onClick.RemoveListener(OnAILevelButtonClicked);
        AIQuantityButton.onClick.RemoveListener(OnAIQuantityButtonClicked);

        LapsSlider.onValueChanged.RemoveListener(OnLapsValueChanged);
    }

    public void Show(bool state)
    {
        // Returning on an unchanged state keeps the SFX bus pause and the preference reload from
        // running twice.
        if (IsShowing == state) return;
        IsShowing = state;

        // The bus is paused while the screen shows and resumed when it hides, because IsShowing
        // has just taken the new state.
        FSGSingleton<AudioManager>.Instance.PauseSFXBus(IsShowing);

        if (IsShowing)
            RefreshVisuals();

        MainBackgroundButton.gameObject.SetActive(state);
    }

    /// <summary>
    /// Greys out the sensitivity sliders of the other modes before it stores the new mode as the
    /// preferred one.
    /// </summary>
    public void UpdateSelectedInputMode(GameConstants.ControlMode controlModeInstance)
    {
        RefreshSensitivityToggle(controlModeInstance);
        FSGSingleton<PlayerPreferencesManager>.Instance.SetPreferredInputMode(controlModeInstance);
    }

    private void OnControlGroupToggleChanged(bool newState)
    {
        // only want audio play when toggled on, not off. as that's the same toggle action
        if (!newState) { return; }
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.leaderboardtabs, ControlsToggleGroup);
    }

    private void OnSteeringValueChanged(float steeringValue)
    {
        // The label reads the slider, which already holds the new value when onValueChanged fires.
        RefreshSteeringSensitivityText();
        FSGSingleton<PlayerPreferencesManager>.Instance.SetVirtualWheel(steeringValue);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, SteeringSensitivitySlider);
    }

    private void OnArrowValueChanged(float arrowsValue)
    {
        RefreshArrowSensitivityText();
        FSGSingleton<PlayerPreferencesManager>.Instance.SetArrowsSensitivity(arrowsValue);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, ArrowSensitivitySlider);
    }

    private void OnTiltValueChanged(float tiltValue)
    {
        RefreshTiltSensitivityText();
        FSGSingleton<PlayerPreferencesManager>.Instance.SetTiltSensitivity(tiltValue);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, TiltSensitivitySlider);
    }

    private void OnAILevelSliderChanged(float value)
    {
        RefreshAILevelText();
        // The float is truncated to int before the enum cast, so a value of 1.7 would select
        // difficulty 1.
        FSGSingleton<PlayerPreferencesManager>.Instance.SetAIDifficulty((GameConstants.AIDifficulty)(int)value);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, AILevelSlider);
    }

    private void OnAILevelButtonClicked()
    {
        // Grab the current preferences level and wrap to the next one
        int currentLevel = (int)FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIDifficultyLevel;
        // Reads the stored preference, not the slider, and wraps past the last enum name back to
        // 0. With N names, level N-1 becomes 0.
        currentLevel = (currentLevel + 1) % Enum.GetNames(typeof(GameConstants.AIDifficulty)).Length;

        // Setting the value raises onValueChanged when it differs, so OnAILevelSliderChanged saves
        // the level and refreshes the label. This handler only adds the click sound.
        AILevelSlider.value = currentLevel;

		FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, AILevelButton);
    }

    private void OnAIQuantitySliderChanged(float value)
    {
        RefreshAIQuantityText();
        FSGSingleton<PlayerPreferencesManager>.Instance.SetAIQuantity(Mathf.FloorToInt(value));
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, AIQuantitySlider);
    }

    private void OnAIQuantityButtonClicked()
    {
        float currentValue = AIQuantitySlider.value;
        // The assignment fires OnAIQuantitySliderChanged, which stores the floored quantity and
        // plays the slider sound before the click sound below.
        AIQuantitySlider.value = NumberRangeUtil.GetNextValue(currentValue, AIQuantitySlider.maxValue);

        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, AIQuantityButton);
    }

    private void OnLapsValueChanged(float lapsValue)
    {
        // Snaps to the nearest multiple of 5 and then clamps. Example: 13 gives 2.6, rounds to 3
        // and becomes 15, while 12 gives 2.4 and becomes 10. Mathf.RoundToInt sends an exact .5 to
        // the even integer, so 12.5 becomes 10.
        int clampedNumber = Mathf.Clamp(Mathf.RoundToInt(lapsValue / 5) * 5, GameConstants.MIN_LAP_VALUE, GameConstants.MAX_LAP_VALUE);
        FSGSingleton<PlayerPreferencesManager>.Instance.SetNumberOfLaps(clampedNumber);

        // Writing the snapped value back re-enters this handler once. The inner call computes the
        // same number, and assigning an unchanged value raises no further event, so the recursion
        // stops.
        LapsSlider.value = clampedNumber;
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, LapsSlider);
        RefreshLapsSliderText();
    }

    private void OnApplyButtonClick()
    {
        // A PlayerAPI instance marks a race in progress, so the game resumes into the in-game UI.
        // Otherwise the player returns to the single-player menu.
        if (FSGSingleton<PlayerAPI>.Instance != null)
        {
            FSGSingleton<ApplicationManager>.Instance.IsPaused = false;
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.InGame);
        }
        else
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.SinglePlayer);
        }
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close, null);
    }

    #region Visual refreshes
    private void RefreshVisuals()
    {
        // The same PlayerAPI test that OnApplyButtonClick uses decides between the in-race layout
        // and the menu layout.
        bool isInGame = FSGSingleton<PlayerAPI>.Instance != null;
		bool isMultiplayer = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer;

        // During a race the laps and AI settings are hidden and Resume replaces Apply, so only the
        // control options can change.
        LapsSlider.gameObject.SetActive(!isInGame);
        AILevelSlider.gameObject.SetActive(!isInGame);
        AIQuantitySlider.gameObject.SetActive(!isInGame);
        ApplyButton.gameObject.SetActive(!isInGame);
        ResumeButton.gameObject.SetActive(isInGame);

		SlidersLayoutElement.gameObject.SetActive (!(isInGame && isMultiplayer));

        var preferredControlMode = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PreferedControlMode;

        foreach (var inputModes in InputControlModes)
        {
            inputModes.InputControlModeToggle.isOn = (preferredControlMode == inputModes.ControlModeInstance);
        }

        // Applies the dimming for the stored mode, so only the matching sensitivity slider is
        // usable when the screen opens.
        RefreshSensitivityToggle(preferredControlMode);

        // ControlsSensitivity is indexed by the ControlMode value cast to int, so its entries must
        // follow the enum order.
        SliderHelpers.SilentValueChange(SteeringSensitivitySlider, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.ControlsSensitivity[(int)GameConstants.ControlMode.VirtualWheel].Sensitivity);
        RefreshSteeringSensitivityText();

        SliderHelpers.SilentValueChange(TiltSensitivitySlider, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.ControlsSensitivity[(int)GameConstants.ControlMode.TiltSteering].Sensitivity);
        RefreshTiltSensitivityText();

        SliderHelpers.SilentValueChange(ArrowSensitivitySlider, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.ControlsSensitivity[(int)GameConstants.ControlMode.DirectionalArrows].Sensitivity);
        RefreshArrowSensitivityText();

        // The AI difficulty enum is stored on the slider as its integer value, the reverse of the
        // cast in OnAILevelSliderChanged.
        SliderHelpers.SilentValueChange(AILevelSlider, (int)FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIDifficultyLevel);
        RefreshAILevelText();

        SliderHelpers.SilentValueChange(AIQuantitySlider, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIQuantity);
        RefreshAIQuantityText();

        SliderHelpers.SilentValueChange(LapsSlider, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastLapsCount);
        RefreshLapsSliderText();
    }

    /// <summary>
    /// Only the slider for the given mode stays interactive, receives raycasts, shows at full alpha
    /// and keeps its handle. The other two drop to alpha 0.25. A mode matching none of the three
    /// dims all of them.
    /// </summary>
    private void RefreshSensitivityToggle(GameConstants.ControlMode preferredControlMode)
    {
        var isTiltMode = preferredControlMode == GameConstants.ControlMode.TiltSteering;
        _tiltSensitivitySliderCanvasGroup.interactable = isTiltMode;
        _tiltSensitivitySliderCanvasGroup.blocksRaycasts = isTiltMode;
        _tiltSensitivitySliderCanvasGroup.alpha = isTiltMode ? 1 : 0.25f;
        TiltSensitivitySlider.handleRect.gameObject.SetActive(isTiltMode);

        var isArrowMode = preferredControlMode == GameConstants.ControlMode.DirectionalArrows;
        _arrowSensitivitySliderCanvasGroup.interactable = isArrowMode;
        _arrowSensitivitySliderCanvasGroup.blocksRaycasts = isArrowMode;
        _arrowSensitivitySliderCanvasGroup.alpha = isArrowMode ? 1 : 0.25f;
        ArrowSensitivitySlider.handleRect.gameObject.SetActive(isArrowMode);

        var isVirtualWheel = preferredControlMode == GameConstants.ControlMode.VirtualWheel;
        _steeringSensitivitySliderCanvasGroup.interactable = isVirtualWheel;
        _steeringSensitivitySliderCanvasGroup.blocksRaycasts = isVirtualWheel;
        _steeringSensitivitySliderCanvasGroup.alpha = isVirtualWheel ? 1 : 0.25f;
        SteeringSensitivitySlider.handleRect.gameObject.SetActive(isVirtualWheel);
    }

    private void RefreshLapsSliderText()
    {
        // Rich-text colour tags wrap the number, so the Text component needs rich text enabled to
        // show the colour instead of the tags.
        NumberOfLapsText.text = string.Format("Laps: <color=#e9a70c>{0}</color>", LapsSlider.value);
    }

    private void RefreshAIQuantityText()
    {
        AIQuantitySliderText.text = string.Format("AI Quantity: <color=#e9a70c>{0}</color>", AIQuantitySlider.value);
    }

    private void RefreshAILevelText()
    {
        // Casting to the enum prints the member name. A value with no defined member prints as its
        // number.
        AILevelSliderText.text = string.Format("AI Level: <color=#e9a70c>{0}</color>", (GameConstants.AIDifficulty)AILevelSlider.value);
    }

    private void RefreshArrowSensitivityText()
    {
        // The 0.0 format shows one decimal place, so a value of 1.24 reads as 1.2. The same format
        // is used for all three sensitivity labels.
        ArrowSensitivitySliderText.text = string.Format("SENSITIVITY: {0:0.0}", ArrowSensitivitySlider.value);
    }

    private void RefreshTiltSensitivityText()
    {
        TiltSensitivitySliderText.text = string.Format("SENSITIVITY: {0:0.0}", TiltSensitivitySlider.value);
    }

    private void RefreshSteeringSensitivityText()
    {
        SteeringSensitivitySliderText.text = string.Format("SENSITIVITY: {0:0.0}", SteeringSensitivitySlider.value);
    }
    #endregion
}
