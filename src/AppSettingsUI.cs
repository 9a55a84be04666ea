/*
 * Runs the settings screen. Awake checks the inspector references and sets the slider ranges,
 * OnEnable subscribes one handler per widget, and OnDisable removes that same set. Clicks go to
 * singleton managers for preferences, audio, analytics, Facebook and screen navigation. Show
 * changes visibility, closes the customer support panel and, when opening, calls RefreshVisuals to
 * copy stored settings into the widgets. The customer support panel submits through a More
 * Effective Coroutines routine whose handle is kept so that ResetCustomerSupport can stop it
 * whenever the panel opens or closes.
 */
using UnityEngine;
using UnityEngine.UI;
using FSG.Log.Requests;
using FSG.Util;
using FSG.Log;
using FSG.Log.Responses;
using System;
using System.Collections.Generic;
using MovementEffects;
using System.Collections;

public class AppSettingsUI : UIScreen
{
    // Inspector References
    #region Inspector References
    #region Login and Name
    [Header("Login and Name")]
    public Button ApplyButton;
	public Button FBLoginButton;
	public Text FBLoginButtonText;
	public Button ChangeNameButton;
	public Text PlayerNameText;
	public Image ProfilePictureImage;
    #endregion

    #region Music and SFX
    [Header("Music and SFX")]
    public Sprite MusicOnSprite;
    public Sprite MusicOffSprite;
    public Slider MusicVolumeSlider;
    public Button MusicVolumeButton;
    public Text MusicVolumeSliderText;
    public Slider SFXVolumeSlider;
    public Button SFXVolumeButton;
    public Text SFXVolumeSliderText;
    #endregion

    #region Misc Buttons
    [Header("Misc Buttons")]
    public Text PlayFabID;
    public Text AppVersionText;
    public Button CreditsButton;
    public Button SendLogsButton;
    public Button FSGLogoButton;
    public Button AlmenexLogoButton;
    public Button RestartCareerButton;
    #endregion

    #region Notifications Toggle
    [Header("Notifications Toggle")]
    public Toggle NotificationToggle;
    #endregion

    #region Customer Support
    [Header("Customer Support")]
    public Text SendingLogsText;
    public GameObject CustomerSupportBackgroundScreen;
    public GameObject CustomerSupportSendLogsScreen;
    public GameObject CustomerSupportOnSuccessBackground;
    public GameObject CustomerSupportOnErrorBackground;
    public Dropdown CustomerSupportReasonDropdown;
    public Dropdown CustomerSupportFeatureDropdown;
    public InputField CustomerSupportCommentsField;
    public InputField CustomerSupportEmailField;
    public Button CustomerSupportSubmitButton;
    public Button CustomerSupportQuitButton;
    public Button FailedSendCloseButton;
    public Button SuccessSendCloseButton;
    public Button CloseCSBackgroundButton;
    #endregion

    #region Credits
    [Header("Credits")]
    public GameObject CreditsGameObject;
    public Button CreditsCloseButton;
    #endregion
    #endregion

    /// <summary>
    /// Handle of the most recent submit routine. It is overwritten on each submit click and passed
    /// to Timing.KillCoroutines in ResetCustomerSupport.
    /// </summary>
    CoroutineHandle _customerSupportSubmitRoutine;

