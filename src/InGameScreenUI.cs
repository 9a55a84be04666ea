/*
 * Drives the in-race HUD: the lap counter, the running lap time, the lap-delta readout, the record
 * lap time, the visor and camera buttons, the countdown digits and the position cards on the
 * right. Show(true) resets these visuals and the tracker manager. After that, Update polls the
 * shared player instance each frame and LateUpdate refreshes the trackers; both do nothing while
 * the screen is hidden or racing is not yet allowed. Lap events arrive through
 * OnPlayerCompleteLap, which freezes the lap-time display, may start the record-time animation and
 * writes the delta text. In hot-laps mode the position cards list recent laps instead of drivers.
 */
using System.Collections.Generic;
using System.Linq;
using MovementEffects;
using FSG.Log;
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// All the UI that appears in-game
/// </summary>
public class InGameScreenUI : UIScreen {
    [Header("LHS")]
    public Button PauseButton;
    public Button VisorButton;
    public Text VisorCountText;
    public Text RecordLapTimeText;
    public Text CurrentLapText;
    [Header("TOP")]
    public Text LapTimeDeltaText;
    public Text CurrentLapTimeText;
    public Color FasterLapTimeTextColor;
    public Color SlowerLapTimeTextColor;
    /// <summary>
    /// While true, Update counts _lapDeltaTimeTimer up from zero and shows it; only the race
    /// leader's lap completion turns it on.
    /// </summary>
    public bool ShouldUpdateLapDeltaTime;
    /// <summary>
    /// Update checks this only on its throttled refresh tick, so setting it takes effect within
    /// TIME_BETWEEN_POSITION_REFRESH seconds.
    /// </summary>
    public bool PositionVisualsRequireRefresh {get;set;}
    [Header("RHS")]
    public Button CameraButton;
    public Text CurrentPositionText;
    public InGamePositionElement[] InGamePositionElements;
    [Header("Countdown")]
    public Image CountdownImage;
    public Sprite[] CountdownSprites;
    [Header("Others")]
    public float PlayerFastestLapTimeOverall;
    public TrackerManager TrackerManagerInstance;

    /// <summary>
    /// Seconds since the current countdown sprite appeared; UpdateCountdownValue resets it so each
    /// digit grows from the minimum scale again.
    /// </summary>
    private float _elapsedTimeAnimatingCountdown;
    private float _elapsedTimeSinceLastPositionRefresh;
    private const float COUNTDOWN_DIGIT_MIN_SCALE = 0.75f;
    private const float TIME_TO_ANIMATE_COUNTDOWN_NUMBER = 0.4f;
    private CoroutineHandle _updateHighScoreCoroutineHandle;
    private float _lapDeltaTimeTimer;
    /// <summary>
    /// Zero until the first lap completes; compared against each later lap in hot-laps mode.
    /// </summary>
    private float _playerFastestLapTimeThisSession;
    public const string EMPTY_DRIVER_NAME = "-";
    /// <summary>
    /// While positive, Update stops rewriting the lap time and enlarges it, so the time just set
    /// stays readable for TIME_TO_FREEZE_LAP_TIME seconds.
    /// </summary>
    private float _remainingTimeToUnfreezeCurrentLapTime;
    private const float TIME_TO_FREEZE_LAP_TIME = 3f;
    private const float TIME_BETWEEN_POSITION_REFRESH = 0.2f;

