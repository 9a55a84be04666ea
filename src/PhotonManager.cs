/*
 * Wraps Photon networking for multiplayer races: it connects with a PlayFab-issued custom auth
 * token, lists and creates rooms whose race settings live in room custom properties, and passes
 * lobby, room and player callbacks on through static events. A race runs as a chain of RPCs. The
 * start RPC carries grid order, each client loads the multiplayer scene and spawns its own car,
 * and the IRDS start RPC begins racing. Finish messages are collected by the master client and
 * broadcast back as a finishing order. After the race a countdown counts restart votes, which are
 * stored as player properties, and the master then tells every client to restart or leave. State
 * is shared through the short property keys at the end of the class, plus _wantsToRestart,
 * _playerIdsFinishedRace and the reconnect flag that decides whether a disconnect triggers a new
 * connection attempt.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using FSG.Util;
using FSG.Log;
using UnityEngine;
using UnityEngine.SceneManagement;
using MovementEffects;

/// <summary>
/// Each Photon callback override below calls the base first, then adds logging, UI changes or
/// raises one of the static events.
/// </summary>
public class PhotonManager : FSGPunSingleton<PhotonManager>
{
    /// <summary>
    /// These events are static, so subscribers need no instance. Each one is null-checked before it
    /// is raised, so with no subscribers nothing happens.
    /// </summary>
    public static System.Action OnJoinedLobbyEvent;
    public static System.Action<FSGRaceRoom> OnJoinedRoomEvent;
    public static System.Action<PhotonPlayer> OnOtherPlayerLeftEvent;
    public static System.Action<PhotonPlayer> OnOtherPlayerJoinedEvent;
    /// <summary>
    /// Set true only by RegisterMeToRestart on this client. HandleRestartState reads it to choose
    /// between restarting and leaving, and both that method and HandleNotEnoughPlayersWarning reset
    /// it to false.
    /// </summary>
    private bool _wantsToRestart = false;
    /// <summary>
    /// Handle of the running RestartTimer coroutine, kept so StartRestartTimer and OnLeftRoom can
    /// kill it.
    /// </summary>
    CoroutineHandle RestartMPRaceTimerCoroutineHandle;
    /// <summary>
    /// Stored by ConnectToPhoton and read by ResumeConnection, so reconnects started from
    /// OnDisconnectedFromPhoton reuse the same token.
    /// </summary>
    private PlayFab.ClientModels.GetPhotonAuthenticationTokenResult _getPhotonAuthenticationTokenResult;

    /// <summary>
    /// Counts down in whole seconds from RESTART_MAX_TIME inside RestartTimer. It is forced to 0
    /// once every player in the room has voted. Only this class can set it.
    /// </summary>
    public float RemainingTimeToRestart { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // Seconds that Photon keeps the connection alive while the application is in the
        // background.
        PhotonNetwork.BackgroundTimeout = 10;
    }

    #region Public - Custom Functions

    /// <summary>
    /// Acts only when the application resumes (state false); going into the background does nothing
    /// here.
    /// </summary>
    public void OnApplicationPause(bool state)
    {
        if (state == false)
        {

            // Being in a room without a local PlayerAPI means there is no car to resume with, so
            // the room is left and the race exited.
            if (PhotonNetwork.connected == true && PhotonNetwork.inRoom)
            {
                if (PlayerAPI.Instance == null)
                {
                    FSG.Log.FSGDebug.LogWarningFormat("OnApplicationPause Player disconnected - Can't resume race.");
                    this.LeaveRoom();
                    ApplicationManager.Instance.ExitRace(false);

                }
            }
            else
            {
                //We are not in room, check which scene we are in and show appropriate UI
                string scene = SceneManager.GetActiveScene().name;
                // Outside a room, the Empty or Bootstrap scenes mean the player is in menus, so
                // they are sent home; any other scene is treated as a race scene.
                if (scene.Contains("Empty") || scene.Contains("Bootstrap"))
                {
                    FSG.Log.FSGDebug.LogWarningFormat("OnApplicationPause - Not PUN connected and Not in room {0}. Showing Home Screen.", scene);

                    // A loading operation at progress 0.9 or above is treated as already loaded,
                    // so it is activated rather than loading the empty scene again.
                    if(ApplicationManager.Instance.SceneLoadingRoutine != null && ApplicationManager.Instance.SceneLoadingRoutine.progress >= 0.9f)
                    {
                        FSGDebug.Log("ActivateScene because it was loaded already");
                        ApplicationManager.Instance.ActivateSceneNow();
                    }
                    else
                    {
                        ApplicationManager.Instance.LoadEmptyScene();
                        UIManager.Instance.ShowUI(UIManager.UIScreen.HomeScreen);
                    }
                }
                else
                {
                    //For these two scenes, show the post race screens instead of pause screen
                    switch (UIManager.Instance.CurrentUIScreen)
                    {
                        // These post-race and pause screens are left as they are on resume.
                        case UIManager.UIScreen.RaceOptionsScreen:
                        case UIManager.UIScreen.EndOfGame:
                        case UIManager.UIScreen.EndOfGameCareer:
                            FSG.Log.FSGDebug.LogWarningFormat("OnApplicationPause Not PUN connected and in room {0}. No change - we'll keep you on current screen.", scene);
                            return;

                        default:
                            //For default, bring up RaceOptionsScreen
                            FSG.Log.FSGDebug.LogWarningFormat("OnApplicationPause Not PUN connected and in room {0}. Show pause screen. You're on screen {1} right now.", scene, UIManager.Instance.CurrentUIScreen);
                            // Any other screen is paused and switched to RaceOptionsScreen.
                            ApplicationManager.Instance.IsPaused = true;
                            UIManager.Instance.ShowUI(UIManager.UIScreen.RaceOptionsScreen);
                            break;
                    }
                }
            }
        }
    }

    #endregion

    #region Public - Server Functions

    /// <summary>
    /// The token must be stored before the coroutine starts, because ResumeConnection reads it
    /// after its first two-second wait.
    /// </summary>
    public void ConnectToPhoton(PlayFab.ClientModels.GetPhotonAuthenticationTokenResult getPhotonAuthenticationTokenResult)
    {
        //storing result of token, to use when connecting to Photon
        _getPhotonAuthenticationTokenResult = getPhotonAuthenticationTokenResult;
        Timing.RunCoroutine(ResumeConnection());
    }

    public void CreateRoom(string name, string password, GameConstants.Tracks track, GameConstants.CarTypes car, GameConstants.DayNight time, int laps, byte maxPlayers)
    {
        // The keys in CustomRoomPropertiesForLobby are the ones visible in the lobby room list.
        // GetRaceRoomForLobby drops any room that lacks TRACK, CAR, PASSWORD, STATUS, NAME or
        // LAPS, so removing one of them here would hide the room from other players.
        RoomOptions options = new RoomOptions()
        {
            IsVisible = true,
            IsOpen = true,
            MaxPlayers = maxPlayers,
            CleanupCacheOnLeave = true,
            CustomRoomProperties = new Hashtable()
            {
                { STATUS_KEY, FSGRaceRoom.State.WaitingRoom },
                { NAME_KEY, name },
                { TRACK_KEY, (int)track },
                { CAR_KEY, (int)car },
                { PASSWORD_KEY, password },
                { DAYTIME_KEY, (int)time },
                { LAPS_KEY, laps }
            },
            CustomRoomPropertiesForLobby = new string[] { STATUS_KEY,
                                                          NAME_KEY,
                                                          TRACK_KEY,
                                                          DAYTIME_KEY,
                                                          CAR_KEY,
                                                          PASSWORD_KEY,
                                                          LAPS_KEY}
        };

        // Resets the local player's properties before creating the room, so flags left over from
        // an earlier race do not carry into it.
        SetupDefaultProperties();
        // The room ID comes from GetNextRoomName, for example "TrackA,CarB,3", while the display
        // name travels separately under NAME_KEY.
        PhotonNetwork.CreateRoom(this.GetNextRoomName(track, car), options, TypedLobby.Default);
    }

    /// <summary>
    /// Resets the local player's ready, restart-vote and loading state and republishes the PlayFab
    /// ID and nickname. It is called before creating or joining a room and inside
    /// RegisterMeToRestart.
    /// </summary>
    public void SetupDefaultProperties()
    {
        Hashtable hash = new Hashtable()
                         {
                            { READY_CHECK_KEY, false },
                            { PLAYFAB_ID, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayFabId },
                            { WANTS_TO_RESTART_KEY, false },
                            { LOADING_READY_KEY, 0 }
                         };

        PhotonNetwork.player.SetCustomProperties(hash);

        PhotonNetwork.player.NickName = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;
    }

    /// <summary>
    /// Builds the list from Photon's cached lobby list. Rooms missing required properties come back
    /// null and are skipped, so the result can be shorter than the Photon list, or empty.
    /// </summary>
    public List<FSGRaceRoom> GetRooms()
    {
        RoomInfo[] photonRooms = PhotonNetwork.GetRoomList();
        List<FSGRaceRoom> rooms = new List<FSGRaceRoom>();

        for (int i = 0; i < photonRooms.Length; ++i)
        {
            FSGRaceRoom aRoom = this.GetRaceRoomForLobby(photonRooms[i]);

            if (aRoom != null)
            {
                rooms.Add(aRoom);
            }
        }

        return rooms;
    }

    /// <summary>
    /// Does nothing outside a room. Leaving completes asynchronously in OnLeftRoom.
    /// </summary>
    public void LeaveRoom()
    {
        if (PhotonNetwork.inRoom)
        {
            // We need this check beucase if we play the singleplayer mode, the room will never have anybody inside
            // but it has been created so we set is closed so the next time the player will go back to MP we won't have bad lags
            if(PhotonNetwork.playerList.Length == 1)
            {
                PhotonNetwork.room.IsOpen = false;
            }

            PhotonNetwork.LeaveRoom();
        }
    }

    /// <summary>
    /// A room that is no longer in the refreshed list is still joined, and Photon reports any
    /// failure through OnPhotonJoinRoomFailed. Only a room that is found and has moved past
    /// WaitingRoom is refused here.
    /// </summary>
    public void JoinRoom(FSGRaceRoom room)
    {
        //Refresh rooms in case state has changed
        // We do this because as the states run, it's possible that the player is looking at the room menus
        //and one is no longer joinable.

        List<FSGRaceRoom> rooms = GetRooms();

        foreach (FSGRaceRoom listedRoom in rooms)
        {
            if (listedRoom.ID == room.ID)
            {
                if (listedRoom.Status != FSGRaceRoom.State.WaitingRoom)
                {
                    FSGDebug.Log("Room is not in waiting room. Refreshing UI");
                    FSGSingleton<UIManager>.Instance.MultiPlayerLobbyUIInstance.RefreshLobbyUI();
                    return;
                }
                break;
            }
        }

        // Properties are reset and the wait screen shown before the join request; the outcome
        // arrives in OnJoinedRoom or OnPhotonJoinRoomFailed.
        SetupDefaultProperties();

        UIManager.Instance.ShowUI(UIManager.UIScreen.MultiPlayerPleaseWait);
        PhotonNetwork.JoinRoom(room.ID);
    }


    /// <summary>
    /// Must be called while inside a room carrying every key that CreateRoom sets, including
    /// DAYTIME_KEY, because each property is cast directly without a presence check.
    /// </summary>
    public FSGRaceRoom GetCurrentRaceRoom()
    {
        FSGRaceRoom raceRoom = new FSGRaceRoom() {
            ID = PhotonNetwork.room.Name,
            Name = (string)PhotonNetwork.room.CustomProperties[NAME_KEY], 
            Laps = (int)PhotonNetwork.room.CustomProperties[LAPS_KEY],
            Track = (GameConstants.Tracks)PhotonNetwork.room.CustomProperties[TRACK_KEY], 
            Car = (GameConstants.CarTypes)PhotonNetwork.room.CustomProperties[CAR_KEY], 
            Time= (GameConstants.DayNight)PhotonNetwork.room.CustomProperties[DAYTIME_KEY], 
            Password = (string)PhotonNetwork.room.CustomProperties[PASSWORD_KEY], 
            PlayersInRoom = PhotonNetwork.room.PlayerCount, 
            MaxPlayersInRoom = (byte)PhotonNetwork.room.MaxPlayers, 
            Status = (FSGRaceRoom.State)PhotonNetwork.room.CustomProperties[STATUS_KEY],
        };

        return raceRoom;
    }

    /// <summary>
    /// Matches by exact, case-sensitive NickName among the players in the current room only, not
    /// across the lobby.
    /// </summary>
    public bool IsPlayerOnline(string driverName)
    {
        foreach(PhotonPlayer photonPlayer in PhotonNetwork.playerList)
        {
            if(photonPlayer.NickName == driverName)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Reached from ConnectToPhoton and from OnDisconnectedFromPhoton. It waits two seconds, then
    /// polls every four seconds until the internet is verified, showing an error in the meantime,
    /// and only then starts the authenticated connection.
    /// </summary>
    IEnumerator<float> ResumeConnection()
    {
        yield return Timing.WaitForSeconds(2);

        while (InternetReachabilityVerifier.Instance.status != InternetReachabilityVerifier.Status.NetVerified)
        {
            FSGSingleton<UIManager>.Instance.HomeScreenUIInstance.LoginInText.text = string.Format("No internet. Error: {0}", EnumHelpers.Description(FSGErrorCode.IRV_NoInternet));
            FSGDebug.LogWarning(string.Format("Internet status is {0}... will retry connection in a few seconds.", InternetReachabilityVerifier.Instance.status));
            yield return Timing.WaitForSeconds(4);
        }
        yield return 0.0f;

        FSGSingleton<UIManager>.Instance.HomeScreenUIInstance.LoginInText.text = "Connecting to Game server...";
        // Custom authentication sends the PlayFab ID as the username and the PlayFab-issued Photon
        // token.
        AuthenticationValues customAuth = new AuthenticationValues();
        customAuth.AuthType = CustomAuthenticationType.Custom;
        customAuth.AddAuthParameter("username", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayFabId);
        customAuth.AddAuthParameter("token", _getPhotonAuthenticationTokenResult.PhotonCustomAuthenticationToken);
        PhotonNetwork.AuthValues = customAuth;
        // The game version string is ENVIRONMENT_PHOTON_VERSION_NUMBER. Photon keeps clients with
        // different version strings apart, so environments and builds cannot see each other's
        // rooms.
        PhotonNetwork.ConnectUsingSettings(string.Format("{0}_{1}", GameConstants.ENVIRONMENT, GameConstants.PHOTON_VERSION_NUMBER));
        // Auto-joining the lobby leads to OnJoinedLobby and then OnJoinedLobbyEvent. Scene sync is
        // off because each client loads the race scene itself through LoadSceneToMultiplayer.
        PhotonNetwork.autoJoinLobby = true;
        PhotonNetwork.automaticallySyncScene = false;
        yield return 0.0f;
    }

    /// <summary>
    /// Turns a UTC target time into seconds and counts it down with frame deltas before calling the
    /// callback. For example, a target 1.5 s ahead fires on the first frame where the summed
    /// deltaTime passes 1.5; a target already in the past fires at once without yielding.
    /// </summary>
    IEnumerator<float> WaitThan(System.DateTime time, System.Action callback)
    {
        System.TimeSpan spawnIn = time - System.DateTime.UtcNow;
        float timeToWait = (float)spawnIn.TotalSeconds;

        FSGDebug.LogFormat("Waiting: doing action in {0}, time {1} now {2}", timeToWait, time.ToString("mm:ss.fff"), System.DateTime.UtcNow.ToString("mm:ss.fff"));

        while (timeToWait > 0)
        {
            yield return 0.0f;
            timeToWait -= Time.deltaTime;
        }
        FSGDebug.LogFormat("Doing action now");
        callback();
    }

    /// <summary>
    /// Takes the highest ServerID among listed rooms with the same track and car, then adds one.
    /// For example, IDs 1 and 3 give 4, and no matching rooms give 1. Only rooms visible in the
    /// lobby list are counted.
    /// </summary>
    private string GetNextRoomName(GameConstants.Tracks track, GameConstants.CarTypes car)
    {
        List<FSGRaceRoom> rooms = this.GetRooms();
        Int32 lastId = 0;

        foreach (FSGRaceRoom room in rooms)
        {
            if (room.Track == track && room.Car == car && room.ServerID > lastId)
            {
                lastId = room.ServerID;
            }
        }

        lastId += 1;

        return string.Format(ROOM_NAME_FORMAT, track, car, lastId);
    }

    /// <summary>
    /// Returning null filters out rooms that were not created with this class's property set.
    /// </summary>
    private FSGRaceRoom GetRaceRoomForLobby(RoomInfo room)
    {
        if (!room.CustomProperties.ContainsKey(TRACK_KEY) ||
            !room.CustomProperties.ContainsKey(CAR_KEY) ||
            !room.CustomProperties.ContainsKey(PASSWORD_KEY) ||
            !room.CustomProperties.ContainsKey(STATUS_KEY) ||
            !room.CustomProperties.ContainsKey(NAME_KEY) ||
            !room.CustomProperties.ContainsKey(LAPS_KEY)
        )
        {
            return null;
        }

        FSGRaceRoom raceRoom = new FSGRaceRoom() {
            ID = room.Name,
            Name = (string)room.CustomProperties[NAME_KEY],
            Track = (GameConstants.Tracks)room.CustomProperties[TRACK_KEY],
            Car = (GameConstants.CarTypes)room.CustomProperties[CAR_KEY],
            Password = (string)room.CustomProperties[PASSWORD_KEY],
            PlayersInRoom = room.PlayerCount,
            MaxPlayersInRoom = room.MaxPlayers,
            Status = (FSGRaceRoom.State)room.CustomProperties[STATUS_KEY],
            Laps = (int)room.CustomProperties[LAPS_KEY],
            Time = (GameConstants.DayNight)room.CustomProperties[DAYTIME_KEY]
        };
        return raceRoom;
    }

    #endregion

    #region Photon Overrides

    public override void OnConnectedToMaster()
    {
        FSGDebug.Log("PhotonNetworkManager.OnConnectedToMaster");
    }

    /// <summary>
    /// A successful connection re-enables auto reconnect, which DisconnectFromPhoton may have
    /// turned off, and clears the login status text.
    /// </summary>
    public override void OnConnectedToPhoton()
    {
        base.OnConnectedToPhoton();
        _shouldRetryReconnectToPhoton = true;
        FSGSingleton<UIManager>.Instance.HomeScreenUIInstance.LoginInText.text = string.Empty;

        FSGDebug.Log("PhotonNetworkManager.OnConnectedToPhoton");
    }

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();
        FSGDebug.Log(string.Format("PhotonNetworkManager.Joined default lobby - {0}. Return", PhotonNetwork.lobby.Name));
        if (PhotonManager.OnJoinedLobbyEvent != null)
        {
            PhotonManager.OnJoinedLobbyEvent();
        }
    }

    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();
        FSGDebug.Log(string.Format("PhotonNetworkManager.OnCreatedRoom {0} - Lobby {1} (isDefault?: {2}. Joining created room now.", PhotonNetwork.room.Name, PhotonNetwork.lobby, PhotonNetwork.lobby.IsDefault));
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();

        FSGDebug.Log(string.Format("PhotonNetworkManager.OnJoinedRoom {0} - Lobby {1} (isDefault?: {2}. Joined room {0} now.", PhotonNetwork.room.Name, PhotonNetwork.lobby, PhotonNetwork.lobby.IsDefault));

        // Photon treats a MaxPlayers of 0 as no player limit. Such a room is left immediately, and
        // OnJoinedRoomEvent is not raised for it.
        if (PhotonNetwork.room.MaxPlayers == 0)
        {
            PhotonNetwork.LeaveRoom();
            return;
        }

        // GetCurrentRaceRoom reads the room's custom properties, so this relies on the room having
        // been created by CreateRoom.
        if (PhotonManager.OnJoinedRoomEvent != null)
        {
            PhotonManager.OnJoinedRoomEvent(GetCurrentRaceRoom());
        }
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        // Kills the restart countdown so its end-of-time logic cannot run after the player has
        // left the room.
        this.StopRestartMPRaceTimer();
        FSGDebug.LogWarning(string.Format("PhotonNetworkManager.OnLeftRoom() - In a lobby right now? {0}", PhotonNetwork.insideLobby));
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonJoinRoomFailed(codeAndMsg);

        FSGDebug.LogWarning("Failed joining room -  " + string.Concat(codeAndMsg));

        // Returns to the lobby so the player can pick another room.
        UIManager.Instance.ShowUI(UIManager.UIScreen.MultiPlayerLobby);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.FailedJoiningMPRace);
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonCreateRoomFailed(codeAndMsg);

        FSGDebug.LogWarning("Failed creating room -  " + string.Concat(codeAndMsg));
        // Returns to the create-race screen so the player can try again.
        UIManager.Instance.ShowUI(UIManager.UIScreen.MultiPlayerCreateRace);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.FailedCreatingMPRace);
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        base.OnPhotonPlayerConnected(newPlayer);
        if (PhotonManager.OnOtherPlayerJoinedEvent != null)
        {
            PhotonManager.OnOtherPlayerJoinedEvent(newPlayer);
        }
        FSGDebug.Log(string.Format("Player {0} joined race. Send him profile details.", newPlayer.ID));
    }

    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        base.OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        base.OnPhotonPlayerDisconnected(otherPlayer);

        if (PhotonManager.OnOtherPlayerLeftEvent != null)
        {
            PhotonManager.OnOtherPlayerLeftEvent(otherPlayer);
        }
    }
    public override void OnDisconnectedFromPhoton()
    {
        // A disconnect during a multiplayer race with a live local car exits the race first,
        // because the race cannot be resumed. The reconnect decision follows.
        base.OnDisconnectedFromPhoton();

        //This adds robusteness if the Player GO is destroyed while we are still in car. If we loose connection to the player GO
        //we are not able to resume the race and it causes issues as the car doesn't exist. We are then handling this
        // by leaving the race when the user is in car 
        if (PlayerAPI.Instance != null && FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer)
        {
            this.LeaveRoom();
            ApplicationManager.Instance.ExitRace(false, true);
        }


        // Each disconnect starts a new ResumeConnection while the flag is true, so connection
        // attempts repeat until one succeeds or DisconnectFromPhoton clears the flag.
        if (_shouldRetryReconnectToPhoton == true)
        {
            Timing.RunCoroutine(ResumeConnection());
            FSGDebug.LogError("PhotonNetworkManager.OnDisconnectedFromPhoton - Retrying connection...");
        }
        else
        {
            FSGDebug.LogError(string.Format("PNM.OnDisconnectedFromPhoton - Should Retry {0}", _shouldRetryReconnectToPhoton));
        }
    }

    /// <summary>
    /// Call this method to disconnect from Photon.
    /// We dont want to auto reconnect
    /// </summary>
    public void DisconnectFromPhoton()
    {
        // The flag is cleared before Disconnect, so the resulting OnDisconnectedFromPhoton does
        // not schedule a reconnect.
        _shouldRetryReconnectToPhoton = false;
        PhotonNetwork.Disconnect();
        FSGDebug.LogWarning("PhotonNetworkManager.ForcedDisonnection. Will not retry reconnecting.");
    }

    #endregion

    #region Race Methods

    public void SetBestLapTime(float bestLapTime)
    {
        Hashtable hash = new Hashtable()
                         {
                            { BEST_LAP_TIME_KEY, bestLapTime }
                         };

        // Stored on the local player's properties, which Photon syncs to the other clients in the
        // room.
        PhotonNetwork.player.SetCustomProperties(hash);
    }

    /// <summary>
    /// gridPositions holds Photon player IDs in grid order; for example [4, 1, 2] puts player 4 in
    /// slot 0. The array is sent to Others, which excludes the sender, so StartRaceFlow is also run
    /// locally.
    /// </summary>
    public void SendStartRaceRPC(Int32[] gridPositions)
    {
        // We build our servrer packet here
        Byte[] data = (gridPositions.ToList()).IntListToBytes();
        photonView.RPC(START_RACE_RPC, PhotonTargets.Others, new System.Object[] { data });

        StartRaceFlow(gridPositions);
    }

    [PunRPC]
    public void StartRace_RPC(byte[] data)
    {
        int dataOffset = 0;
        // The offset starts at 0 because the payload holds only the one int list written by
        // SendStartRaceRPC.
        int[] gridPositions = data.BytesToIntList(ref dataOffset).ToArray();

        this.StartRaceFlow(gridPositions);
    }

    /// <summary>
    /// Copies the room settings into preferences, with no AI cars and multiplayer mode. It then
    /// stores this player's grid index and driver, loads the race scene, and SpawnMyCar later reads
    /// the grid index. A player whose ID is not in the array sets neither property.
    /// </summary>
    private void StartRaceFlow(int[] gridPositions)
    {
        FSGRaceRoom raceData = GetCurrentRaceRoom();

        FSGSingleton<PlayerPreferencesManager>.Instance.SetPreferredCar(raceData.Car);
        FSGSingleton<PlayerPreferencesManager>.Instance.SetLastPlayedTrack(raceData.Track);
        FSGSingleton<PlayerPreferencesManager>.Instance.SetTimeTrack(raceData.Time);
        FSGSingleton<PlayerPreferencesManager>.Instance.SetNumberOfLaps(raceData.Laps);
        FSGSingleton<PlayerPreferencesManager>.Instance.SetAIQuantity(0);
        FSGSingleton<PlayerPreferencesManager>.Instance.SetRaceMode(GameConstants.RaceType.MultiPlayer);

        for (int i = 0; i < gridPositions.Length; ++i)
        {
            if (gridPositions[i] == PhotonNetwork.player.ID)
            {
                Hashtable hash = new Hashtable()
                {
                    { GRID_POSITION_KEY, i },
                    { DRIVER_KEY, (int)FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.GetDriverForCarType(raceData.Car) }
                };
                PhotonNetwork.player.SetCustomProperties(hash);
                break;
            }
        }

        // For this to work, scenes have to have identical names in all platforms
        // there's a Scene baking process running on Editor

        UIManager.Instance.ShowUI(UIManager.UIScreen.LoadingScreen);

        // Scene loading happens on each client, since automaticallySyncScene is off.
        FSGSingleton<ApplicationManager>.Instance.LoadSceneToMultiplayer();
    }

    public void SendSpawnCarRPC()
    {
        // AllViaServer also delivers the RPC to the sender through the server, so every client,
        // this one included, spawns its own car on receipt.
        photonView.RPC(SPAWN_CAR_RPC, PhotonTargets.AllViaServer);
    }

    [PunRPC]
    public void SpawnCar_RPC()
    { 
        SpawnMyCar();
    }


    private void SpawnMyCar()
    {
        // Streaming Assets for Resources.Load must be added to the path
        // Streaming Resources is a folder inside the main assets folder and folders inside streaming resources
        // become folders when inside in the assets folder
        // So SreamingResources/Cars/ is a Cars folder inside the assets folder

        Transform[] gridPositions = null;

        // Without the IRDS grid root the race scene is not loaded, for example when this runs
        // while still in menus.
        if (IRDSPlaceCars.instance != null && IRDSPlaceCars.instance.gridPositionsCarsRollingStart != null)
        {
            gridPositions = IRDSPlaceCars.instance.gridPositionsCarsRollingStart.GetComponentsInChildren<Transform>();
        }

        if (gridPositions == null)
        {
            // This is very rare but we can still be in the main menu if the player is trying to join a multiplayer while playing a singleplayer race.
            FSGDebug.LogErrorFormat("Grid positions is null - Leaving race.");
            this.LeaveRoom();
            ApplicationManager.Instance.ExitRace(false, true);
            FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.FailedJoiningMPRace);
            return;
        }

        // GetComponentsInChildren includes the root transform itself at index 0, hence the +1.
        // Grid slot 0 maps to index 1, the first child.
        Transform grid = gridPositions[(int)PhotonNetwork.player.AllProperties[GRID_POSITION_KEY] + 1];

        string carType = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType.ToString();

        // The path is resolved by PhotonNetwork.Instantiate against a Resources folder, so the car
        // prefab must be named after its car type. The car is created over the network, and other
        // clients see it as well.
        GameObject newCar = PhotonNetwork.Instantiate(string.Format("Cars/{0}", carType), grid.position, grid.rotation, 0);
        IRDSCarControllerAI carController = newCar.GetComponent<IRDSCarControllerAI>();

        string playerName = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;

        // Registers the car as human-driven, with every assist and the pit autopilot turned off
        // and car input controls enabled.
        IRDSOtherPlayers newPlayer = new IRDSOtherPlayers()
        {
            pitsAutoPilot = false,
            autoBrake = false,
            autoSteering = false,
            autoThrottle = false,
            controlAsigments = new IRDSControlAsigment()
            {
                useCarInputControls = true,
            }
        };

        // The car is registered with the IRDS assistant first and then placed in the IRDS player
        // list under the local player name.
        FSGSingleton<IRDSManagerFSGAssistant>.Instance.OnCarCreated(newCar, true);
        IRDSPlaceCars.instance.AddNewPlayerCar(carController, newPlayer, playerName);

        Hashtable hash = new Hashtable()
        {
            /// We set this for the time our car is spawned and passes the checkpoint 0 and the game is ready to play
            { LOADING_READY_KEY, LoadingScreenUI.MultiplayerLoadingState.Spawned }
        };
        PhotonNetwork.player.SetCustomProperties(hash);

    }

    public void SendIRDSStartRaceRPC()
    {
        // Sent AllViaServer so every client, the sender included, starts the race on receipt.
        photonView.RPC(IRDS_START_RACE_RPC, PhotonTargets.AllViaServer);
    }

    [PunRPC]
    void IRDSStartRace_RPC()
    {
        // Clears the previous race's finishing order before a new race begins.
        this._playerIdsFinishedRace.Clear();
        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.InGame);
        IRDSStatistics.instance.StartTheRace();
    }

    public void SendEndOfGameMessageRPC()
    {
        // Each client sends this when its race ends. Only the master client acts on it.
        photonView.RPC(END_OF_GAME_MESSAGE_RPC, PhotonTargets.AllViaServer);
    }

    [PunRPC]
    public void EndOfGameMessage_RPC(PhotonMessageInfo info)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // The master appends sender IDs in the order the messages arrive, so the list is the
            // finishing order as the master sees it.
            this._playerIdsFinishedRace.Add(info.sender.ID);
            byte[] data = this._playerIdsFinishedRace.IntListToBytes();
            // Others excludes the master, so the master applies the same data by calling the
            // method directly.
            photonView.RPC(BROADSCAST_END_OF_GAME_MESSAGE_RESULT_RPC, PhotonTargets.Others, new System.Object[] { data });
            this.BroadcastEndOfGameMessageResult_RPC(data);
        }
    }

    [PunRPC]
    public void BroadcastEndOfGameMessageResult_RPC(byte[] data)
    {
        int dataOffset = 0;
        // The local list is replaced by the master's full copy, so every client keeps the same
        // order.
        this._playerIdsFinishedRace = data.BytesToIntList(ref dataOffset);

        // Each broadcast carries the whole list so far, so earlier finishers are passed to
        // AddMultiplayerRaceResult again on every later broadcast. IDs of players no longer in the
        // room match nobody and are skipped.
        foreach (int photonPlayerIDInRace in this._playerIdsFinishedRace)
        {
            foreach (PhotonPlayer photonPlayerInRace in PhotonNetwork.playerList)
            {
                if (photonPlayerInRace.ID == photonPlayerIDInRace)
                {
                    FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.AddMultiplayerRaceResult(photonPlayerInRace);
                }
            }
        }
    }

    public List<int> _playerIdsFinishedRace = new List<int>();

    private bool HasVotedToRestart(PhotonPlayer player)
    {
        // A missing key counts as not voted.
        return player.AllProperties.ContainsKey(WANTS_TO_RESTART_KEY) && (bool)player.AllProperties[WANTS_TO_RESTART_KEY];
    }

    /// <summary>
    /// Properties are reset before the vote is set, so the second SetCustomProperties leaves
    /// WANTS_TO_RESTART_KEY true while the ready and loading values go back to their defaults.
    /// </summary>
    public void RegisterMeToRestart()
    {
        _wantsToRestart = true;
        SetupDefaultProperties();

        Hashtable hash = new Hashtable()
        {
            { WANTS_TO_RESTART_KEY, true }
        };
        PhotonNetwork.player.SetCustomProperties(hash);
    }

    public void StartRestartTimer()
    {
        // Kills any earlier countdown first, so only one RestartTimer runs at a time.
        this.StopRestartMPRaceTimer();
        this.RestartMPRaceTimerCoroutineHandle = Timing.RunCoroutine(RestartTimer());
    }

    private void StopRestartMPRaceTimer()
    {
        if (this.RestartMPRaceTimerCoroutineHandle != null)
        {
            FSGDebug.LogWarningFormat("Restart coroutine handle was still running - restarting");
            Timing.KillCoroutines(this.RestartMPRaceTimerCoroutineHandle);
        }
    }

    #region RestartLogic

    /// <summary>
    /// On each tick it decrements the time, counts votes and jumps to 0 once all players in the
    /// room have voted, then waits one second. With a start of 10 and no full vote, the loop runs
    /// 10 ticks. Only the master client acts when the loop ends.
    /// </summary>
    IEnumerator<float> RestartTimer()
    {
        int playersVotedRestartCount = 0;
        RemainingTimeToRestart = GameConstants.RESTART_MAX_TIME; //seconds
        while (RemainingTimeToRestart > 0)
        {
            playersVotedRestartCount = 0;
            RemainingTimeToRestart--;
            foreach (PhotonPlayer p in PhotonNetwork.playerList)
            {
                if (HasVotedToRestart(p))
                {
                    playersVotedRestartCount++;
                }
            }

            if (playersVotedRestartCount == PhotonNetwork.playerList.Length)
            {
                RemainingTimeToRestart = 0;
            }

            yield return Timing.WaitForSeconds(1);
        }

        if (PhotonNetwork.isMasterClient)
        {
            // The master triggers Others and applies the same handling locally, because Others
            // excludes itself.
            photonView.RPC(RESTART_GAME_FLOW_TRIGGER_RPC, PhotonTargets.Others);
            this.HandleRestartState();
        }
    }

    [PunRPC]
    public void RestartGameFlowTrigger_RPC()
    {
        this.HandleRestartState();
    }

    /// <summary>
    /// Votes are counted when the trigger arrives, not when the timer ends. One vote or none leaves
    /// the room. Otherwise voters restart and non-voters leave; for example, with 4 players and 2
    /// votes the two voters restart and the other two see "TIMED OUT".
    /// </summary>
    private void HandleRestartState()
    {
        int playersVotedRestartCount = 0;
        foreach (PhotonPlayer p in PhotonNetwork.playerList)
        {
            if (HasVotedToRestart(p))
            {
                playersVotedRestartCount++;
            }
        }

        if (playersVotedRestartCount <= 1)
        {
            // The time is up because nobody voted to restart except at maximum 1 person (i.e. us)
            // So we just leave the room
            this.HandleNotEnoughPlayersWarning();
            return;
        }

        if (_wantsToRestart == true)
        {
            FSGDebug.Log("_wantsToRestart true - restarting game here...");
            // The local networked car is destroyed before the restart, so a new one can be
            // spawned.
            PhotonNetwork.Destroy(PlayerAPI.Instance.gameObject);
            FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.ClearDidNotFinishResults();
            FSGSingleton<ApplicationManager>.Instance.RestartGame();
            _wantsToRestart = false;

            // The vote is cleared so the next countdown starts with no votes from this player.
            Hashtable hash = new Hashtable()
            {
                { WANTS_TO_RESTART_KEY, false }
            };
            PhotonNetwork.player.SetCustomProperties(hash);
        }
        else
        {
            FSGDebug.Log("Does not want to restart so exiting race");
            FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.SetRestartButtonState(false, "TIMED OUT");
            this.LeaveRoom();
        }
    }

    const float TIME_TO_REFRESH_END_OF_GAME_UI = 1f; //seconds

    #endregion

    /// <summary>
    /// Leaves the room, clears the local vote, and disables the restart button with empty text.
    /// </summary>
    void HandleNotEnoughPlayersWarning()
    {
        this.LeaveRoom();
        _wantsToRestart = false;
        FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.ShowNotEnoughPlayers(true);
        FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.SetRestartButtonState(false, string.Empty);
        FSGDebug.LogFormat("Not Enough Players To Restart.");
    }

    #endregion

    #region Constants and Readonly fields

    /// <summary>
    /// These short strings are the room and player property keys that every client reads and
    /// writes. Changing one stops this client reading values written under the old key.
    /// </summary>
    public const string NAME_KEY = "N";
    public const string TRACK_KEY = "T";
    public const string CAR_KEY = "C";
    public const string DAYTIME_KEY = "DT";
    public const string LAPS_KEY = "L";
    public const string PASSWORD_KEY = "P";
    public const string STATUS_KEY = "S";
    public const string BEST_LAP_TIME_KEY = "BLT";
    public const string GRID_POSITION_KEY = "GP";
    public const string DRIVER_KEY = "D";
    public const string READY_CHECK_KEY = "RC";
    public const string PLAYFAB_ID = "PID";
    public const string LOADING_READY_KEY = "LR";
    public const string WANTS_TO_RESTART_KEY = "WTR";

    /// <summary>
    /// photonView.RPC finds the [PunRPC] method by name, so each of these must match its method
    /// name exactly.
    /// </summary>
    private const string START_RACE_RPC = "StartRace_RPC";
    private const string SPAWN_CAR_RPC = "SpawnCar_RPC";
    private const string IRDS_START_RACE_RPC = "IRDSStartRace_RPC";
    private const string END_OF_GAME_MESSAGE_RPC = "EndOfGameMessage_RPC";
    private const string BROADSCAST_END_OF_GAME_MESSAGE_RESULT_RPC = "BroadcastEndOfGameMessageResult_RPC";
    private const string RESTART_GAME_FLOW_TRIGGER_RPC = "RestartGameFlowTrigger_RPC";

    /// <summary>
    /// Starts true, so the first disconnect triggers a reconnect. Only DisconnectFromPhoton sets it
    /// to false, and OnConnectedToPhoton sets it back to true.
    /// </summary>
    private bool _shouldRetryReconnectToPhoton = true;
    /// <summary>
    /// Builds room IDs as track, car and number joined by commas, for example "TrackA,CarB,4". The
    /// comma must stay the same as ROOM_NAME_SEPARATOR.
    /// </summary>
    private const string ROOM_NAME_FORMAT = "{0},{1},{2}";
    public const char ROOM_NAME_SEPARATOR = ',';
    public const int NUMBER_OF_CHARACTERS_FOR_PASSWORD = 4;

    #endregion
}
