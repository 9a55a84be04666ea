/*
 * Runs the end-of-race screen and picks one of three layouts from the last race mode saved in
 * player preferences each time Show(true) is called. Hot-laps and single-player results are
 * revealed one row at a time by MEC coroutines, with the personal-best text and the restart button
 * appearing last. Multiplayer rows are rebuilt about once a second from Update, using a dictionary
 * of finished players keyed by nickname and a list of nicknames that left before finishing. Both
 * collections are created when a room is joined, so the multiplayer methods need a joined room
 * first. Once every player in the room counts as finished, the restart vote is opened and the
 * shared restart timer is started.
 */
using MovementEffects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Photon;
using FSG.Util;
using FSG.Log;

public class EndOfGameUI : UIScreen
{
    [Header("Hot laps")]
    public GameObject HotLapsEndOfRaceBgGo;
    public HotLapsResultElement[] HotLapsResultElements;
    /// <summary>
    /// Handle of the running hot-laps reveal, kept so Show(false) can stop it partway through.
    /// </summary>
    CoroutineHandle _setHotLapsResultsRoutine;

    [Header("Single player")]
    public GameObject SinglePlayerEndOfRaceBgGo;
    public SinglePlayerResultElement[] SinglePlayerResultElements;
    public Sprite DefaultRaceResultBg;
    public Sprite PlayerRaceResultBg;
    /// <summary>
    /// Handle of the running single-player reveal, kept for the same reason as the hot-laps one.
    /// </summary>
    CoroutineHandle _setSinglePlayerResultsRoutine;

    [Header("Multi player")]
    public Color MPPlayerNameColor;
    public Color MPDefaultNameColor;
    public Sprite MPPlayerRaceResultBg;
    public Sprite MPDefaultRaceResultBg;
    public Color MPPlayerNameOutlineColor;
    public Color MPDefaultNameOutlineColor;
    public GameObject MultiPlayerEndOfRaceBgGo;
    public MultiPlayerResultElement[] MultiPlayerResultElements;

    [Header("Multi player - Warning screen")]
    public GameObject NotEnoughPlayersGo;
    public Button NotEnoughPlayersBgButton;
    public Button NotEnoughPlayersCloseButton;

    /// <summary>
    /// Seconds this screen has been showing; after TIME_BEFORE_SHOWING_RESULTS (3 s) the main
    /// background button is turned on. It is reset to zero on hide.
    /// </summary>
    float _elapsedTimeShowing;
    /// <summary>
    /// Makes sure the restart countdown starts at most once per showing; ClearMultiPlayerResults
    /// sets it back to false.
    /// </summary>
    bool _isRestartTimerRunning = false;
    /// <summary>
    /// Builds up frame time so the multiplayer rows are rebuilt about once per second and not every
    /// frame.
    /// </summary>
    float _elapsedTimeSinceLastMPRefresh;
    const float TIME_BEFORE_SHOWING_RESULTS = 3f;

    /// <summary>
    /// Nicknames of players who left the room before finishing; they are listed last and marked
    /// DNF. ClearMultiPlayerResults does not empty this list; only joining a room or
    /// ClearDidNotFinishResults replaces it.
    /// </summary>
    List<string> _mpDidNotFinishPlayerNames;
    /// <summary>
    /// Finished players keyed by nickname. RefreshMultiplayerUI numbers their rows in the order
    /// this dictionary enumerates its entries.
    /// </summary>
    Dictionary<string, MPEndOfRacePlayerStatus> _mpFinishedPlayers;

    [Header("Common elements")]
    public Text TrackName;
    public Image TrackImage;
    public Button CloseGameButton;
    public Button RestartGameButton;
    public Text RestartGameButtonText;
    public Text RHSBestLapTimeEverText;

