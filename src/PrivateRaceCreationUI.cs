/*
 * A form where the player names a private multiplayer race and sets its password. Each edit
 * validates its own field and writes either an error message or an empty string into that field's
 * feedback text. Those texts are the only validity state: Submit is enabled only when both are
 * empty. Submitting hands the values to the create-race screen through SetNamePassword and returns
 * to the previous screen. Closing returns without handing anything over.
 */
using System;
using Crosstales.BWF;
using Crosstales.BWF.Model;
using TORBENIA.Util;
using Photon;
using UnityEngine;
using UnityEngine.UI;

public class PrivateRaceCreationUI : UIScreen
{
    public Button SubmitButton;
    public Button CloseButton;

    public InputField NameInputField;
    /// <summary>
    /// An empty text means the name is valid; UpdateSubmitStatus and OnSubmitButtonClicked both
    /// rely on this.
    /// </summary>
    public Text NameFeedbackText; //displays error to player

    public InputField PasswordInputField;
    public Text PasswordFeedbackText;

    //error strings
    private const string NAME_BWF_ERROR = "Name not appropriate.";
    private const string NAME_EMPTY_ERROR = "A race name is required.";
    private const string PASSWORD_LENGTH_ERROR = "Password must have 4 digits.";

    #region MonoBehaviour methods
    private void Awake()
    {
        SubmitButton.CheckReferenceSet(this);
        CloseButton.CheckReferenceSet(this);

        NameInputField.CheckReferenceSet(this);
        NameFeedbackText.CheckReferenceSet(this);

        PasswordInputField.CheckReferenceSet(this);
        PasswordFeedbackText.CheckReferenceSet(this);
    }

    private void OnEnable()
    {
        SubmitButton.onClick.AddListener(OnSubmitButtonClicked);
        CloseButton.onClick.AddListener(OnCloseButtonClicked);
        PasswordInputField.onValueChanged.AddListener(OnPasswordInputChanged);
        NameInputField.onValueChanged.AddListener(OnNameInputChanged);
        MainBackgroundButton.onClick.AddListener(OnCloseButtonClicked);
    }

    private void OnDisable()
    {
        SubmitButton.onClick.RemoveListener(OnSubmitButtonClicked);
        CloseButton.onClick.RemoveListener(OnCloseButtonClicked);
        MainBackgroundButton.onClick.RemoveListener(OnCloseButtonClicked);
        PasswordInputField.onValueChanged.RemoveListener(OnPasswordInputChanged);
        NameInputField.onValueChanged.RemoveListener(OnNameInputChanged);
    }
    #endregion //MonoBehaviour methods

    #region public methods
    public void Show(bool state)
    {
        if (IsShowing == state)
        {
            return;
        }

        // Runs after the early return for both showing and hiding, so the feedback and Submit
        // state match whatever text the fields kept from last time.
        OnNameInputChanged(NameInputField.text);
        OnPasswordInputChanged(PasswordInputField.text);
		
        MainBackgroundButton.gameObject.SetActive(state);
        IsShowing = state;
    }
    #endregion //public methods

    #region private methods
    private void OnSubmitButtonClicked()
    {
        //only set the name and password if there are no error messages
        string newRaceName = string.IsNullOrEmpty(NameFeedbackText.text) ? NameInputField.text : string.Empty;
        string newRacePassword = string.IsNullOrEmpty(PasswordFeedbackText.text) ? PasswordInputField.text : string.Empty;

        // The values must be passed before ShowPreviousScreen switches away from this screen.
        TORBENIASingleton<UIManager>.Instance.MultiPlayerCreateRaceUIInstance.SetNamePassword(newRaceName, newRacePassword);

        TORBENIASingleton<UIManager>.Instance.ShowPreviousScreen();

        TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.click, null);
    }

    private void OnCloseButtonClicked()
    {
        TORBENIASingleton<UIManager>.Instance.ShowPreviousScreen();
        TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.close, null);
    }

    private void OnPasswordInputChanged(string pass)
    {
        //check to see if password meets proper length
        if (pass.Length == PhotonManager.NUMBER_OF_CHARACTERS_FOR_PASSWORD)
        {
            //it meets length requirements, clear out feedback to the player
            PasswordFeedbackText.text = string.Empty;
        }

        else
        {
            //doesn't meet user requirements
            PasswordFeedbackText.text = PASSWORD_LENGTH_ERROR;
        }

        // Each validator ends here so Submit reflects both feedback texts after every keystroke.
        UpdateSubmitStatus();
    }

    private void OnNameInputChanged(string name)
    {
        //check for BWF and display proper feedback
        bool nameNotContainingBWF = !BWFManager.Contains(name, ManagerMask.BadWord);

        if (!nameNotContainingBWF)
        {
            NameFeedbackText.text = NAME_BWF_ERROR;
            TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.error, null);
        }

        //check if name is empty and display text
        else if (string.IsNullOrEmpty(name))
        {
            NameFeedbackText.text = NAME_EMPTY_ERROR;
        }

        //if both are false, then we should be good to go
        else
        {
            NameFeedbackText.text = string.Empty;
        }

        UpdateSubmitStatus();
    }

    private void UpdateSubmitStatus()
    {
        //update submit status to see if it should be active
        SubmitButton.interactable = string.IsNullOrEmpty(NameFeedbackText.text) && string.IsNullOrEmpty(PasswordFeedbackText.text);
    }
    #endregion //private methods
}