    /// <summary>
    /// Unity calls Awake before OnEnable, so the slider ranges below are set before any slider
    /// handler is subscribed.
    /// </summary>
    void Awake()
    {
        this.CheckReferenceSet(ApplyButton);
        this.CheckReferenceSet(FBLoginButton);
        this.CheckReferenceSet(FBLoginButtonText);
        this.CheckReferenceSet(ChangeNameButton);
        this.CheckReferenceSet(PlayerNameText);
        this.CheckReferenceSet(ProfilePictureImage);
        this.CheckReferenceSet(MusicVolumeSlider);
        this.CheckReferenceSet(MusicVolumeButton);
        this.CheckReferenceSet(MusicVolumeSliderText);
        this.CheckReferenceSet(MusicOnSprite);
        this.CheckReferenceSet(MusicOffSprite);
        this.CheckReferenceSet(SFXVolumeSlider);
        this.CheckReferenceSet(SFXVolumeButton);
        this.CheckReferenceSet(SFXVolumeSliderText);
        this.CheckReferenceSet(PlayFabID);
        this.CheckReferenceSet(AppVersionText);
        this.CheckReferenceSet(CreditsButton);
        this.CheckReferenceSet(SendLogsButton);
        this.CheckReferenceSet(NotificationToggle);
        this.CheckReferenceSet(FSGLogoButton);
        this.CheckReferenceSet(AlmenexLogoButton);
        this.CheckReferenceSet(RestartCareerButton);
        this.CheckReferenceSet(SendingLogsText);
        this.CheckReferenceSet(CloseCSBackgroundButton);
        this.CheckReferenceSet(CustomerSupportBackgroundScreen);
        this.CheckReferenceSet(CustomerSupportSendLogsScreen);
        this.CheckReferenceSet(CustomerSupportOnSuccessBackground);
        this.CheckReferenceSet(CustomerSupportOnErrorBackground);
        this.CheckReferenceSet(CustomerSupportReasonDropdown);
        this.CheckReferenceSet(CustomerSupportFeatureDropdown);
        this.CheckReferenceSet(CustomerSupportCommentsField);
        this.CheckReferenceSet(CustomerSupportEmailField);
        this.CheckReferenceSet(CustomerSupportSubmitButton);
        this.CheckReferenceSet(CustomerSupportQuitButton);
        this.CheckReferenceSet(CreditsGameObject);
        this.CheckReferenceSet(CreditsCloseButton);
        this.CheckReferenceSet(FailedSendCloseButton);
        this.CheckReferenceSet(SuccessSendCloseButton);

        // Setting up sliders
        this.SFXVolumeSlider.minValue = 0;
        // Both sliders span 0 to 100. A Unity Slider clamps assigned values into its range, so any
        // stored volume outside 0..100 is shown clamped.
        this.MusicVolumeSlider.minValue = 0;
        this.SFXVolumeSlider.maxValue = 100;
        this.MusicVolumeSlider.maxValue = 100;
    }