    void Awake()
    {
        this.CheckReferenceSet(HotLapsEndOfRaceBgGo);
        this.CheckReferenceSet(HotLapsResultElements);
        this.CheckReferenceSet(DefaultRaceResultBg);
        this.CheckReferenceSet(PlayerRaceResultBg);
        this.CheckReferenceSet(SinglePlayerEndOfRaceBgGo);
        this.CheckReferenceSet(SinglePlayerResultElements);
        this.CheckReferenceSet(TrackName);
        this.CheckReferenceSet(TrackImage);
        this.CheckReferenceSet(CloseGameButton);
        this.CheckReferenceSet(RestartGameButton);
        this.CheckReferenceSet(RestartGameButtonText);
        this.CheckReferenceSet(RHSBestLapTimeEverText);

        this.CheckReferenceSet(NotEnoughPlayersGo);
        this.CheckReferenceSet(NotEnoughPlayersBgButton);
        this.CheckReferenceSet(NotEnoughPlayersCloseButton);
    }

    void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so room events and clicks
        // are handled only while this object is enabled.
        PhotonManager.OnJoinedRoomEvent += OnJoinedRoomEvent;
        CloseGameButton.onClick.AddListener(OnCloseButtonPressed);
        RestartGameButton.onClick.AddListener(OnRestartButtonPressed);

        PhotonManager.OnOtherPlayerLeftEvent += OnOtherPlayerLeftRoom;

