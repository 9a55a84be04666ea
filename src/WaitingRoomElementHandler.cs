/*
 * Shows one player's row in the multiplayer waiting room. Show(photonPlayer) refreshes the row
 * from that player's nickname, master-client flag and the "RC" custom property, which holds the
 * ready flag. The local player's row offers a ready button that can be pressed once. Pressing it
 * sets "RC" to true through Photon's player properties and updates the row straight away.
 * SetReadyCheckText derives the check mark and prompt text from ReadyCheckState and whether the
 * row is the local player's.
 */
using ExitGames.Client.Photon;
using TORBENIA.Util;
using Photon;
using UnityEngine;
using UnityEngine.UI;

public class WaitingRoomElementHandler : MonoBehaviour
{
    public Text NameText;
    public Text HostText;
    public Text ReadyCheckText;

    public Button ReadyCheckButton;

    public Image ReadyStateCheckMarkImage;


    //public colors for when the player connected to this waiting room element matches this gameplater name text
    public Color PlayerColor = Color.white;
    public Color DefaultColor = Color.white;

    [HideInInspector]
    public bool ReadyCheckState;

    /// <summary>
    /// True only for the row showing PhotonNetwork.player, set on each Show.
    /// </summary>
    private bool _isPlayer;

    private const string PRESS_WHEN_READY_TEXT = "Press when ready";
    private const string WAITING_READY_TEXT = "Waiting for player";

    #region MonoBehaviour methods
    private void Awake()
    {
        NameText.CheckReferenceSet(this);
        HostText.CheckReferenceSet(this);
        ReadyCheckText.CheckReferenceSet(this);

        ReadyCheckButton.CheckReferenceSet(this);

        ReadyStateCheckMarkImage.CheckReferenceSet(this);
    }

    private void OnEnable()
    {
        ReadyCheckButton.onClick.AddListener(OnReadyCheckButtonClicked);
    }

    private void OnDisable()
    {
        ReadyCheckButton.onClick.RemoveListener(OnReadyCheckButtonClicked);
    }
    #endregion //MonoBehaviour methods

    #region public methods
    public void Show(PhotonPlayer photonPlayer)
    {
        _isPlayer = photonPlayer == PhotonNetwork.player;

        // A player without "RC" has not set it yet, so is shown as not ready.
        if (photonPlayer.CustomProperties.ContainsKey("RC"))
        {
            // The property value must be a bool for this cast to succeed.
            ReadyCheckState = (bool)photonPlayer.CustomProperties["RC"];
            
            //if last state was false and new state is true
            if (ReadyCheckState && !ReadyStateCheckMarkImage.enabled)
            {
                TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.multiplayerBell01, null);
            }
        }
        else
        {
            ReadyCheckState = false;
        }

        // Only the local player's own row is clickable, and only until ready; nothing here sets
        // the state back to false.
        ReadyCheckButton.interactable = _isPlayer && !ReadyCheckState;

        NameText.text = photonPlayer.NickName;
        NameText.color = _isPlayer ? PlayerColor : DefaultColor;

        SetReadyCheckText();

        HostText.gameObject.SetActive(photonPlayer.IsMasterClient);
    }
    #endregion //public methods

    #region private methods
    private void OnReadyCheckButtonClicked()
    {
        if (_isPlayer)
        {
            //set check to true as we showed it was ready for player
            ReadyCheckState = true;

            //Request a synchronization of properties
            Hashtable playerReadyProperties = new Hashtable { { "RC", true } };
            // Photon synchronises this property, and it is read back by Show for this player's row
            // on each client.
            PhotonNetwork.player.SetCustomProperties(playerReadyProperties);
            // Disabled and redrawn at once, without waiting for the property change to come back
            // through Show.
            ReadyCheckButton.interactable = false;

            SetReadyCheckText();
            TORBENIASingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.PressedReadyToStartMpRace);
        }
    }

    private void SetReadyCheckText()
    {
        ReadyStateCheckMarkImage.enabled = ReadyCheckState;

        // For example, the local player's unready row reads "Press when ready" followed by
        // GetEllipse's text, and other players' unready rows read "Waiting for player" followed by
        // the same text.
        string displayString = string.Format("{0}{1}", _isPlayer ? PRESS_WHEN_READY_TEXT : WAITING_READY_TEXT, TORBENIASingleton<ApplicationManager>.Instance.GetEllipse());

        // Ready players show no text, only the check mark.
        ReadyCheckText.text = ReadyCheckState ? string.Empty : displayString;
    }
    #endregion //private methods
}
