/*
 * Fills one lobby list row from an FSGRaceRoom and handles its join button. Setup must run before
 * the button is clicked, since the click handler reads RaceRoom for analytics and for joining. A
 * click sends an attempt-to-join analytics event, then either opens the password entry screen for
 * private rooms or joins public rooms directly through the Photon manager.
 */
using System.Collections.Generic;
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

public class LobbyElementHandler : MonoBehaviour 
{
    public const string RACE_FULL_TEXT = "RACE FULL";
    public const string VARIABLE_TEXT_COLOR_HEX = "#A6F007FF";
    public const string SERVER_NAME_AND_ID_FORMAT = "{0} : {1}";
    /// <summary>
    /// These formats use Unity rich-text color tags, with VARIABLE_TEXT_COLOR_HEX passed as the
    /// first argument.
    /// </summary>
    public const string SERVER_ID_FORMAT = "<color={0}>RACE {1}</color>";
    public const string LAP_COUNTER_TEXT = "<color={0}>{1}</color> LAPS";
    public const string NUMBER_OF_PLAYERS_FORMAT = "<color={0}>{1} / {2}</color> PLAYERS";
    
        
    public Text ServerNameText;
    public Image PadlockImage;
    public Image CarImage;
    public Image TrackImage;
    public Image TimeImage1;
    public Image TimeImage2;
    public Text NumberOfPlayersText;
    public Text LapCounterText;
    public Button JoinRoomButton;

    [HideInInspector] public FSGRaceRoom RaceRoom;

    void Awake()
    {
        CarImage.CheckReferenceSet(this);
        TimeImage1.CheckReferenceSet(this);
        TimeImage2.CheckReferenceSet(this);
        TrackImage.CheckReferenceSet(this);
        PadlockImage.CheckReferenceSet(this);
        ServerNameText.CheckReferenceSet(this);
        JoinRoomButton.CheckReferenceSet(this);
        LapCounterText.CheckReferenceSet(this);
        NumberOfPlayersText.CheckReferenceSet(this);
    }
    
    /// <summary>
    /// Pairing this with the removal in OnDisable stops re-enabling the row from adding the same
    /// handler twice.
    /// </summary>
    void OnEnable()
    {
        JoinRoomButton.onClick.AddListener(OnJoinRoomButtonClicked);
    }
    
    void OnDisable()
    {
        JoinRoomButton.onClick.RemoveListener(OnJoinRoomButtonClicked);
    }
    
    public void Setup(FSGRaceRoom room)
    {
        RaceRoom = room;
        
        PadlockImage.enabled = RaceRoom.IsPrivate;
        CarImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForCarType(RaceRoom.Car, false);
        TrackImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForTrack(RaceRoom.Track, UIManager.TrackIconType.Transparent);
        // A room is joinable unless its player count equals its maximum, and this flag then
        // decides whether the count or RACE FULL is shown; for example, 8 of 8 players gives RACE
        // FULL.
        JoinRoomButton.interactable = !(room.MaxPlayersInRoom == room.PlayersInRoom);
        TimeImage1.sprite = FSGSingleton<UIManager>.Instance.GetPreferredDayTimeSprite(RaceRoom.Time, false);
        TimeImage2.sprite = FSGSingleton<UIManager>.Instance.GetPreferredDayTimeSprite(RaceRoom.Time, true);
        LapCounterText.text = string.Format(LAP_COUNTER_TEXT, VARIABLE_TEXT_COLOR_HEX, RaceRoom.Laps);
        NumberOfPlayersText.text = JoinRoomButton.interactable
            ? string.Format(NUMBER_OF_PLAYERS_FORMAT, VARIABLE_TEXT_COLOR_HEX, RaceRoom.PlayersInRoom, RaceRoom.MaxPlayersInRoom)
            : RACE_FULL_TEXT;
        // With no name the row shows a coloured "RACE <id>", for example "RACE 12"; with a name it
        // shows "id : name", for example "12 : Fast", without colour.
        ServerNameText.text = string.IsNullOrEmpty(RaceRoom.Name)
            ? string.Format(SERVER_ID_FORMAT, VARIABLE_TEXT_COLOR_HEX, RaceRoom.ServerID)
            : string.Format(SERVER_NAME_AND_ID_FORMAT, RaceRoom.ServerID, RaceRoom.Name);
    }

    void OnJoinRoomButtonClicked()
    {
        var customEvent = new Dictionary<string, object>
        {
            {AnalyticsConstants.SelectedTrack, RaceRoom.Track.Description()},
            {AnalyticsConstants.SelectedCarType, RaceRoom.Car.Description()},
            {AnalyticsConstants.IsPublicOrPrivateRace, RaceRoom.IsPrivate ? AnalyticsConstants.PrivateRace : AnalyticsConstants.PublicRace}
        };
        
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.AttemptJoinMPRace, customEvent);
        
        // Private rooms are not joined here; RaceRoom is handed to the password entry screen
        // instead.
        if (RaceRoom.IsPrivate)
        {
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, null);
            FSGSingleton<UIManager>.Instance.PasswordEntryUIInstance.SetupRaceRoom(RaceRoom);
        }
        else
        {
            FSGPunSingleton<PhotonManager>.Instance.JoinRoom(RaceRoom);
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, null);
        }
    }
}