    #region Event Subscriptions
    /// <summary>
    /// UnityEvent.AddListener does not skip duplicates. Every listener added here must therefore be
    /// removed in OnDisable with the same method group, or each disable/enable cycle would add
    /// another copy. MainBackgroundButton shares OnApplyButtonClick, so tapping the background acts
    /// like Apply, and four separate buttons all close customer support.
    /// </summary>
    void OnEnable()
    {
        this.ApplyButton.onClick.AddListener(OnApplyButtonClick);
        this.MainBackgroundButton.onClick.AddListener(OnApplyButtonClick);
        this.FBLoginButton.onClick.AddListener(OnFBLoginButtonClick);
        this.ChangeNameButton.onClick.AddListener(OnChangeNameButtonClick);
        this.NotificationToggle.onValueChanged.AddListener(OnNotificationToggleValueChanged);
        this.SFXVolumeButton.onClick.AddListener(OnSFXButtonClicked);
        this.MusicVolumeButton.onClick.AddListener(OnMusicVolumeButtonClicked);
        this.SFXVolumeSlider.onValueChanged.AddListener(OnSFXVolumeSliderChanged);
        this.MusicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeSliderChanged);
        this.CreditsButton.onClick.AddListener(OnCreditsButtonClicked);
        this.FSGLogoButton.onClick.AddListener(OnFSGLogoButtonClicked);
        this.SendLogsButton.onClick.AddListener(OnSendLogsButtonClicked);
        this.AlmenexLogoButton.onClick.AddListener(OnAlmenexLogoButtonClicked);
        this.CreditsCloseButton.onClick.AddListener(OnCreditsCloseButtonClicked);
        this.RestartCareerButton.onClick.AddListener(OnRestartCareerButtonClicked);
        this.FailedSendCloseButton.onClick.AddListener(OnCustomerSupportQuitClicked);
        this.SuccessSendCloseButton.onClick.AddListener(OnCustomerSupportQuitClicked);
        this.CustomerSupportQuitButton.onClick.AddListener(OnCustomerSupportQuitClicked);
        this.CustomerSupportSubmitButton.onClick.AddListener(OnCustomerSupportSubmitClicked);
        this.CloseCSBackgroundButton.onClick.AddListener(OnCustomerSupportQuitClicked);
        this.CustomerSupportReasonDropdown.onValueChanged.AddListener(OnSupportReasonValueChanged);
        this.CustomerSupportFeatureDropdown.onValueChanged.AddListener(OnFeatureReasonValueChanged);
    }

    /// <summary>
    /// Mirrors OnEnable one for one. Any listener added there needs a matching removal here.
    /// </summary>
    void OnDisable()
    {
        this.ApplyButton.onClick.RemoveListener(OnApplyButtonClick);
        this.MainBackgroundButton.onClick.RemoveListener(OnApplyButtonClick);
        this.FBLoginButton.onClick.RemoveListener(OnFBLoginButtonClick);
        this.ChangeNameButton.onClick.RemoveListener(OnChangeNameButtonClick);
        this.NotificationToggle.onValueChanged.RemoveListener(OnNotificationToggleValueChanged);
        this.SFXVolumeButton.onClick.RemoveListener(OnSFXButtonClicked);
        this.MusicVolumeButton.onClick.RemoveListener(OnMusicVolumeButtonClicked);
        this.SFXVolumeSlider.onValueChanged.RemoveListener(OnSFXVolumeSliderChanged);
        this.MusicVolumeSlider.onValueChanged.RemoveListener(OnMusicVolumeSliderChanged);
        this.FSGLogoButton.onClick.RemoveListener(OnFSGLogoButtonClicked);
        this.CreditsButton.onClick.RemoveListener(OnCreditsButtonClicked);
        this.SendLogsButton.onClick.RemoveListener(OnSendLogsButtonClicked);
        this.AlmenexLogoButton.onClick.RemoveListener(OnAlmenexLogoButtonClicked);
        this.CreditsCloseButton.onClick.RemoveListener(OnCreditsCloseButtonClicked);
        this.RestartCareerButton.onClick.RemoveListener(OnRestartCareerButtonClicked);
        this.FailedSendCloseButton.onClick.RemoveListener(OnCustomerSupportQuitClicked);
        this.SuccessSendCloseButton.onClick.RemoveListener(OnCustomerSupportQuitClicked);
        this.CustomerSupportQuitButton.onClick.RemoveListener(OnCustomerSupportQuitClicked);
        this.CustomerSupportSubmitButton.onClick.RemoveListener(OnCustomerSupportSubmitClicked);
        this.CloseCSBackgroundButton.onClick.RemoveListener(OnCustomerSupportQuitClicked);
        this.CustomerSupportReasonDropdown.onValueChanged.RemoveListener(OnSupportReasonValueChanged);
        this.CustomerSupportFeatureDropdown.onValueChanged.RemoveListener(OnFeatureReasonValueChanged);
    }

    #endregion

    #region Actions
    /// <summary>
    /// Calling with the current state returns early, so a repeat call neither resets the support
    /// form nor refreshes the widgets.
    /// </summary>
    public void Show(bool state)
    {
        if (this.IsShowing == state) return;
        this.IsShowing = state;

        // Runs on both show and hide. The support panel therefore never survives a visibility
        // change, and a pending submit routine is killed.
        ShowCustomerSupport(false);

        if (this.IsShowing)
        {
            RefreshVisuals();
        }

        this.MainBackgroundButton.gameObject.SetActive(state);
    }

    /// <summary>
    /// Only navigates back and plays a sound. Settings are persisted as each widget changes, not
    /// here.
    /// </summary>
    void OnApplyButtonClick()
    {
        FSGSingleton<UIManager>.Instance.ShowPreviousScreen();
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
    }

	void OnChangeNameButtonClick(){
		FSGSingleton<UIManager>.Instance.ShowUI (UIManager.UIScreen.NameEntry);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, this.ChangeNameButton);
	}

	/// <summary>
	/// The label changes at once to a progress text, and the button is disabled below. Only the
	/// 10-second timer restores them, through RefreshVisuals, which recomputes the label from
	/// FB.IsLoggedIn at that moment.
	/// </summary>
	void OnFBLoginButtonClick(){
		if (Facebook.Unity.FB.IsLoggedIn)
		{
            FBLoginButtonText.text = string.Format("Logging out...");
            FSGSingleton<FacebookManager>.Instance.Logout();
        }
        else
        {
            FBLoginButtonText.text = string.Format("Logging in...");

            FSGSingleton<FacebookManager>.Instance.LinkPFWithFB(delegate {
                FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnLinkFacebook, new Dictionary<string, object>() { { AnalyticsConstants.State, AnalyticsConstants.FacebookLinkAnalyticsStates.Success.ToString() } });
                FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.success);
            }, delegate (FSGErrorCode error) {
                FSGDebug.LogFormat("Error : {0}", error.Description());
                // An already-claimed Facebook account opens the LinkError screen and sets the
                // FacebookManager state to LinkPFWithFB. Every other error only plays the error
                // sound.
                if (error == FSGErrorCode.PF_FBAccountAlreadyClaimed)
                {
                    FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.LinkError);
                    FSGSingleton<FacebookManager>.Instance.State = FacebookManager.FBState.LinkPFWithFB;
                }
                else
                {
                    FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
                }
            });
        }

        this.FBLoginButton.interactable = false;
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
        // This WaitThan handle is discarded, so nothing in this class can cancel the timer once it
        // starts.
        Timing.RunCoroutine(WaitThan(10.0f, delegate {
            RefreshVisuals();
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.success);
        }));
	}

    /// <summary>
    /// Fires both for user drags and for the programmatic set in OnMusicVolumeButtonClicked. A
    /// button click therefore also saves the value and plays the slider sound.
    /// </summary>
    void OnMusicVolumeSliderChanged(float value)
    {
        RefreshMusicVolumeSliderVisuals();
        FSGSingleton<PlayerPreferencesManager>.Instance.SetMusicVolume(value);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, this.MusicVolumeSlider);
    }

    /// <summary>
    /// Starts from the stored preference, not the slider. Assigning MusicVolumeSlider.value then
    /// fires OnMusicVolumeSliderChanged, which is what saves the new volume.
    /// </summary>
    void OnMusicVolumeButtonClicked()
    {
        float musicVolumeValue = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.MusicVolume;
        MusicVolumeSlider.value = NumberRangeUtil.GetNextValue(musicVolumeValue, MusicVolumeSlider.maxValue);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, MusicVolumeButton);
    }

	/// <summary>
	/// Same flow as the music slider: refresh the label and icon, save the preference, then play
	/// the slider sound.
	/// </summary>
	void OnSFXVolumeSliderChanged(float value){
        RefreshSFXVolumeSliderVisuals();
        FSGSingleton<PlayerPreferencesManager>.Instance.SetSFXVolume(value);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.slider, this.SFXVolumeSlider);
    }

    /// <summary>
    /// Uses the same stepping as the music button, and its assignment likewise saves through
    /// OnSFXVolumeSliderChanged.
    /// </summary>
    void OnSFXButtonClicked()
    {
        float sfxVolume = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.SFXVolume;
        SFXVolumeSlider.value = NumberRangeUtil.GetNextValue(sfxVolume, SFXVolumeSlider.maxValue);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, SFXVolumeButton);
    }

    void OnCreditsButtonClicked()
    {
        CreditsGameObject.SetActive(true);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.AccessCredits);
    }

    void OnCreditsCloseButtonClicked()
    {
        CreditsGameObject.SetActive(false);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
    }

    /// <summary>
    /// ShowCustomerSupport(true) also resets the form, so each visit starts with the first reason
    /// and feature selected and empty comments.
    /// </summary>
    void OnSendLogsButtonClicked()
    {
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
        ShowCustomerSupport(true);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.AccessContactCS);
	}

    /// <summary>
    /// Exactly one of the pair is visible: true shows the submit button, false shows the sending
    /// text.
    /// </summary>
    void ToggleSendLogsButton(bool showSend)
    {
        SendingLogsText.gameObject.SetActive(!showSend);
        CustomerSupportSubmitButton.gameObject.SetActive(showSend);
    }

    /// <summary>
    /// Runs under More Effective Coroutines, not a Unity coroutine; ResetCustomerSupport kills it,
    /// so closing the panel during the wait sends nothing.
    /// </summary>
    IEnumerator<float> OnCustomerSupportSubmitClickedRoutine()
    {
        // The panel switches to its sending state before the delay, and both submit and quit stay
        // disabled until a response callback or a reset re-enables quit.
        ToggleSendLogsButton(false);

        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
        CustomerSupportSubmitButton.interactable = false;
        CustomerSupportQuitButton.interactable = false;

        // The fields are read after this wait, so edits made during the 1.5 seconds are included
        // in the request.
        yield return Timing.WaitForSeconds(1.5f);

        string deviceName = FSGSingleton<ApplicationManager>.Instance.DeviceName;
        // The null-or-empty test runs on the untrimmed text. Input of "  " therefore trims to an
        // empty string rather than becoming "None", while a truly empty field becomes "None".
        string email = string.IsNullOrEmpty(CustomerSupportEmailField.text) ? "None" : CustomerSupportEmailField.text.Trim();
        string comments = string.IsNullOrEmpty(CustomerSupportCommentsField.text) ? "None" : CustomerSupportCommentsField.text.Trim();

        LogsServiceSubmissionRequest request = new LogsServiceSubmissionRequest();

        request.projectCode = "SC";
        request.serviceURL = GameConstants.DEBUG_MANAGER_LOG_SUBMISSION_URL;
        request.playerId = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayFabId;
        request.playerDisplayName = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;
        // For email "x" and comment "hi" this gives "Contact Email:", a newline, "x", two
        // newlines, "Comment:", a newline and then "'hi'".
        request.body = string.Format("Contact Email:{0}{1}{0}{0}Comment:{0}'{2}'", Environment.NewLine, email, comments);
        // Each dropdown's options list is indexed by its current value. ResetCustomerSupport sets
        // that value to 0, so each dropdown needs at least one option.
        request.subject = string.Format("[DT-SC Logs - v{0}] - '{1}' '{2} - {3}'", Application.version, 
                                                                         deviceName, 
                                                                         CustomerSupportReasonDropdown.options[CustomerSupportReasonDropdown.value].text,
                                                                         CustomerSupportFeatureDropdown.options[CustomerSupportFeatureDropdown.value].text);

        // The routine ends right after this call. Killing it after this point does not cancel the
        // request, and the callbacks can still run after the panel has closed. On success,
        // SendLogsButton stays disabled for 15 seconds, so the support panel cannot be reopened
        // from this screen during that time.
        FSGDebugManager.Instance.SendLogs(request, delegate (LogsServiceSubmissionResponse response) {
            CustomerSupportSendLogsScreen.SetActive(false);
            CustomerSupportQuitButton.interactable = true;
            CustomerSupportOnSuccessBackground.SetActive(true);
            CustomerSupportSendLogsScreen.SetActive(false);
            SendLogsButton.interactable = false;
            Timing.RunCoroutine(WaitThan(15.0f, delegate {
                SendLogsButton.interactable = true;
            }));
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.success);
            FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.ContactCS, new Dictionary<string, object>() { { AnalyticsConstants.State, AnalyticsConstants.Success } });
        }, delegate (LogsServiceSubmissionResponse errorResponse) {
            CustomerSupportSendLogsScreen.SetActive(false);
            CustomerSupportQuitButton.interactable = true;
            CustomerSupportOnErrorBackground.SetActive(true);
            CustomerSupportSendLogsScreen.SetActive(false);
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
            FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.ContactCS, new Dictionary<string, object>() { { AnalyticsConstants.State, AnalyticsConstants.Failed } });
        });

        yield break;
    }

    /// <summary>
    /// Every click starts a new routine and replaces the stored handle. A second routine is only
    /// prevented because the routine's first steps disable the submit button.
    /// </summary>
    void OnCustomerSupportSubmitClicked()
    {
        _customerSupportSubmitRoutine = Timing.RunCoroutine(OnCustomerSupportSubmitClickedRoutine());
    }

	/// <summary>
	/// Shared by the quit, background and both result-close buttons. ShowCustomerSupport(false)
	/// kills any pending submit and clears the form.
	/// </summary>
	void OnCustomerSupportQuitClicked(){
        ShowCustomerSupport(false);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
    }

    /// <summary>
    /// Also fires when RefreshVisuals assigns NotificationToggle.isOn a different value, because
    /// the Toggle setter raises onValueChanged. Opening the screen can therefore send this
    /// analytics event and play a sound.
    /// </summary>
    void OnNotificationToggleValueChanged(bool state)
    {
        FSGSingleton<LocalNotificationManager>.Instance.LocalNotificationsEnabled = state;
        FSGSingleton<AudioManager>.Instance.PlaySound(state ? SoundNames.success : SoundNames.error);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.ChangedNotificationsState, new Dictionary<string, object> { { AnalyticsConstants.State, state ? AnalyticsConstants.On : AnalyticsConstants.Off } });
    }

    void OnRestartCareerButtonClicked()
    {
        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.ResetCareerModeScreen);
    }
    #endregion

    #region Helper
	/// <summary>
	/// Copies current state from the managers into the widgets. The profile sprite is taken from
	/// the home screen's ProfilePictureButton, so HomeScreenUIInstance must exist when this runs.
	/// Re-enabling FBLoginButton here also ends the lockout set in OnFBLoginButtonClick early.
	/// </summary>
	void RefreshVisuals(){
        ChangeNameButton.interactable = true;
        AppVersionText.text = string.Format("V {0}", Application.version);
		PlayFabID.text = string.Format("ID: {0}", FSGSingleton<PlayFabManager>.Instance.PFID);
		ProfilePictureImage.sprite = FSGSingleton<UIManager>.Instance.HomeScreenUIInstance.ProfilePictureButton.image.sprite;
        // Values are set through SliderHelpers.SilentValueChange, and the labels are refreshed
        // explicitly afterwards. This avoids going through the change handlers, which would also
        // save preferences and play the slider sound.
        SliderHelpers.SilentValueChange(SFXVolumeSlider, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.SFXVolume);
        RefreshSFXVolumeSliderVisuals();
        SliderHelpers.SilentValueChange(MusicVolumeSlider, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.MusicVolume);
        RefreshMusicVolumeSliderVisuals();
        PlayerNameText.text = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;
        FBLoginButton.interactable = true;
        bool isLoggedIn = Facebook.Unity.FB.IsLoggedIn;
        FBLoginButtonText.text = string.Format("{0}", isLoggedIn ? "Log out of Facebook" : "Log in to Facebook");
        // Read after the volume sliders. This assignment can trigger
        // OnNotificationToggleValueChanged if the toggle differs from the stored state.
        NotificationToggle.isOn = FSGSingleton<LocalNotificationManager>.Instance.LocalNotificationsEnabled;
    }

    /// <summary>
    /// Waits waitTime seconds under Timing and then invokes callback once. Both callers discard the
    /// returned handle, so ResetCustomerSupport does not stop these timers.
    /// </summary>
    IEnumerator<float> WaitThan(float waitTime, Action callback)
    {
        yield return Timing.WaitForSeconds(waitTime);
        callback();
        yield break;
    }

	/// <summary>
	/// Resets first, so both opening and closing clear the form and result panels. The background
	/// is turned on only when opening, because the reset has already turned it off for closing.
	/// </summary>
	public void ShowCustomerSupport(bool state){

        ResetCustomerSupport();
        CustomerSupportSendLogsScreen.SetActive(state);
        
        if(state)
        {
            CustomerSupportBackgroundScreen.SetActive(true);
            CustomerSupportSubmitButton.interactable = true;
        }
	}

    /// <summary>
    /// Gives only audio feedback. The selected option is read when the request is built.
    /// </summary>
    void OnFeatureReasonValueChanged(int optionIndex)
    {
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
    }

    /// <summary>
    /// Gives only audio feedback, like the feature dropdown.
    /// </summary>
    void OnSupportReasonValueChanged(int optionIndex)
    {
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
    }

    /// <summary>
    /// The routine is killed first, so a pending submit cannot disable the buttons after they are
    /// re-enabled below. The email field is not cleared here.
    /// </summary>
    void ResetCustomerSupport()
    {
        Timing.KillCoroutines(_customerSupportSubmitRoutine);
        CustomerSupportQuitButton.interactable = true;
        ToggleSendLogsButton(true);
        CustomerSupportReasonDropdown.value = 0;
        CustomerSupportFeatureDropdown.value = 0;
        CustomerSupportCommentsField.text = string.Empty;
        CustomerSupportBackgroundScreen.SetActive(false);
        CustomerSupportOnErrorBackground.SetActive(false);
        CustomerSupportOnSuccessBackground.SetActive(false);
    }

    /// <summary>
    /// Opens a fixed page in InAppBrowser.
    /// </summary>
    void OnFSGLogoButtonClicked()
    {
        InAppBrowser.OpenURL("http://www.studio.example/");
    }

    /// <summary>
    /// Opens a different fixed page in InAppBrowser, the same way as the other logo button.
    /// </summary>
    void OnAlmenexLogoButtonClicked()
    {
        InAppBrowser.OpenURL("http://www.partner-app.example/");
    }

    /// <summary>
    /// Shows the slider value as colored rich text, for example 75 becomes "SFX: " followed by 75
    /// in color. The icon uses the On sprite above 0 and the Off sprite at 0.
    /// </summary>
    void RefreshSFXVolumeSliderVisuals()
    {
        SFXVolumeSliderText.text = string.Format("SFX: <color=#e9a70c>{0}</color>", SFXVolumeSlider.value);
        SFXVolumeButton.image.sprite = SFXVolumeSlider.value > 0 ? MusicOnSprite : MusicOffSprite;
    }

    /// <summary>
    /// Same formatting and icon rule as the SFX label, applied to the music slider.
    /// </summary>
    void RefreshMusicVolumeSliderVisuals()
    {
        MusicVolumeSliderText.text = string.Format("Music: <color=#e9a70c>{0}</color>", MusicVolumeSlider.value);
        MusicVolumeButton.image.sprite = MusicVolumeSlider.value > 0 ? MusicOnSprite : MusicOffSprite;
    }

    #endregion
}
