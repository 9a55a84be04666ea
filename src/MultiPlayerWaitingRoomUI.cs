using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Room the players wait in before a multiplayer race: one row per player in join order, each
/// with its ready check. The host starts the race once everyone is ready.
/// </summary>
public class MultiPlayerWaitingRoomUI : UIScreen
{
    public WaitingRoomElementHandler WaitingRoomElementPrefab;
    public Transform ContentParent;
    public Text RoomInfoText;
    public Text StatusText;
    public Button StartRaceButton;
    public Button LeaveButton;
    public int MinPlayersToStart = 2;
    /// <summary>
    /// Ready states arrive as player properties with no event of their own, so the rows are
    /// polled at this interval (seconds) while shown.
    /// </summary>
    public float RefreshInterval = 0.25f;

    private Dictionary<int, WaitingRoomElementHandler> _rows = new Dictionary<int, WaitingRoomElementHandler>();
    private bool _hasJoinedRoom;
    private float _timeSinceRefresh;

    private const string ROOM_INFO_FORMAT = "{0} - {1} - {2} - {3} - {4} LAPS";
    private const string WAITING_FOR_PLAYERS_TEXT = "Waiting for more players";
    private const string WAITING_FOR_READY_TEXT = "Waiting for every player to be ready";
    private const string HOST_CAN_START_TEXT = "Everyone is ready. Start the race!";
    private const string WAITING_FOR_HOST_TEXT = "Waiting for the host to start the race";