        NotEnoughPlayersBgButton.onClick.AddListener(OnNotEnoughPlayersCloseButtonClick);
        NotEnoughPlayersCloseButton.onClick.AddListener(OnNotEnoughPlayersCloseButtonClick);
    }

    void Update()
    {
        if (IsShowing)
        {
            _elapsedTimeShowing += Time.deltaTime;
            // At 60 fps this becomes true after about 180 frames, and stays true until Show(false)
            // sets the counter back to zero.
            if (_elapsedTimeShowing > TIME_BEFORE_SHOWING_RESULTS)
            {
                MainBackgroundButton.gameObject.SetActive(true);
            }

            if (MultiPlayerEndOfRaceBgGo.activeSelf)
            {
                _elapsedTimeSinceLastMPRefresh += Time.deltaTime;
                // Setting the counter back to zero, instead of subtracting 1, throws away any
                // part-second left over. At 60 fps a refresh therefore comes roughly every 60
                // frames.
                if (_elapsedTimeSinceLastMPRefresh >= 1f)
                {
                    RefreshMultiplayerUI();
                    _elapsedTimeSinceLastMPRefresh = 0f;
                }
            }
        }
    }

    void OnDisable()
    {
        PhotonManager.OnJoinedRoomEvent -= OnJoinedRoomEvent;
        CloseGameButton.onClick.RemoveListener(OnCloseButtonPressed);

        PhotonManager.OnOtherPlayerLeftEvent -= OnOtherPlayerLeftRoom;

        RestartGameButton.onClick.RemoveListener(OnRestartButtonPressed);

        NotEnoughPlayersBgButton.onClick.RemoveListener(OnNotEnoughPlayersCloseButtonClick);
        NotEnoughPlayersCloseButton.onClick.RemoveListener(OnNotEnoughPlayersCloseButtonClick);
    }

    public void Show(bool state)
    {
        // Calls with the current state are ignored, so the analytics event and the sound fade
        // happen only once per showing.
        if (IsShowing == state)
            return;

        IsShowing = state;

        if (IsShowing)
        {
            RefreshVisuals();
            // Both of these run after RefreshVisuals, which by then has started the results reveal
            // for the current mode.
            FSGSingleton<AnalyticsManager>.Instance.SendEndOfRaceEvent();
            FSGSingleton<AudioManager>.Instance.FadeVehicleSounds(true);
        }
        else
        {
            // Stops the staggered reveal coroutines so they don't keep activating elements after
            // the screen is hidden; the two they show last are shown again here, as the multiplayer
            // layout never shows them itself.
            if (_setHotLapsResultsRoutine != null)
                Timing.KillCoroutines(_setHotLapsResultsRoutine);

            if (_setSinglePlayerResultsRoutine != null)
                Timing.KillCoroutines(_setSinglePlayerResultsRoutine);

            RestartGameButton.gameObject.SetActive(true);
            RHSBestLapTimeEverText.gameObject.SetActive(true);

            // Because the timer is reset and the background button is hidden, the next showing
            // waits a full 3 s again before enabling the button.
            _elapsedTimeShowing = 0f;
            ClearMultiPlayerResults();
            MainBackgroundButton.gameObject.SetActive(false);
        }
    }

    public void ShowNotEnoughPlayers(bool state)
    {
        NotEnoughPlayersGo.gameObject.SetActive(state);
    }

    public void AddMultiplayerRaceResult(PhotonPlayer player)
    {
        // A second report for the same nickname is ignored, so a player keeps the place of their
        // first report.
        if (_mpFinishedPlayers.ContainsKey(player.NickName))
            return;

        var playerStatus = new MPEndOfRacePlayerStatus();
        playerStatus.CurrentPlayerStatus = MultiPlayerResultElement.CurrentPlayerStatus.Finished;
        // The lap time comes from the player's "BLT" custom property and is cast to float. If the
        // property is missing, FastestLapTime keeps whatever a new MPEndOfRacePlayerStatus holds.
        if (player.AllProperties.ContainsKey("BLT"))
        {
            playerStatus.FastestLapTime = (float)player.AllProperties["BLT"];
            FSGDebug.LogFormat("Registering fastest lap time for {0}: {1}", player.NickName, playerStatus.FastestLapTime);
        }
        else
        {
            FSGDebug.LogErrorFormat("No fastest lap time registered for {0}", player.NickName);
        }

        _mpFinishedPlayers.Add(player.NickName, playerStatus);
    }

    public void StartRestartTimerAndAllowVoteIfAllPlayersFinishedRace()
    {
        int countOfPlayersFinishedRace = 0;
        // Only entries marked Finished are counted; FinishedButLeft entries are not.
        foreach (var player in _mpFinishedPlayers)
        {
            if (player.Value.CurrentPlayerStatus == MultiPlayerResultElement.CurrentPlayerStatus.Finished)
                countOfPlayersFinishedRace++;
        }

        // The count is compared with the players now in the room. For example, with 3 players who
        // have all finished, 3 >= 3 opens the vote. If one of them then leaves, that entry becomes
        // FinishedButLeft and the room drops to 2, so the remaining 2 Finished entries still meet
        // 2 >= 2.
        if (IsShowing && !_isRestartTimerRunning && countOfPlayersFinishedRace >= PhotonNetwork.playerList.Length)
        {
            SetRestartButtonState(true);
            _isRestartTimerRunning = true;
            FSGPunSingleton<PhotonManager>.Instance.StartRestartTimer();
        }
    }

    void RefreshMultiplayerUI()
    {
        if (_isRestartTimerRunning)
        {
            // The interactable state is left as it is; only the label changes, showing the restart
            // time left while the timer runs.
            SetRestartButtonState(RestartGameButton.interactable,
            string.Format("VOTE RESTART - {0}s", FSGPunSingleton<PhotonManager>.Instance.RemainingTimeToRestart));
        }
        else
            SetRestartButtonState(RestartGameButton.interactable, string.Format("VOTE RESTART"));

        // Rows are filled in three passes that share one index: finished players first, then
        // drivers still racing, then DNF names. For example, 2 finished, 1 racing and 1 who left
        // give rows 1–2 finished, row 3 racing and row 4 DNF. The total must fit in
        // MultiPlayerResultElements.
        int racePosition = 0;
        foreach (var player in _mpFinishedPlayers)
        {
            MultiPlayerResultElements[racePosition].SetValues(racePosition + 1, player.Key, player.Value);
            racePosition++;
        }

        var raceDrivers = FSGSingleton<TrackManager>.Instance.IRDSStatisticsInstance.GetAllDriversList();
        foreach (var driver in raceDrivers)
        {
            string driverName = driver.GetDriverName();

            // Race drivers are matched to players by name, so a driver's name has to equal the
            // player's nickname, or that player gets a second row as still racing.
            if (_mpFinishedPlayers.ContainsKey(driverName) || _mpDidNotFinishPlayerNames.Contains(driverName))
                continue;

            var playerStatus = new MPEndOfRacePlayerStatus();
            playerStatus.CurrentPlayerStatus = MultiPlayerResultElement.CurrentPlayerStatus.InRace;

            MultiPlayerResultElements[racePosition].SetValues(racePosition + 1, driver.GetDriverName(), playerStatus);
            racePosition++;
        }

        foreach (string playerName in _mpDidNotFinishPlayerNames)
        {
            var playerStatus = new MPEndOfRacePlayerStatus();
            playerStatus.CurrentPlayerStatus = MultiPlayerResultElement.CurrentPlayerStatus.DidNotFinish;

            MultiPlayerResultElements[racePosition].SetValues(racePosition + 1, playerName, playerStatus);
            racePosition++;
        }

        // The restart check runs again on every refresh, so the countdown starts as soon as the
        // last player's result is in.
        StartRestartTimerAndAllowVoteIfAllPlayersFinishedRace();
    }

    public void SetRestartButtonState(bool interectableState, string restartText = "")
    {
        RestartGameButton.interactable = interectableState;

        // A null or empty text leaves the label as it is, so callers can change only whether the
        // button can be clicked.
        if (!string.IsNullOrEmpty(restartText))
        {
            RestartGameButtonText.text = string.Format(restartText);
        }
    }

    public void ClearDidNotFinishResults()
    {
        // A new list replaces the old one; it is not cleared in place.
        _mpDidNotFinishPlayerNames = new List<string>();
    }

    void OnRestartButtonPressed()
    {
        // The button is disabled first, so repeated clicks cannot send more than one vote or
        // restart.
        SetRestartButtonState(false);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);

        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer)
        {
            // In multiplayer the local race is taken apart before the vote is registered: other
            // players' cars are removed, the camera target is cleared, the player's car is removed
            // and the tracker is cleaned up.
            IRDSCarControllerAI playerCar = IRDSStatistics.CurrentCar;

            // Assistant Others Players Clear
            foreach (var otherPlayer in FSGSingleton<IRDSManagerFSGAssistant>.Instance.OtherPlayers)
            {
                IRDSPlaceCars.instance.RemoveCar(otherPlayer.CarControllerAiInstance, false);
            }

            //camera change
            FSGSingleton<TrackManager>.Instance.IRDSCarCameraInstance.target = null;

            //Player Car Clear
            IRDSPlaceCars.instance.RemoveCar(playerCar, false);

            FSGSingleton<UIManager>.Instance.InGameScreenUIInstance.TrackerManagerInstance.Cleanup();

            FSGPunSingleton<PhotonManager>.Instance.RegisterMeToRestart();
        }
        else
        {
            // Outside multiplayer there is no vote, so the game restarts right away.
            FSGSingleton<ApplicationManager>.Instance.RestartGame();
        }
    }

    void OnCloseButtonPressed()
    {
        // ExitRace runs before the room is left; the Photon room is left only in multiplayer mode.
        FSGSingleton<ApplicationManager>.Instance.ExitRace(false, false, true);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer)
        {
            FSGPunSingleton<PhotonManager>.Instance.LeaveRoom();
        }
    }

    void OnJoinedRoomEvent(FSGRaceRoom obj)
    {
        // Each room starts with new collections, so results from an earlier room never carry over.
        ClearDidNotFinishResults();
        _mpFinishedPlayers = new Dictionary<string, MPEndOfRacePlayerStatus>();
    }

    void OnOtherPlayerLeftRoom(PhotonPlayer otherPlayer)
    {
        // A player who had finished keeps their row but is marked FinishedButLeft, so they no
        // longer count as finished. A player who had not finished is added to the DNF list.
        if (_mpFinishedPlayers.ContainsKey(otherPlayer.NickName))
        {
            _mpFinishedPlayers[otherPlayer.NickName].CurrentPlayerStatus = MultiPlayerResultElement.CurrentPlayerStatus.FinishedButLeft;
            FSGDebug.LogWarningFormat("Player {0} left the room AFTER finishing race so checking if we should start timer", otherPlayer.NickName);
        }
        else
        {
            _mpDidNotFinishPlayerNames.Add(otherPlayer.NickName);
            FSGDebug.LogWarningFormat("Player {0} left the room BEFORE finishing race so checking if we should start timer", otherPlayer.NickName);
        }

        // The room is now smaller, so the restart condition may have become true.
        StartRestartTimerAndAllowVoteIfAllPlayersFinishedRace();
    }

    void RefreshVisuals()
    {
        // Exactly one of the three layout objects is turned on. For an unsupported mode only an
        // error is logged, and the layouts stay as they were.
        switch (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode)
        {
            case GameConstants.RaceType.HotLaps:
                HotLapsEndOfRaceBgGo.SetActive(true);
                SetRestartButtonState(true, "RESTART");
                MultiPlayerEndOfRaceBgGo.SetActive(false);
                SinglePlayerEndOfRaceBgGo.SetActive(false);

                _setHotLapsResultsRoutine = Timing.RunCoroutine(SetHotLapsResults());
                break;
            case GameConstants.RaceType.SinglePlayer:
                HotLapsEndOfRaceBgGo.SetActive(false);
                SetRestartButtonState(true, "RESTART");
                SinglePlayerEndOfRaceBgGo.SetActive(true);
                MultiPlayerEndOfRaceBgGo.SetActive(false);

                _setSinglePlayerResultsRoutine = Timing.RunCoroutine(SetSinglePlayerResults());
                break;
            case GameConstants.RaceType.MultiPlayer:
                HotLapsEndOfRaceBgGo.SetActive(false);
                MultiPlayerEndOfRaceBgGo.SetActive(true);
                SinglePlayerEndOfRaceBgGo.SetActive(false);
                // In multiplayer the button starts disabled with "VOTE RESTART" and is enabled
                // only once every player has finished.
                SetRestartButtonState(false, "VOTE RESTART");

                FSGPunSingleton<PhotonManager>.Instance.SendEndOfGameMessageRPC();
                break;
            default:
                FSGDebug.LogErrorFormat("Race mode: {0} is not yet supported.",
                FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode.ToString());
                break;
        }

        // Track name, track image and personal best are set for every mode from the same
        // personal-best data.
        var personalBestTimeData = FSGSingleton<PlayerStatisticsManager>.Instance.GetDetailsFor();
        RHSBestLapTimeEverText.text = string.Format("Personal Best: {0}", RaceHelpers.FormatTime(personalBestTimeData.BestTime));
        TrackImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForTrack(personalBestTimeData.Track, UIManager.TrackIconType.Big);
        TrackName.text = personalBestTimeData.Track.Description();
    }

    IEnumerator<float> SetHotLapsResults()
    {
        // The button and the personal-best text are hidden so that they appear only after the
        // rows.
        RestartGameButton.gameObject.SetActive(false);
        RHSBestLapTimeEverText.gameObject.SetActive(false);

        var sortedLapTimes = FSGSingleton<PlayerAPI>.Instance.SortedLapTimes;

        foreach (var hotLapsResultElement in HotLapsResultElements)
        {
            hotLapsResultElement.gameObject.SetActive(false);
        }

        // Each lap is shown 0.45 s apart, with its key as the lap index. Laps beyond the number of
        // elements are not shown. For example, 5 laps with 4 elements show rows 1–4 over 1.8 s,
        // the personal best at 2.05 s and the button at 2.8 s.
        int currentResult = 0;
        foreach (var currentLapTime in sortedLapTimes)
        {
            HotLapsResultElements[currentResult].LapIndexText.text = string.Format("{0}", currentLapTime.Key);
            HotLapsResultElements[currentResult].LapTimeText.text = RaceHelpers.FormatTime(currentLapTime.Value);
            HotLapsResultElements[currentResult].gameObject.SetActive(true);

            yield return Timing.WaitForSeconds(0.45f);

            currentResult++;
            // This check comes after the wait, so the last row shown still gets its full 0.45 s.
            if (currentResult >= HotLapsResultElements.Length)
                break;
        }

        yield return Timing.WaitForSeconds(0.25f);

        RHSBestLapTimeEverText.gameObject.SetActive(true);

        yield return Timing.WaitForSeconds(0.75f);
        RestartGameButton.gameObject.SetActive(true);
    }

    IEnumerator<float> SetSinglePlayerResults()
    {
        // Turn off all before UI starts
        TurnOffAllSinglePlayerResultElements();
        RestartGameButton.gameObject.SetActive(false);
        RHSBestLapTimeEverText.gameObject.SetActive(false);

        // The code treats the order of this list as the finishing order.
        var raceDrivers = FSGSingleton<TrackManager>.Instance.IRDSStatisticsInstance.GetAllDriversList();

        // Only as many rows as there are both elements and drivers are shown.
        int countOfResultsToShow = Mathf.Min(SinglePlayerResultElements.Length, raceDrivers.Count);
        int playerFinishPosition = GetPlayerFinishPosition(raceDrivers);
        // If the player finished beyond the visible rows, their row is moved onto the last visible
        // row. For example, with 6 elements, 8 drivers and the player 8th (index 7), the row index
        // is min(7, 5) = 5. Row 6 then shows the player with position 8, and the AI driver at
        // index 5 is not shown.
        int playerUIPosition = Mathf.Min(playerFinishPosition, countOfResultsToShow - 1);

        FSGDebug.LogWarningFormat("SetSinglePlayerResults Real player Pos: {0}. Player will be placed in {1}. Count of AI is {2} ",
            playerFinishPosition, playerUIPosition, countOfResultsToShow);

        for (int racePosition = 0; racePosition < countOfResultsToShow; racePosition++)
        {
            // The player's row uses the player name from preferences and the player background.
            // Other rows look up each driver's real name through GameConstants.
            if (playerUIPosition == racePosition)
                SinglePlayerResultElements[racePosition].SetValues(PlayerRaceResultBg, playerFinishPosition + 1, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName, raceDrivers[playerFinishPosition].fastestLapTime);
            else
                SinglePlayerResultElements[racePosition].SetValues(DefaultRaceResultBg, racePosition + 1, GameConstants.GetDriverData(raceDrivers[racePosition].GetDriverName()).RealName, raceDrivers[racePosition].fastestLapTime);

            yield return Timing.WaitForSeconds(0.45f);
        }

        yield return Timing.WaitForSeconds(0.25f);
        RHSBestLapTimeEverText.gameObject.SetActive(true);

        yield return Timing.WaitForSeconds(0.75f);
        RestartGameButton.gameObject.SetActive(true);
    }

    int GetPlayerFinishPosition(List<IRDSCarControllerAI> raceDrivers)
    {
        // The player's car is the first driver whose GameObject has a PlayerAPI component. Its
        // index in the list is used as the finishing position.
        for (int i = 0; i < raceDrivers.Count; i++)
        {
            var driver = raceDrivers[i];
            if (driver.gameObject.GetComponent<PlayerAPI>() != null)
                return i;
        }

        FSGDebug.LogError("Player not found in list.");
        // If no player is found, the last index is returned, which is -1 for an empty list. In
        // that case SetSinglePlayerResults shows no rows.
        return raceDrivers.Count - 1;
    }

    void TurnOffAllSinglePlayerResultElements()
    {
        foreach (var singlePlayerResult in SinglePlayerResultElements)
        {
            singlePlayerResult.gameObject.SetActive(false);
        }
    }

    void ClearMultiPlayerResults()
    {
        // The dictionary is null until a room has been joined, so it is cleared only when it
        // exists.
        if (_mpFinishedPlayers != null)
            _mpFinishedPlayers.Clear();

        // Clearing the flag lets the restart countdown start again on the next showing.
        _isRestartTimerRunning = false;
        ShowNotEnoughPlayers(false);
        // Hiding every row means rows from the last race stay hidden until RefreshMultiplayerUI
        // fills them again.
        foreach (var multiPlayerResult in MultiPlayerResultElements)
        {
            multiPlayerResult.gameObject.SetActive(false);
        }
    }

    void OnNotEnoughPlayersCloseButtonClick()
    {
        ShowNotEnoughPlayers(false);
    }
}
