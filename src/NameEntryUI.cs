/*
 * Lets the player edit their display name and submit it through PlayFab. Show loads the saved name
 * from the preferences and only enables the field when the PlayFab client is logged in. Each edit
 * runs OnDriverNameChange, which filters characters, trims the name, checks its length, checks for
 * bad words and checks for clashes with registered driver names, then records the outcome in
 * _nameState. Update enables Apply only while that state is Valid. Apply either finishes at once
 * for an unchanged name or calls PlayFabManager, whose reply reaches OnNameChangeCallback. On
 * success the callback closes the screen through OnCloseButtonClick.
 */
using System;
using System.Text.RegularExpressions;
using Crosstales.BWF;
using Crosstales.BWF.Model;
using PlayFab;
using UnityEngine.EventSystems;
using TORBENIA.Util;
using UnityEngine;
using UnityEngine.UI;
using AnalyticsDict = System.Collections.Generic.Dictionary<string, object>;

public class NameEntryUI : UIScreen
{
    /// <summary>
    /// The result of the latest name check, read every frame by Update and by OnCloseButtonClick
    /// for analytics.
    /// </summary>
    private NameState _nameState;

    public Button CloseButton;
    public Button ApplyButton;

    public Image ProfilePictureImage;

    public Text PlayerNameFeedbackText;
    
    public InputField DriverNameInputField;

    /// <summary>
    /// Holds the trimmed name from the last edit that passed the character filter, including names
    /// that later failed the length or word checks, and is the value Apply submits.
    /// </summary>
    string _currentPlayerName;

    const int MIN_PLAYER_NAME_LENGTH = 5; //if this changes, update translation
    /// <summary>
    /// The length check uses &gt;=, so a trimmed name of 25 characters is rejected and accepted
    /// lengths run from 5 to 24.
    /// </summary>
    const int MAX_PLAYER_NAME_LENGTH = 25;//if this changes, update translation

    /// <summary>
    /// Only Valid enables Apply. Processing is set at the start of each check and is always
    /// replaced before OnDriverNameChange returns.
    /// </summary>
    enum NameState
    {
        Valid,
        Processing,
        NotLoggedIn,
        TooLong,
        TooShort,
        Inappropriate
    }

    #region MonoBehaviour methods
    void Awake()
    {
        CloseButton.CheckReferenceSet(this);
        ApplyButton.CheckReferenceSet(this);

        ProfilePictureImage.CheckReferenceSet(this);

        DriverNameInputField.CheckReferenceSet(this);
        PlayerNameFeedbackText.CheckReferenceSet(this);
    }

    void OnEnable()
    {
        CloseButton.onClick.AddListener(OnCloseButtonClick);
        MainBackgroundButton.onClick.AddListener(OnCloseButtonClick);
        ApplyButton.onClick.AddListener(OnApplyButtonClick);

        DriverNameInputField.onValueChanged.AddListener(OnDriverNameChange);
    }

    void Update()
    {
        if (IsShowing)
        {
            // Re-evaluated each frame, so the button follows _nameState without the change
            // handlers touching it.
            ApplyButton.interactable = _nameState == NameState.Valid;

            // Copies the home screen's profile picture every frame while showing, so a picture
            // change made elsewhere appears here too.
            ProfilePictureImage.sprite = TORBENIASingleton<UIManager>.Instance.HomeScreenUIInstance.ProfilePictureButton.image.sprite;
        }
    }

    void OnDisable()
    {
        CloseButton.onClick.RemoveListener(OnCloseButtonClick);
        ApplyButton.onClick.RemoveListener(OnApplyButtonClick);
        MainBackgroundButton.onClick.RemoveListener(OnCloseButtonClick);
        DriverNameInputField.onValueChanged.RemoveListener(OnDriverNameChange);
    }
    #endregion //MonoBehaviour methods

    #region public methods
    public void Show(bool state)
    {
        // Repeated calls with the same state do nothing, so the field is not reloaded while
        // already open.
        if (IsShowing == state)
        {
            return;
        }

        IsShowing = state;
		
        MainBackgroundButton.gameObject.SetActive(state);

        // Runs for both showing and hiding, so the field and feedback are reset from the saved
        // preferences each time visibility changes.
        _currentPlayerName = TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;
        DriverNameInputField.text = _currentPlayerName;
        DriverNameInputField.ActivateInputField();
        DriverNameInputField.interactable = PlayFabClientAPI.IsClientLoggedIn();
        PlayerNameFeedbackText.text = PlayFabClientAPI.IsClientLoggedIn() ? string.Empty : "Need to login before changing name.";
        
        // Set last, so a logged-in player starts in Valid with the stored name, and Apply stays
        // enabled until the first edit.
        _nameState = PlayFabClientAPI.IsClientLoggedIn() ? NameState.Valid : NameState.NotLoggedIn;
    }
    #endregion //public methods

