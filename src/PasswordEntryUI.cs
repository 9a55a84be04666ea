using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks for the password of a private race picked in the lobby; the right password joins the room.
/// </summary>
public class PasswordEntryUI : UIScreen
{
    public Text RaceNameText;
    public InputField PasswordInputField;
    public Text PasswordFeedbackText;
    public Button JoinButton;
    public Button CloseButton;

    private FSGRaceRoom _raceRoom;

    private const string WRONG_PASSWORD_ERROR = "Wrong password. Try again.";
    private const string PASSWORD_LENGTH_ERROR = "Password must have 4 digits.";

    #region MonoBehaviour methods
    void Awake()
    {
        RaceNameText.CheckReferenceSet(this);
        PasswordInputField.CheckReferenceSet(this);
        PasswordFeedbackText.CheckReferenceSet(this);
        JoinButton.CheckReferenceSet(this);
        CloseButton.CheckReferenceSet(this);
    }

    void OnEnable()
    {
        JoinButton.onClick.AddListener(OnJoinButtonClicked);
        CloseButton.onClick.AddListener(OnCloseButtonClicked);
        MainBackgroundButton.onClick.AddListener(OnCloseButtonClicked);
        PasswordInputField.onValueChanged.AddListener(OnPasswordInputChanged);
    }

    void OnDisable()
    {
        JoinButton.onClick.RemoveListener(OnJoinButtonClicked);
        CloseButton.onClick.RemoveListener(OnCloseButtonClicked);
        MainBackgroundButton.onClick.RemoveListener(OnCloseButtonClicked);
        PasswordInputField.onValueChanged.RemoveListener(OnPasswordInputChanged);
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
            // Every visit starts with an empty field, so a password typed for another room is
            // never reused.
            PasswordInputField.text = string.Empty;
            PasswordInputField.ActivateInputField();
            OnPasswordInputChanged(string.Empty);
        }
    }

    /// <summary>
    /// Remembers the private room picked in the lobby and opens this screen for it.
    /// </summary>
    public void SetupRaceRoom(FSGRaceRoom room)
    {
        _raceRoom = room;
        RaceNameText.text = string.IsNullOrEmpty(room.Name)
            ? string.Format("RACE {0}", room.ServerID)
            : string.Format("{0} : {1}", room.ServerID, room.Name);

        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerPasswordEntry);
    }
    #endregion //public methods

    #region private methods
    private void OnPasswordInputChanged(string password)
    {
        bool lengthOk = password.Length == PhotonManager.NUMBER_OF_CHARACTERS_FOR_PASSWORD;
        PasswordFeedbackText.text = lengthOk || password.Length == 0 ? string.Empty : PASSWORD_LENGTH_ERROR;
        JoinButton.interactable = lengthOk;
    }

    /// <summary>
    /// A match hands the room to PhotonManager, which shows the please-wait screen; a mismatch
    /// keeps the player here with feedback.
    /// </summary>
    private void OnJoinButtonClicked()
    {
        if (_raceRoom != null && string.Equals(PasswordInputField.text, _raceRoom.Password))
        {
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
            FSGPunSingleton<PhotonManager>.Instance.JoinRoom(_raceRoom);
        }
        else
        {
            PasswordFeedbackText.text = WRONG_PASSWORD_ERROR;
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
        }
    }

    private void OnCloseButtonClicked()
    {
        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerLobby);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
    }
    #endregion //private methods
}