    #region MonoBehaviour methods
    void Awake()
    {
        WaitingRoomElementPrefab.CheckReferenceSet(this);
        ContentParent.CheckReferenceSet(this);
        RoomInfoText.CheckReferenceSet(this);
        StatusText.CheckReferenceSet(this);
        StartRaceButton.CheckReferenceSet(this);
        LeaveButton.CheckReferenceSet(this);

        // A template row kept in this screen's hierarchy stays hidden; only its copies are shown.
        if (WaitingRoomElementPrefab != null && WaitingRoomElementPrefab.transform.IsChildOf(transform))
        {
            WaitingRoomElementPrefab.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        PhotonManager.OnJoinedRoomEvent += OnJoinedRoom;
        PhotonManager.OnOtherPlayerJoinedEvent += OnOtherPlayerChanged;
        PhotonManager.OnOtherPlayerLeftEvent += OnOtherPlayerChanged;
        StartRaceButton.onClick.AddListener(OnStartRaceButtonClicked);
        LeaveButton.onClick.AddListener(OnLeaveButtonClicked);
    }

    void OnDisable()
    {
        PhotonManager.OnJoinedRoomEvent -= OnJoinedRoom;
        PhotonManager.OnOtherPlayerJoinedEvent -= OnOtherPlayerChanged;
        PhotonManager.OnOtherPlayerLeftEvent -= OnOtherPlayerChanged;
        StartRaceButton.onClick.RemoveListener(OnStartRaceButtonClicked);
        LeaveButton.onClick.RemoveListener(OnLeaveButtonClicked);
    }

    void Update()
    {
        // The screen is opened a frame after the join, so a create call that shows the
        // please-wait screen after the join has already happened is still replaced by this one.
        if (_hasJoinedRoom)
        {
            _hasJoinedRoom = false;
            if (PhotonNetwork.inRoom)
            {
                FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerWaitingRoom);
            }
        }

        if (!IsShowing)
        {
            return;
        }

        // Losing the room (disconnect, kicked) sends the player back to the lobby.
        if (!PhotonNetwork.inRoom)
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerLobby);
            return;
        }

        _timeSinceRefresh += Time.deltaTime;
        if (_timeSinceRefresh >= RefreshInterval)
        {
            RefreshPlayers();
        }
    }
    #endregion //MonoBehaviour methods

    #region public methods
    public void Show(bool state)
    {
        if (IsShowing == state)
        {
            return;
        }

        IsShowing = state;
        MainBackgroundButton.gameObject.SetActive(state);

        if (state && PhotonNetwork.inRoom)
        {
            MultiplayerUI frame = FSGSingleton<UIManager>.Instance.MultiplayerUIInstance;
            frame.TopTitleImage.sprite = frame.TitleWaitingRoomSprite;

            FSGRaceRoom room = FSGPunSingleton<PhotonManager>.Instance.GetCurrentRaceRoom();
            RoomInfoText.text = string.Format(ROOM_INFO_FORMAT,
                string.IsNullOrEmpty(room.Name) ? string.Format("RACE {0}", room.ServerID) : room.Name,
                room.Track.Description(), room.Car.Description(), room.Time.Description(), room.Laps);
            RefreshPlayers();
        }
        else if (!state)
        {
            // A later room starts with fresh rows, so no ready state or bell carries over.
            foreach (WaitingRoomElementHandler row in _rows.Values)
            {
                Destroy(row.gameObject);
            }
            _rows.Clear();
        }
    }
    #endregion //public methods

    #region private methods
    private void OnJoinedRoom(FSGRaceRoom room)
    {
        _hasJoinedRoom = true;
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.SuccessJoinMpRoom, new Dictionary<string, object>
        {
            {AnalyticsConstants.IsPublicOrPrivateRace, room.IsPrivate ? AnalyticsConstants.PrivateRace : AnalyticsConstants.PublicRace}
        });
    }

    private void OnOtherPlayerChanged(PhotonPlayer player)
    {
        if (IsShowing && PhotonNetwork.inRoom)
        {
            RefreshPlayers();
        }
    }

    private static bool IsReady(PhotonPlayer player)
    {
        return player.CustomProperties.ContainsKey(PhotonManager.READY_CHECK_KEY) && (bool)player.CustomProperties[PhotonManager.READY_CHECK_KEY];
    }

    /// <summary>
    /// Rows are keyed by player ID: rows of players who left are removed, new players get a row at
    /// the end, and every row shows its player's current state.
    /// </summary>
    private void RefreshPlayers()
    {
        _timeSinceRefresh = 0;
        PhotonPlayer[] players = PhotonNetwork.playerList.OrderBy(player => player.ID).ToArray();

        foreach (int id in _rows.Keys.ToList())
        {
            if (!players.Any(player => player.ID == id))
            {
                Destroy(_rows[id].gameObject);
                _rows.Remove(id);
            }
        }

        foreach (PhotonPlayer player in players)
        {
            WaitingRoomElementHandler row;
            if (!_rows.TryGetValue(player.ID, out row))
            {
                row = Instantiate(WaitingRoomElementPrefab, ContentParent);
                row.gameObject.SetActive(true);
                _rows.Add(player.ID, row);
            }
            row.transform.SetAsLastSibling();
            row.Show(player);
        }

        bool canStart = players.Length >= MinPlayersToStart && players.All(IsReady);
        StartRaceButton.gameObject.SetActive(PhotonNetwork.isMasterClient);
        StartRaceButton.interactable = canStart;

        if (!PhotonNetwork.isMasterClient)
        {
            StatusText.text = WAITING_FOR_HOST_TEXT;
        }
        else if (players.Length < MinPlayersToStart)
        {
            StatusText.text = WAITING_FOR_PLAYERS_TEXT;
        }
        else
        {
            StatusText.text = canStart ? HOST_CAN_START_TEXT : WAITING_FOR_READY_TEXT;
        }
    }

    /// <summary>
    /// The room is marked in game first, so the lobby stops listing it and late joins are refused;
    /// then the grid (player IDs in join order) goes to every client.
    /// </summary>
    private void OnStartRaceButtonClicked()
    {
        PhotonPlayer[] players = PhotonNetwork.playerList;
        if (!PhotonNetwork.isMasterClient || players.Length < MinPlayersToStart || !players.All(IsReady))
        {
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
            return;
        }

        PhotonNetwork.room.SetCustomProperties(new Hashtable { { PhotonManager.STATUS_KEY, FSGRaceRoom.State.Ingame } });

        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.HostStartingMPRace, new Dictionary<string, object>
        {
            {AnalyticsConstants.CountOfPlayersInMPRace, players.Length}
        });

        FSGPunSingleton<PhotonManager>.Instance.SendStartRaceRPC(players.Select(player => player.ID).OrderBy(id => id).ToArray());
    }

    private void OnLeaveButtonClicked()
    {
        FSGPunSingleton<PhotonManager>.Instance.LeaveRoom();
        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerLobby);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.LeftLobbyWaitingRoom, null);
    }
    #endregion //private methods
}