    private void Awake() {
        MonobehaviourHelpers.CheckReferenceSet(this, PauseButton);
        MonobehaviourHelpers.CheckReferenceSet(this, CameraButton);
        MonobehaviourHelpers.CheckReferenceSet(this, VisorButton);
        MonobehaviourHelpers.CheckReferenceSet(this, VisorCountText);
        MonobehaviourHelpers.CheckReferenceSet(this, RecordLapTimeText);
        MonobehaviourHelpers.CheckReferenceSet(this, CurrentLapText);
        MonobehaviourHelpers.CheckReferenceSet(this, CurrentPositionText);
        MonobehaviourHelpers.CheckReferenceSet(this, CurrentLapTimeText);
        MonobehaviourHelpers.CheckReferenceSet(this, LapTimeDeltaText);
        MonobehaviourHelpers.CheckArrayReferenceSet(this, InGamePositionElements);
        MonobehaviourHelpers.CheckReferenceSet(this, TrackerManagerInstance);
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so disabling and re-enabling the screen
    /// does not register them twice.
    /// </summary>
    private void OnEnable() {
        PauseButton.onClick.AddListener(OnPauseButtonClick);
        CameraButton.onClick.AddListener(OnCameraButtonClick);
        VisorButton.onClick.AddListener(OnVisorButtonClick);
    }

    private void Update() {
        // Space works as a shortcut only while the button is interactable, so it stops once no
        // visor uses are left.
        if (ControlFreak2.CF2Input.GetKeyDown(KeyCode.Space) && VisorButton.interactable) {
            OnVisorButtonClick();
        }

        if (CountdownImage.gameObject.activeSelf) {
            _elapsedTimeAnimatingCountdown += Time.deltaTime;
            var percentage = _elapsedTimeAnimatingCountdown / TIME_TO_ANIMATE_COUNTDOWN_NUMBER;
            // Scale grows linearly from 0.75 to 1 over TIME_TO_ANIMATE_COUNTDOWN_NUMBER seconds
            // and is then capped at 1; after 0.2 s, for example, percentage is 0.5 and the size is
            // 0.875.
            var digitSize = Mathf.Clamp01(percentage  * 0.25f + COUNTDOWN_DIGIT_MIN_SCALE);
            CountdownImage.transform.localScale = new Vector2(digitSize, digitSize);
        }

        // Resetting the text and stopping the delta timer here means the HUD reads zero before the
        // start and after racing ends.
        if (!IsShowing || !IRDSStatistics.canRace) {
            ShouldUpdateLapDeltaTime = false;
            CurrentLapTimeText.text = RaceHelpers.FormatTime(0);
            return;
        }

        if (FSGSingleton<PlayerAPI>.Instance == null || IRDSStatistics.CurrentCar == null) {
            return;
        }

        if (_remainingTimeToUnfreezeCurrentLapTime <= 0) {
            CurrentLapTimeText.text = RaceHelpers.FormatTime(FSGSingleton<PlayerAPI>.Instance.CurrentLapTime);
            CurrentLapTimeText.transform.localScale = Vector3.one;
        } else {
            _remainingTimeToUnfreezeCurrentLapTime -= Time.deltaTime;
            CurrentLapTimeText.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        }

        // Refreshed every frame, which replaces the empty string that Show sets.
        VisorCountText.text = FSGSingleton<PlayerAPI>.Instance.DirtScriptInstance.RemainingVisorUses.ToString();
        
        // Hot-laps mode has no positions or leader timer, so the rest of Update is skipped.
        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.HotLaps) {
            return;
        }

        _elapsedTimeSinceLastPositionRefresh += Time.deltaTime;
        // Position cards refresh at most every 0.2 s rather than every frame.
        if (_elapsedTimeSinceLastPositionRefresh >= TIME_BETWEEN_POSITION_REFRESH) {
            _elapsedTimeSinceLastPositionRefresh = 0;
            if (PositionVisualsRequireRefresh) {
                UpdatePositionAreaVisuals();    
            }
        }

        if (ShouldUpdateLapDeltaTime) {
            // Increase the timer (start at 0) and display this number
            _lapDeltaTimeTimer += Time.deltaTime;
            LapTimeDeltaText.text = RaceHelpers.FormatTime(_lapDeltaTimeTimer);
        }
    }

    private void LateUpdate() {
        // Same guards as Update, checked after all Update calls so the tracker data reads this
        // frame's state.
        if (!IsShowing || !IRDSStatistics.canRace || FSGSingleton<PlayerAPI>.Instance == null || IRDSStatistics.CurrentCar == null) {
            return;
        }
        
        TrackerManagerInstance.UpdateData();
    }

