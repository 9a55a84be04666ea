/*
 * Runs the top bar, which holds home, restart-race and app-settings buttons and a warning icon
 * shown while internet access is not verified. Show picks which buttons appear. Update, only while
 * showing, hides the whole bar during main-menu drags and pulses the icon's alpha. Button
 * listeners are added in OnEnable and removed in OnDisable in matching pairs, and the home and
 * restart handlers both stop the countdown sound and leave the Photon room.
 */
using UnityEngine;
using UnityEngine.UI;
using FSG.Util;
using System.Collections.Generic;

public class TopBarUI : UIScreen
{
    public Image WifiIcon;
    public Button HomeButton;
    public Button RestartRaceButton;
    public Button AppSettingsButton;

    public CanvasGroup TopBarCanvasGroup;

    /// <summary>
    /// Captured in Awake so the pulse changes only the alpha and keeps the icon's own colour.
    /// </summary>
    private Color _wifiImageStartColor;

    /// <summary>
    /// Time.time is divided by _glowSpeed, so a larger value slows the pulse. _glowAlphaAddition
    /// lifts the pulse's 0 to 0.4 range to an alpha of 0.5 to 0.9.
    /// </summary>
    private const float _glowSpeed = 0.6f;
    private const float _glowAlphaAddition = 0.5f;

    private void Awake()
    {
        MonobehaviourHelpers.CheckReferenceSet(this, WifiIcon);
        MonobehaviourHelpers.CheckReferenceSet(this, HomeButton);
        _wifiImageStartColor = WifiIcon.color;
        MonobehaviourHelpers.CheckReferenceSet(this, RestartRaceButton);
        MonobehaviourHelpers.CheckReferenceSet(this, AppSettingsButton);

        MonobehaviourHelpers.CheckReferenceSet(this, TopBarCanvasGroup);
    }

    void OnEnable()
    {
        HomeButton.onClick.AddListener(OnHomeButtonClicked);
        RestartRaceButton.onClick.AddListener(OnRestartRaceButtonClicked);
        AppSettingsButton.onClick.AddListener(OnAppSettingsButtonClicked);
    }

    void Update()
    {
        if (!IsShowing) return;

        // Alpha 0 hides the bar while the scrollable main menu is being dragged, and it returns to
        // 1 as soon as dragging stops.
        TopBarCanvasGroup.alpha = (FSGSingleton<UIManager>.Instance.ScrollableMainMenuInstance.IsDragging) ? 0 : 1;

        bool isConnected = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;

        WifiIcon.gameObject.SetActive(!isConnected);

        if (!isConnected)
        {
            // PingPong runs from 0 to 0.4 and back. Divided by 0.6, each half takes 0.24 seconds,
            // so one full pulse lasts 0.48 seconds.
            float glow = Mathf.PingPong(Time.time / _glowSpeed, 0.4f);
            WifiIcon.color = new Color(_wifiImageStartColor.r, _wifiImageStartColor.g, _wifiImageStartColor.b, glow + _glowAlphaAddition);
        }
    }

    void OnDisable()
    {
        HomeButton.onClick.RemoveListener(OnHomeButtonClicked);
        RestartRaceButton.onClick.RemoveListener(OnRestartRaceButtonClicked);
        AppSettingsButton.onClick.RemoveListener(OnAppSettingsButtonClicked);
    }

    public void Show(bool state, bool showHome = false, bool showAppsettings = false, bool showRestartRace = false)
    {
        // Unlike StatisticsUI.Show, this has no early return, so every call reapplies the button
        // visibility.
        IsShowing = state;

        HomeButton.gameObject.SetActive(showHome);
        AppSettingsButton.gameObject.SetActive(showAppsettings);
        // Restart appears only when it is asked for and a PlayerAPI instance exists, which is the
        // same test OnHomeButtonClicked uses for being in a race.
        RestartRaceButton.gameObject.SetActive(showRestartRace && (FSGSingleton<PlayerAPI>.Instance != null));

        MainBackgroundButton.gameObject.SetActive(state);
    }

    private void OnHomeButtonClicked()
    {
        FSGSingleton<AudioManager>.Instance.StopSound(SoundNames.startRace321);

        // If we are during a race, exit
        if (FSGSingleton<PlayerAPI>.Instance != null)
        {
            FSGSingleton<ApplicationManager>.Instance.IsPaused = false;
            FSGSingleton<ApplicationManager>.Instance.ExitRace(false, false, true);
        }
        else
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.HomeScreen);
        }
        // This early-quit event is sent from both branches, carrying the last race mode, the last
        // played car type and the AI difficulty from saved preferences.
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnRaceEarlyQuit, new Dictionary<string, object>(){
                            { AnalyticsConstants.RaceMode, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode.ToString() },
                            { AnalyticsConstants.SelectedCarType, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType.ToString() },
                            { AnalyticsConstants.SelectedAIDifficulty, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.AIDifficultyLevel.ToString() }
                        });
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
        FSGPunSingleton<PhotonManager>.Instance.LeaveRoom();
    }

    private void OnAppSettingsButtonClicked()
    {
        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.AppSettingsScreen);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.AccessAppSettings);
    }

    private void OnRestartRaceButtonClicked()
    {
        FSGSingleton<AudioManager>.Instance.StopSound(SoundNames.startRace321);
        FSGSingleton<ApplicationManager>.Instance.RestartGame();
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
        FSGPunSingleton<PhotonManager>.Instance.LeaveRoom();
    }
}
