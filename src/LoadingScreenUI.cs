/*
 * Runs the loading screen. Update fills a timed progress bar, and once the bar is full and the
 * scene load has reached 0.9, it either activates the scene at once in single player or publishes
 * this client as Loaded through the Photon "LR" player property. In multiplayer, a per-player row
 * list is refreshed once a second and moves through three steps in order. When every remaining
 * player has loaded, the scene is activated; the master client then sends the spawn-car RPC once
 * all have activated, and the start-race RPC once all have spawned. Players that stay behind too
 * long are dropped from the counts.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using FSG.Log;
using FSG.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreenUI : UIScreen
{
    public Text LoadingTipText;
    public Image TrackIconImage;
    public Image ProgressFillImage;
    public Text LoadingPercentageText;
    public Scrollbar ProgressBarScrollbar;
    public Image ProgressBarLoadingGlowImage;

    public ScrollRect MultiplayerScrollRect;
    public GameObject MultiplayerScrollViewContentParent;
    public LoadingScreenElementHandler MultiplayerHandlerPrefab;


    /// <summary>
    /// Seconds the bar takes to fill; Show picks the single-player or multiplayer value.
    /// </summary>
    private float _timeToLoad = TIME_TO_LOAD_SP;

    private float _elapsedTimeFakeLoading;
    private float _elapsedTimeMPRefresh;
    /// <summary>
    /// Counts refreshes since SetupMultiplayer, not seconds; only SetupMultiplayer resets it.
    /// </summary>
    private int _counterBeforeKickNonReadyPeople;

    /// <summary>
    /// Divides Time.time for the glow. With the 0.4 ping-pong range, the alpha goes from 0.6 to 1.0
    /// and back, each sweep taking 0.6 s.
    /// </summary>
    private const float _glowSpeed = 1.5f;

    private const float TIME_TO_LOAD_SP = 5f;
    private const float TIME_TO_LOAD_MP = 8.5f;

    /// <summary>
    /// At one refresh per second, about 40 seconds pass before every player short of the awaited step is dropped.
    /// </summary>
    private const int ATTEMPTS_BEFORE_MP_KICK = 40;

    private const float MULTIPLAYER_REFRESH_RATE = 1f;
    /// <summary>
    /// Set by SetupMultiplayer. Only the master client clears it, after sending the start-race RPC,
    /// and Update ignores it while the screen is hidden.
    /// </summary>
    private bool _shouldRefreshMPUI;

    private bool _handleOnActivateScene;
    /// <summary>
    /// Write-only. RefreshLoadingScreenMP sets it through UIManager just before activating the
    /// scene, so that the next active-scene change publishes Activated once.
    /// </summary>
    public bool HandleOnActivateScene
    {
        set
        {
            this._handleOnActivateScene = value;
        }
    }

    /// <summary>
    /// Step flags used in order by RefreshLoadingScreenMP: at most one is true at a time, moving
    /// from activating the scene to spawning cars to starting the race.
    /// </summary>
    private bool _isWaitingToActivateScene;
    private bool _isWaitingToSpawnCar;
    private bool _isWaitingToStartRace;

    /// <summary>
    /// The values are ordered so RefreshLoadingScreenMP can compare them with &gt;= and &lt;.
    /// Disconnected is the highest, so ranges capped at Spawned leave it out.
    /// </summary>
    public enum MultiplayerLoadingState
    {
        Connecting = 0, // Only happens in menu.
        Loading = 1, // Client is being loaded at loading screen.
        Loaded = 2, // Client has loaded correctly (should be @ 90% progress).
        Activated = 3, // Client has activated scene (Once scene is correctly activated).
        Spawned = 4, // Player has spawned their car and is waiting for race mode start signal.
        Disconnected = 5 // Only happens in Home Scene (in previous scene).
    }

    /// <summary>
    /// Rows still counted. Rows that are dropped or disconnected move to the second list and stay
    /// in the scene until ClearMultiplayer destroys both lists.
    /// </summary>
    private List<LoadingScreenElementHandler> _MPHandlerInstances = new List<LoadingScreenElementHandler>();
    private List<LoadingScreenElementHandler> _MPDisconnectedHandlers = new List<LoadingScreenElementHandler>();

    //------------------------------------------------------------------------//

    #region unity callbacks

    private void Awake()
    {
        this.CheckReferenceSet(this.LoadingTipText);
        this.CheckReferenceSet(this.TrackIconImage);
        this.CheckReferenceSet(this.ProgressFillImage);
        this.CheckReferenceSet(this.ProgressBarScrollbar);
        this.CheckReferenceSet(this.LoadingPercentageText);
        this.CheckReferenceSet(this.ProgressBarLoadingGlowImage);
        this.CheckReferenceSet(this.MultiplayerScrollRect);
        this.CheckReferenceSet(this.MultiplayerHandlerPrefab);
        this.CheckReferenceSet(this.MultiplayerScrollViewContentParent);
    }

    private void OnEnable()
    {
        SceneManager.activeSceneChanged += this.OnActiveSceneChanged;
    }

    private void Update()
    {
        if (!this.IsShowing)
        {
            return;
        }

        this._elapsedTimeFakeLoading += Time.deltaTime;
        // For example, in multiplayer after 4.25 s the progress is 4.25 / 8.5 = 0.5 and the text
        // reads 50%.
        float progress = Mathf.Clamp01(this._elapsedTimeFakeLoading / this._timeToLoad);
        this.ProgressFillImage.fillAmount = progress;
        this.ProgressBarScrollbar.value = progress - 0.1f;
        this.LoadingPercentageText.text = string.Format("{0:0}%", progress * 100f);


        float alpha = Mathf.PingPong(Time.time / _glowSpeed, 0.4f);
        this.ProgressBarLoadingGlowImage.color = new Color(1f, 1f, 1f, alpha + 0.6f);
        this.ProgressBarLoadingGlowImage.enabled = progress < 1f;

        // If finished faking loading, this will wait until the actuall unity scene finishes loading.
        if (progress == 1f && FSGSingleton<ApplicationManager>.Instance.SceneLoadingRoutine != null
            && FSGSingleton<ApplicationManager>.Instance.SceneLoadingRoutine.progress >= 0.9f)
        {
            // Multiplayer, wait until all other players have loaded the scene.
            if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer)
            {
                // Send to MPHandler that current client has loaded up assets
                MultiplayerLoadingState state = (MultiplayerLoadingState)PhotonNetwork.player.AllProperties["LR"];
                // Only Loading moves to Loaded, so this runs once even though the check above
                // passes every frame after the bar fills, and a later state is never pushed back.
                if (state == MultiplayerLoadingState.Loading)
                {
                    PhotonNetwork.player.SetCustomProperties(new Hashtable() { { "LR", MultiplayerLoadingState.Loaded } });
                }
            }
            else // Single player
            {
                // Activate scene!
                FSGSingleton<ApplicationManager>.Instance.ActivateSceneNow();
            }
        }

        if (this._shouldRefreshMPUI)
        {
            this._elapsedTimeMPRefresh += Time.deltaTime;

            if (this._elapsedTimeMPRefresh >= MULTIPLAYER_REFRESH_RATE)
            {
                this.RefreshLoadingScreenMP();
                // The timer is reset to zero, not reduced by the rate, so any overshoot from the
                // last frame is dropped.
                this._elapsedTimeMPRefresh = 0f;
            }
        }
    }

    private void OnDisable()
    {
        SceneManager.activeSceneChanged -= this.OnActiveSceneChanged;
    }

    #endregion

    //------------------------------------------------------------------------//

    #region public functions

    public void Show(bool state)
    {
        if (this.IsShowing == state)
        {
            return;
        }

        this.IsShowing = state;

        this.MainBackgroundButton.gameObject.SetActive(state);
        // Rows from a previous race are destroyed on both showing and hiding.
        this.ClearMultiplayer();

        if (this.IsShowing)
        {
            this._elapsedTimeFakeLoading = 0f;

            this.LoadingTipText.text = GameConstants.GetRandomLoadingTip();
            this.TrackIconImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForTrack(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.LastPlayedTrack, UIManager.TrackIconType.Transparent);

            bool isMultiplayerRace = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer;
            this._timeToLoad = isMultiplayerRace ? TIME_TO_LOAD_MP : TIME_TO_LOAD_SP;

            this.MultiplayerScrollRect.gameObject.SetActive(isMultiplayerRace);
            if (isMultiplayerRace)
            {
                this.SetupMultiplayer();
            }
        }
    }

    /// <summary>
    /// Acts only when armed through HandleOnActivateScene and then disarms itself, so only the
    /// first scene change after arming publishes Activated.
    /// </summary>
    private void OnActiveSceneChanged(Scene previousScene, Scene newScene)
    {
        // Send to MPHandler that current client has activated scene
        if (this._handleOnActivateScene)
        {
            this._handleOnActivateScene = false;
            PhotonNetwork.player.SetCustomProperties(new Hashtable() { { "LR", MultiplayerLoadingState.Activated } });
        }
    }

    #endregion

    //------------------------------------------------------------------------//

    #region private functions

    private void SetupMultiplayer()
    {
        // Publishing Loading first is what lets Update later move this client to Loaded.
        PhotonNetwork.player.SetCustomProperties(new Hashtable() { { "LR", MultiplayerLoadingState.Loading } });

        // One row per player in the room, with the local player's row moved to the top.
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            LoadingScreenElementHandler item = Instantiate(this.MultiplayerHandlerPrefab, this.MultiplayerScrollViewContentParent.transform);
            item.Setup(PhotonNetwork.playerList[i]);
            if (PhotonNetwork.playerList[i] == PhotonNetwork.player)
            {
                item.transform.SetAsFirstSibling();
            }

            this._MPHandlerInstances.Add(item);
        }

        this._counterBeforeKickNonReadyPeople = 0;
        // Starting the timer at the rate makes the first Update run a refresh at once.
        this._elapsedTimeMPRefresh = MULTIPLAYER_REFRESH_RATE; // Force UI Refresh for Multiplayer
        this._isWaitingToActivateScene = true;
        this._isWaitingToSpawnCar = false;
        this._isWaitingToStartRace = false;
        this._shouldRefreshMPUI = true;
    }

    private void RefreshLoadingScreenMP()
    {
        int loadedCount = 0;
        int activatedCount = 0;
        int spawnedCount = 0;

        // This counts refreshes, not seconds. On reaching ATTEMPTS_BEFORE_MP_KICK, every handler
        // still short of the step being waited for is removed.
        this._counterBeforeKickNonReadyPeople++;

        // Remove Players that aren't ready after X amount of attempts.
        List<LoadingScreenElementHandler> toBeRemovedList = new List<LoadingScreenElementHandler>();
        // The step being awaited sets the bar for dropping: Loaded while waiting to activate,
        // Activated while waiting to spawn, otherwise Spawned.
        MultiplayerLoadingState readyState = this._isWaitingToActivateScene ? MultiplayerLoadingState.Loaded :
            this._isWaitingToSpawnCar ? MultiplayerLoadingState.Activated : MultiplayerLoadingState.Spawned;

        // Refresh MP Handlers
        for (int i = 0; i < this._MPHandlerInstances.Count; i++)
        {
            this._MPHandlerInstances[i].Refresh();

            // A player counts for every step it has reached, so a peer already further on is not missed.
            MultiplayerLoadingState state = this._MPHandlerInstances[i].State;
            // A player counts toward every step it has reached: Spawned adds to all three counts,
            // Loaded only to the first, and Loading or Disconnected to none.
            loadedCount += state >= MultiplayerLoadingState.Loaded && state <= MultiplayerLoadingState.Spawned ? 1 : 0;
            activatedCount += state >= MultiplayerLoadingState.Activated && state <= MultiplayerLoadingState.Spawned ? 1 : 0;
            spawnedCount += state == MultiplayerLoadingState.Spawned ? 1 : 0;

            // The counter is not reset after reaching 40, so from then on each refresh drops any
            // row still below the awaited step, as well as rows reported Disconnected.
            if (this._MPHandlerInstances[i].State == MultiplayerLoadingState.Disconnected ||
                (this._counterBeforeKickNonReadyPeople >= ATTEMPTS_BEFORE_MP_KICK && state < readyState))
            {
                toBeRemovedList.Add(this._MPHandlerInstances[i]);
            }
        }

        // Remove Disconnected Players
        for (int i = 0; i < toBeRemovedList.Count; i++)
        {
            // The counts above exclude the dropped players, so they are compared with the
            // shortened list. For example, four rows with one disconnected and three Loaded give
            // loadedCount 3, which equals the three rows left.
            LoadingScreenElementHandler handler = toBeRemovedList[i];
            this._MPHandlerInstances.Remove(handler);
            this._MPDisconnectedHandlers.Add(handler);
        }

        // If every row has been dropped, 0 equals 0 and the step still advances.
        if (loadedCount == this._MPHandlerInstances.Count && this._isWaitingToActivateScene)
        {
            this._isWaitingToActivateScene = false;

            // Start waiting for players to go into screen
            FSGSingleton<UIManager>.Instance.LoadingScreenUIInstance.HandleOnActivateScene = true;
            FSGSingleton<ApplicationManager>.Instance.ActivateSceneIn(0.5f);
            this._isWaitingToSpawnCar = true;
            FSGDebug.LogFormat("Ready count {0} equal to MP Handlers & waiting to activate scene", loadedCount);
        }

        // Every client activates its own scene, but only the master client sends the spawn and
        // start RPCs.
        if (PhotonNetwork.isMasterClient)
        {
            // All players are successfully in the race scene
            if (activatedCount == this._MPHandlerInstances.Count && this._isWaitingToSpawnCar)
            {
                this._isWaitingToSpawnCar = false;
                this._isWaitingToStartRace = true;
                FSGPunSingleton<PhotonManager>.Instance.SendSpawnCarRPC();

                FSGDebug.LogFormat("activatedCount count {0} equal to MP Handlers & _isWaitingToSpawnCar & is MC", activatedCount);
            }

            // All players have spawned their car & are ready to start
            if (spawnedCount == this._MPHandlerInstances.Count && this._isWaitingToStartRace)
            {
                // Refreshing stops here, so the start-race RPC is sent once.
                this._shouldRefreshMPUI = false;
                this._isWaitingToStartRace = false;
                FSGPunSingleton<PhotonManager>.Instance.SendIRDSStartRaceRPC();

                FSGDebug.LogFormat("spawnedCount count {0} equal to MP Handlers & _isWaitingToStartRace & is MC", spawnedCount);
            }
        }
    }

    private void ClearMultiplayer()
    {
        foreach (LoadingScreenElementHandler item in this._MPHandlerInstances)
        {
            Destroy(item.gameObject);
        }

        foreach (LoadingScreenElementHandler item in this._MPDisconnectedHandlers)
        {
            Destroy(item.gameObject);
        }

        // Reports the rows in the second list as timed-out players, only on the master client
        // while in a room. This must run before the lists are cleared.
        if (this._MPDisconnectedHandlers.Count > 0 && PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
        {
            FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.MPTimedOutPlayers, new Dictionary<string, object>
            {
                { AnalyticsConstants.MPTimedOutPlayerCount, this._MPDisconnectedHandlers.Count }
            });
        }

        this._MPHandlerInstances.Clear();
        this._MPDisconnectedHandlers.Clear();
    }

    #endregion
}