    private void OnDisable() {
        PauseButton.onClick.RemoveListener(OnPauseButtonClick);
        CameraButton.onClick.RemoveListener(OnCameraButtonClick);
        VisorButton.onClick.RemoveListener(OnVisorButtonClick);
    }

    /// <summary>
    /// Show this UI screen
    /// </summary>
    /// <param name="state"></param>
    public void Show(bool state) {
        // Repeated calls with the same state return early, so visuals and trackers are not
        // reinitialised mid-race.
        if (IsShowing == state) {
            return;
        }

        IsShowing = state;
        MainBackgroundButton.gameObject.SetActive(state);
        CountdownImage.gameObject.SetActive(false);
        if (IsShowing) {
            SetupVisuals();
            SetInitPositionVisuals();
            TrackerManagerInstance.Init();
            VisorCountText.text = string.Empty;
            PositionVisualsRequireRefresh = true;
            // Setting the timer to the full interval makes the first showing Update refresh the
            // position cards at once.
            _elapsedTimeSinceLastPositionRefresh = TIME_BETWEEN_POSITION_REFRESH;
            FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.ClearDidNotFinishResults();
        } else if (_updateHighScoreCoroutineHandle != null) {
            Timing.KillCoroutines(_updateHighScoreCoroutineHandle);
        }
    }

    /// <summary>
    /// Called when the player instance finishes a lap
    /// </summary>
    /// <param name="completedLap">Lap that was just completed</param>
    /// <param name="playerCurrentLapTime"></param>
    /// <param name="playerSessionFastestLapTime"></param>
    /// <param name="playerTotalSessionRaceTime"></param>
    /// <param name="playerPosition">Position of the player in the race</param>
    public void OnPlayerCompleteLap(int completedLap, float playerCurrentLapTime, float playerSessionFastestLapTime, float playerTotalSessionRaceTime, int playerPosition) {
        // Save the last lap nonetheless
        FSGPunSingleton<PhotonManager>.Instance.SetBestLapTime(FSGSingleton<PlayerAPI>.Instance.FastestLapTime);

        // Starts the freeze that keeps the lap time showing its last value and enlarges it for
        // three seconds.
        _remainingTimeToUnfreezeCurrentLapTime = TIME_TO_FREEZE_LAP_TIME;

        // A record counts when none exists yet (zero) or this lap beats it; the coroutine then
        // animates the text toward the new time.
        if (PlayerFastestLapTimeOverall == 0 || PlayerFastestLapTimeOverall > playerCurrentLapTime) {
            _updateHighScoreCoroutineHandle = Timing.RunCoroutine(UpdateHighscore(playerCurrentLapTime));
        }

        // Shows the lap now being driven, capped at the total; with 3 total laps, completing lap 3
        // shows 3/3 rather than 4/3.
        CurrentLapText.text = $"<color=#ffff00ff>{Mathf.Min(completedLap + 1, IRDSStatistics.totalLaps)}</color>/{IRDSStatistics.totalLaps}";
        
        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.HotLaps) {
            // Lap 1 has no earlier session best to compare with, so the delta is shown only from
            // lap 2 on.
            if (completedLap > 1) {
                var lapTimeDelta = 0f;
                
                // Display a "[+=-]#.##s" value (the 2nd and subsequent laps)
                lapTimeDelta = playerCurrentLapTime - _playerFastestLapTimeThisSession;

                // Only positive values get a sign; a faster lap already carries a minus. A best of
                // 62.5 and a lap of 61.8, for example, give "-0.700s" in the faster colour.
                LapTimeDeltaText.text = $"{(lapTimeDelta > 0 ? "+" : string.Empty)}{lapTimeDelta:0.000}s";
                LapTimeDeltaText.color = lapTimeDelta > 0
                    ? SlowerLapTimeTextColor
                    : FasterLapTimeTextColor;
            }

            // Runs after the session best is compared but before it is updated below.
            UpdateLatestHotLapsVisuals();
        } else {
            if (playerPosition == 1) {
                // Occupies first place
                _lapDeltaTimeTimer = 0;
                // Restarting the timer at zero makes the leader's delta text count the time since
                // the leader crossed the line.
                ShouldUpdateLapDeltaTime = true;
                LapTimeDeltaText.color = FasterLapTimeTextColor;
            } else {
                // Behind first place
                ShouldUpdateLapDeltaTime = false;
                var lapTimeDifference = 0f;

                var firstPlaceAI = FSGSingleton<IRDSManagerFSGAssistant>.Instance.GetPlayerAtPosition(1);
                // Elapsed race time of the leader up to the same lap number, so the difference is
                // the player's gap at the line.
                var firstPlaceTimeElapsedUntilCurrentLap = firstPlaceAI.GetTimeUntilLap(completedLap);

                lapTimeDifference = playerTotalSessionRaceTime - firstPlaceTimeElapsedUntilCurrentLap;

                LapTimeDeltaText.text = $"+{RaceHelpers.FormatTime(lapTimeDifference)}";
                LapTimeDeltaText.color = SlowerLapTimeTextColor;
            }
        }