    #region private methods
    private void OnDriverNameChange(string newDriverName)
    {   
        // Matches any character that is not an ASCII letter, digit or whitespace. Typing "Max!"
        // puts the field back to the last accepted name, and the state is left unchanged.
        var rgx = new Regex("[^a-zA-Z0-9\\s]");
        if (rgx.IsMatch(newDriverName))
        {
            DriverNameInputField.text = _currentPlayerName;
            return;
        }
        
        
        _nameState = NameState.Processing;
        // Trimmed before the length checks, so "  Ab  " counts as 2 characters and becomes
        // TooShort, and the trimmed form is what gets submitted.
        _currentPlayerName = newDriverName.Trim();

        PlayerNameFeedbackText.text = string.Empty;

        bool tooShort = _currentPlayerName.Length < MIN_PLAYER_NAME_LENGTH;
        if (tooShort)
        {
            PlayerNameFeedbackText.text = "Name too short";
            _nameState = NameState.TooShort;
            return;
        }

        bool tooLong = _currentPlayerName.Length >= MAX_PLAYER_NAME_LENGTH;
        if (tooLong)
        {
            PlayerNameFeedbackText.text = "Name is too long";
            _nameState = NameState.TooLong;
            return;
        }

        // Only reached once the length is in range. The driver-name loop below is skipped when a
        // bad word was already found.
        bool containsBWF = BWFManager.Contains(_currentPlayerName, ManagerMask.BadWord);
        bool nameInAppropriate = containsBWF;

        if (!nameInAppropriate)
        {
            foreach (FSGDriver driver in TORBENIASingleton<ApplicationManager>.Instance.RegisteredDrivers)
            {
                // A case-sensitive exact match with any registered driver's RealName is treated
                // the same as a bad word.
                if (string.Equals(driver.RealName, _currentPlayerName))
                {
                    nameInAppropriate = true;
                    break;
                }
            }
        }
        
        if (nameInAppropriate)
        {
            PlayerNameFeedbackText.text = "Name not appropriate";
            // Only this failure plays the error sound; length failures only change the text.
            TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
            _nameState = NameState.Inappropriate;
            return;
        }
        
        _nameState = NameState.Valid;
    }

    private void OnApplyButtonClick()
    {
        // Does nothing when logged out, although Update already keeps the button disabled unless
        // the state is Valid.
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            if (string.Equals(TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName, _currentPlayerName))
            {
                // An unchanged name skips the network call but still goes through the success
                // path, so the close, sound and success analytics all happen.
                OnNameChangeCallback("Success");
            }

            else
            {
                TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
                PlayerNameFeedbackText.text = "Updating player name...";
                // The "Updating" text stays until PlayFabManager invokes OnNameChangeCallback.
                TORBENIASingleton<PlayFabManager>.Instance.SetPlayerDisplayName(_currentPlayerName, OnNameChangeCallback);
            }
        }
    }

    private void OnCloseButtonClick()
    {
        // Only a warning; closing still goes ahead.
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            TORBENIA.Log.TORBENIADebug.LogWarningFormat("Not registering name change as player is not logged in.");
        }

        // Analytics are sent only for Inappropriate, TooShort and TooLong. Valid, Processing and
        // NotLoggedIn send nothing from here.
        switch (_nameState)
        {
            case NameState.Inappropriate:
                TORBENIASingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnNameChangeResult, new AnalyticsDict() { { AnalyticsConstants.State, AnalyticsConstants.NameChangeStates.BadWord.ToString() } });
                break;
            case NameState.TooShort:
                TORBENIASingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnNameChangeResult, new AnalyticsDict() { { AnalyticsConstants.State, AnalyticsConstants.NameChangeStates.TooShort.ToString() } });
                break;
            case NameState.TooLong:
                TORBENIASingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnNameChangeResult, new AnalyticsDict() { { AnalyticsConstants.State, AnalyticsConstants.NameChangeStates.TooLong.ToString() } });
                break;
        }

        // Returns to the home screen if that opened this screen; every other origin goes back to
        // app settings.
        if (TORBENIASingleton<UIManager>.Instance.PreviousUIScreen == UIManager.UIScreen.HomeScreen)
        {
            TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.HomeScreen);
        }

        else
        {
            TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.AppSettingsScreen);
        }

        TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
    }

    private void OnNameChangeCallback(string resultMessage)
    {
        // Only the exact string "Success" counts as success, which is also what OnApplyButtonClick
        // passes for an unchanged name.
        if (resultMessage.Equals("Success"))
        {
            // Closes first. The state is normally Valid here, so the close sends no failure
            // analytics before the success event below.
            OnCloseButtonClick();
            PlayerNameFeedbackText.text = string.Empty;
            TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.success);
            TORBENIASingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnNameChangeResult, new AnalyticsDict() { { AnalyticsConstants.State, AnalyticsConstants.NameChangeStates.Success.ToString() } });
        }

        else
        {
            // A case-insensitive substring check picks the more specific message. Both failure
            // messages report PFFailed to analytics.
            if (resultMessage.ToLower().Contains("not available"))
            {
                PlayerNameFeedbackText.text = "Name not available. Try another one.";
            }
            else
            {
                PlayerNameFeedbackText.text = "Failed upating player name";
            }
            TORBENIASingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnNameChangeResult, new AnalyticsDict() { { AnalyticsConstants.State, AnalyticsConstants.NameChangeStates.PFFailed.ToString() } });
            TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
        }
    }
    #endregion //private methods
}
