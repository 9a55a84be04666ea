using System.Collections.Generic;
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the open rooms of the Photon lobby that pass the player's filters, one row per room.
/// The list refreshes on joining the lobby and every few seconds while shown.
/// </summary>
public class MultiPlayerLobbyUI : UIScreen
{
    public LobbyElementHandler LobbyElementPrefab;
    public Transform ContentParent;
    public Text NoRoomsText;
    public float RefreshInterval = 2f;

    /// <summary>
    /// Rows are reused between refreshes; spare ones are deactivated, never destroyed.
    /// </summary>
    private List<LobbyElementHandler> _rows = new List<LobbyElementHandler>();
    private float _timeSinceRefresh;

    private const string NO_ROOMS_TEXT = "No races found. Create one!";
    private const string CONNECTING_TEXT = "Connecting to the lobby...";

    #region MonoBehaviour methods
    void Awake()
    {
        LobbyElementPrefab.CheckReferenceSet(this);
        ContentParent.CheckReferenceSet(this);
        NoRoomsText.CheckReferenceSet(this);

        // A template row kept in this screen's hierarchy stays hidden; only its copies are shown.
        if (LobbyElementPrefab != null && LobbyElementPrefab.transform.IsChildOf(transform))
        {
            LobbyElementPrefab.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        PhotonManager.OnJoinedLobbyEvent += RefreshLobbyUI;
    }

    void OnDisable()
    {
        PhotonManager.OnJoinedLobbyEvent -= RefreshLobbyUI;
    }

    void Update()
    {
        if (!IsShowing)
        {
            return;
        }

        _timeSinceRefresh += Time.deltaTime;
        if (_timeSinceRefresh >= RefreshInterval)
        {
            RefreshLobbyUI();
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

        if (state)
        {
            MultiplayerUI frame = FSGSingleton<UIManager>.Instance.MultiplayerUIInstance;
            frame.TopTitleImage.sprite = frame.TitleLobbySprite;
            RefreshLobbyUI();
        }
    }

    public void RefreshLobbyUI()
    {
        _timeSinceRefresh = 0;

        List<FSGRaceRoom> rooms = PhotonNetwork.insideLobby ? FSGPunSingleton<PhotonManager>.Instance.GetRooms() : new List<FSGRaceRoom>();
        rooms.RemoveAll(room => !IsListed(room));

        for (int i = 0; i < rooms.Count; i++)
        {
            if (i == _rows.Count)
            {
                _rows.Add(Instantiate(LobbyElementPrefab, ContentParent));
            }
            _rows[i].gameObject.SetActive(true);
            _rows[i].Setup(rooms[i]);
        }

        for (int i = rooms.Count; i < _rows.Count; i++)
        {
            _rows[i].gameObject.SetActive(false);
        }

        NoRoomsText.gameObject.SetActive(rooms.Count == 0);
        NoRoomsText.text = PhotonNetwork.insideLobby ? NO_ROOMS_TEXT : CONNECTING_TEXT;
    }
    #endregion //public methods

    #region private methods
    /// <summary>
    /// Only rooms still in the waiting room are joinable. A filter whose state is true hides its
    /// car, track or private races.
    /// </summary>
    private bool IsListed(FSGRaceRoom room)
    {
        if (room.Status != FSGRaceRoom.State.WaitingRoom)
        {
            return false;
        }

        PlayerPreferences.SettingsData settings = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings;
        if (room.IsPrivate && settings.PrivateRaceFilterState)
        {
            return false;
        }

        return !settings.CarFilters.Exists(filter => filter.CarType == room.Car && filter.State)
            && !settings.TrackFilters.Exists(filter => filter.Track == room.Track && filter.State);
    }
    #endregion //private methods
}