        // Updated only after the delta above, so the hot-laps delta compares the lap with the best
        // of earlier laps, not with itself.
        if (_playerFastestLapTimeThisSession == 0 || _playerFastestLapTimeThisSession > playerCurrentLapTime) {
            _playerFastestLapTimeThisSession = playerCurrentLapTime;
        }
    }
    
    /// <summary>
    /// Add a new instance of a TrackerUI to the Trackers area
    /// </summary>
    /// <param name="trackedCar"></param>
    public void AddTracker(AIAPI trackedCar) {
        TrackerManagerInstance.AddTracker(trackedCar);
    }

    /// <summary>
    /// Hide the entire countdown image (once it's finished, or the player skips it)
    /// </summary>
    public void HideCountdown() {
        CountdownImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// A negative index skips the image; the first index plays the start sound; the last index
    /// hands control to the player.
    /// </summary>
    public void UpdateCountdownValue(int spriteIndex) {
        if (spriteIndex == 0) {
            // Check if this is the first sprite;if so, play START audio (One SHot)
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.startRace321, null);
        }
        
        if (spriteIndex < 0) {
            // Allow for -1 sprite index so only player API sets control magnitude
        } else {
            _elapsedTimeAnimatingCountdown = 0;
            CountdownImage.gameObject.SetActive(true);
            // Throws if spriteIndex is at or past the sprite array's length, so callers must stay
            // within the sprites.
            CountdownImage.sprite = CountdownSprites[spriteIndex];
            CountdownImage.transform.localScale = new Vector2(COUNTDOWN_DIGIT_MIN_SCALE, COUNTDOWN_DIGIT_MIN_SCALE);
        }

        if (spriteIndex == CountdownSprites.Length - 1) {
            // Last sprite - unlock game controls
            FSGSingleton<PlayerAPI>.Instance.SetPreferredControls();
        }
    }

    /// <summary>
    /// Called when the player presses the visor button to clean the visor
    /// </summary>
    private void OnVisorButtonClick() {
        // The returned count of uses left decides below whether the button stays usable.
        var remainingVisorUses = FSGSingleton<PlayerAPI>.Instance.DirtScriptInstance.TryCleanScreen();
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.tearoff, null);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.PressCleanVisorButton, null);

        // Disabling the button also turns off the Space shortcut in Update.
        if (remainingVisorUses <= 0) {
            VisorButton.interactable = false;
        }
    }

    /// <summary>
    /// Called when the player presses the camera button to change the camera
    /// </summary>
    private void OnCameraButtonClick() {
        var location = FSGSingleton<TrackManager>.Instance.IRDSCarCameraInstance.changeView();
        // Enum.Parse throws if the object's name is not a member of CarCameraTypes, so view object
        // names must match the enum exactly.
        var type = (GameConstants.CarCameraTypes)System.Enum.Parse(typeof(GameConstants.CarCameraTypes), location.name);
        FSGSingleton<PlayerPreferencesManager>.Instance.SetCameraLocation(type);
        // Shadows are set again after the view change so they follow the newly saved camera
        // location.
        FSGSingleton<PlayerAPI>.Instance.SetCarShadowsState();
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, null);
    }

    private void OnPauseButtonClick() {
        // The pause flag is set before the options screen is shown.
        FSGSingleton<ApplicationManager>.Instance.IsPaused = true;
        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.RaceOptionsScreen);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, null);
    }

    /// <summary>
    /// Show the UI based on the status of the player instance located in FSGSingleton
    /// </summary>
    private void SetupVisuals() {
        VisorButton.gameObject.SetActive(true);
        // Without a player instance the button defaults to interactable; Update later only
        // refreshes the count text, not this state.
        VisorButton.interactable = FSGSingleton<PlayerAPI>.Instance == null ? true : FSGSingleton<PlayerAPI>.Instance.DirtScriptInstance.CanVisorClean;
        
        LapTimeDeltaText.text = string.Empty;
        RecordLapTimeText.text = PlayerFastestLapTimeOverall == 0
            ? EMPTY_DRIVER_NAME
            : RaceHelpers.FormatTime(PlayerFastestLapTimeOverall);
        CurrentLapTimeText.text = RaceHelpers.FormatTime(0);
        UpdateLapPosition();
    }

    private void UpdateLapPosition() {
        // Before a car exists the lap is treated as 1; the clamp keeps the shown lap within 1 and
        // the total lap count.
        var currentLap = IRDSStatistics.CurrentCar == null ? 1: IRDSStatistics.CurrentCar.GetLap();
        currentLap = Mathf.Clamp(currentLap, 1, IRDSStatistics.totalLaps);

        CurrentLapText.text = $"<color=#ffff00ff>{currentLap}</color>/{FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastLapsCount}";
    }
    
    private void SetInitPositionVisuals() {
        // Every card starts hidden; only the cards filled below are set up again.
        foreach (var element in InGamePositionElements) {
            element.gameObject.SetActive(false);
        }

        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.HotLaps) {
            CurrentPositionText.text = $"-/-";
            return;
        }

        var isMultiplayer = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer;
        
        // Add player count + 1 because we also want to count the player instance
        var playerCount = Mathf.Max(FSGSingleton<IRDSManagerFSGAssistant>.Instance.OtherPlayers.Count + 1, PhotonNetwork.playerList.Length);
        // Use 6 cards if iphone X
        var cardsMax = FSGSingleton<ApplicationManager>.Instance.IsIphoneX
            ? 6
            : InGamePositionElements.Length;
        // The number of cards filled is the smaller of the racer count and the cards available.
        var activeEntries = Mathf.Min(playerCount, cardsMax);

        // Before any position data exists, the starting grid slot, made 1-based, is shown as the
        // player's position.
        var currentPositionIndex = FSGSingleton<ApplicationManager>.Instance.IRDSLoader.gridPosNumber + 1;
        CurrentPositionText.text = isMultiplayer
            ? $"-"
            : $"<color=#ffff00ff>{currentPositionIndex}</color>/{Mathf.Max(currentPositionIndex, playerCount)}";

        // With fewer than 8 racers every card shows grid slots in order; with 8 or more, the first
        // three cards show the front of the grid and the rest show the last slots, so 10 racers on
        // 8 cards show 1st–3rd then 6th–10th.
        var activeCardsCountMax = playerCount < 8 ? playerCount : 3;

        for (var i = 0; i < activeEntries; i++) {
            if (i < activeCardsCountMax) {
                var driverName = isMultiplayer ? EMPTY_DRIVER_NAME : RaceHelpers.GetDriverOnGridPos(i);
                InGamePositionElements[i].SetValues(i + 1, driverName);
            } else {
                // Maps card i to grid slot counted from the end, e.g. 10 racers with 8 cards puts
                // card 3 on slot 5, shown as 6th.
                var gridPos = playerCount - (activeEntries - i);
                var driverName = isMultiplayer ? EMPTY_DRIVER_NAME : RaceHelpers.GetDriverOnGridPos(gridPos);
                InGamePositionElements[i].SetValues(gridPos + 1, driverName);

            }
        }
    }

    private void UpdateLatestHotLapsVisuals() {
        // Cards are filled with lap number and formatted time for up to the three most recent
        // laps.
        var latestHotLaps = FSGSingleton<PlayerAPI>.Instance.GetLastLaps(3);
        for (var i = 0; i < latestHotLaps.Count(); i++) {
            var lapData = latestHotLaps.ElementAt(i);
            InGamePositionElements[i].SetValues(lapData.Key, RaceHelpers.FormatTime(lapData.Value));
        }
    }

    /// <summary>
    /// Used to update the position area, which is visibly on the RHS of the screen
    /// </summary>
    private void UpdatePositionAreaVisuals() {
        var cardsMax = FSGSingleton<ApplicationManager>.Instance.IsIphoneX
            ? 6
            : InGamePositionElements.Length;

        // The subset returned is keyed by zero-based race position.
        var otherRacers = RaceHelpers.GetSubsetOfDriversToDisplay(cardsMax);
        
        var playerFinishPosition = RaceHelpers.GetPlayerFinishPosition(FSGSingleton<TrackManager>.Instance.IRDSStatisticsInstance.GetAllDriversList());
        // Positions are 1-based here; the total counts the other racers plus the player.
        CurrentPositionText.text = $"<color=#ffff00ff>{playerFinishPosition + 1}</color>/{FSGSingleton<IRDSManagerFSGAssistant>.Instance.OtherPlayers.Count + 1}";

        for (var i = 0; i < otherRacers.Count; i++) {
            var position = otherRacers.ElementAt(i).Key;

            // The player's own row shows the name from preferences rather than the car's driver
            // name.
            if (position == playerFinishPosition) {
                // The pre-increment turns the zero-based position into the 1-based number shown on
                // the card.
                InGamePositionElements[i].SetValues(++position, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName);
            } else {
                var playerName = otherRacers.ElementAt(i).Value.GetDriverName();
                // If driver data exists for the name, its real name is shown; otherwise the name
                // is shown as returned.
                var driverData = GameConstants.GetDriverData(playerName);
                if (driverData != null) {
                    playerName = driverData.RealName;
                }
                InGamePositionElements[i].SetValues(++position, playerName);
            }
        }

        // Cards beyond the racers returned are hidden, for example when fewer racers remain than
        // there are cards.
        if (InGamePositionElements.Length > otherRacers.Count) {
            // Make sure to hide the elements that aren't used because there aren't enough players
            for (var i = otherRacers.Count; i < InGamePositionElements.Length; i++) {
                InGamePositionElements[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Update the highscore visual with text churn
    /// </summary>
    /// <param name="newHighScore"></param>
    /// <returns></returns>
    private IEnumerator<float> UpdateHighscore(float newHighScore) {
        float elapsedTime = 0;
        float TIME_DELTA = 0.01f;
        float animationTime = 0.75f;
        // The text is enlarged for the whole animation and returned to size 12 at the end.
        RecordLapTimeText.fontSize = 14;
        
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.statsupdate, null);
        
        yield return Timing.WaitForSeconds(animationTime);
        
        // With no earlier record there is nothing to count down from, so the new time is written
        // straight away.
        if (PlayerFastestLapTimeOverall > 0) {
            while (elapsedTime < animationTime) {
                elapsedTime += TIME_DELTA;
                // Lerping from the current value with a growing fraction makes the shown time
                // approach the new record quickly and reach it exactly at the end, over about 75
                // steps of 0.01 s.
                PlayerFastestLapTimeOverall = Mathf.Lerp(PlayerFastestLapTimeOverall, newHighScore, elapsedTime / animationTime);

                RecordLapTimeText.text = RaceHelpers.FormatTime(PlayerFastestLapTimeOverall);

                yield return Timing.WaitForSeconds(TIME_DELTA);
            }    
        }

        PlayerFastestLapTimeOverall = newHighScore;
        RecordLapTimeText.text = RaceHelpers.FormatTime(newHighScore);
        yield return Timing.WaitForSeconds(animationTime * 2);

        RecordLapTimeText.fontSize = 12;
    }
}
