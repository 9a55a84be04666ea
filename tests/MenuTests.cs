/*
 * Exercises the main menu through click, drag, toggle, key, slide, type and wait commands, and
 * checks screens, widget positions, texts, the audio mixer and saved preferences. Each test begins
 * with StartToHome, and several start again partway through to check what was saved. Helpers read
 * a text, read a toggle's state, and count how often AudioManager recorded a given sound. Tests
 * that change the platform or the simulated reachability restore it in a finally block so later
 * tests are not affected.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Screen = UIManager.UIScreen;

/// <summary>The main menu pages, bars and keys, the Home and statistics screens, settings and name entry.</summary>
public class MenuTests : GameTest
{
    static string Shown(string path) => Game.Find<Text>(path).text;
    static bool On(string tab) => Game.Find<Toggle>(tab).isOn;
    /// <summary>
    /// Counts every entry in PlayedSounds for the sound, so a test can compare the count before and
    /// after an action.
    /// </summary>
    static int Played(SoundNames sound) => AudioManager.Instance.PlayedSounds.Count(s => s == sound);

    [Fact]
    public void DragTabsAndTopBarMoveBetweenPages()
    {
        StartToHome();
        var menu = UIManager.Instance.ScrollableMainMenuInstance.transform;
        // Pages sit 800 units apart. A drag of -400 from Home moves one page, so the menu settles
        // at -800 on SinglePlayer.
        Run("drag ScrollableMainMenu -400");
        Assert.Equal(Screen.SinglePlayer, Game.Screen);
        Assert.True(On("SinglePlayerTab") && !On("HomeScreenTab"));
        Assert.Equal(-800, menu.localPosition.x);
        // The bottom bar's highlight follows the page to -100, compared to three decimal places.
        Assert.Equal(-100, UIManager.Instance.BottomBarUIInstance.HoveringSelectingRectTransform.localPosition.x, 3);
        Assert.True(UIManager.Instance.ParallaxUIInstance.Parallax1.localPosition.x < 0);

        // A -100 drag is too short to change page, so the menu snaps back to -800.
        Run("drag ScrollableMainMenu -100");
        Assert.Equal(Screen.SinglePlayer, Game.Screen);
        Assert.Equal(-800, menu.localPosition.x);

        Run("toggle CareerScreenTab");
        Assert.Equal(Screen.CareerScreen, Game.Screen);
        // The career tab jumps straight to -2400, three pages from Home. A +500 drag from there
        // moves back one page to the lobby.
        Assert.Equal(-2400, menu.localPosition.x);
        Run("drag ScrollableMainMenu 500");
        Assert.Equal(Screen.MultiPlayerLobby, Game.Screen);
        // Leaving the lobby takes its frame and bar along; coming back brings them again.
        var frame = UIManager.Instance.MultiplayerUIInstance.MainBackgroundButton.gameObject;
        var bar = UIManager.Instance.MultiPlayerBottomBarUIInstance.MainBackgroundButton.gameObject;
        Run("toggle HomeScreenTab");
        Assert.False(frame.activeSelf || bar.activeSelf);
        Run("toggle MultiPlayerLobbyTab");
        Assert.True(frame.activeSelf && bar.activeSelf);

        Run("click TopBarUI/MainBackgroundButton/AppSettingsButton");
        Assert.Equal(Screen.AppSettingsScreen, Game.Screen);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void OfflineIconFollowsReachability()
    {
        StartToHome();
        var icon = UIManager.Instance.TopBarUIInstance.WifiIcon;
        // The offline icon is hidden while the network is verified.
        Assert.False(icon.gameObject.activeSelf);
        try
        {
            InternetReachabilityVerifier.SimulatedStatus = InternetReachabilityVerifier.Status.Offline;
            Run("wait 1");
            Assert.True(icon.gameObject.activeSelf);
            // After a second offline the icon is shown and partly transparent.
            Assert.InRange(icon.color.a, 0.5f, 0.9f);
        }
        finally { InternetReachabilityVerifier.SimulatedStatus = InternetReachabilityVerifier.Status.NetVerified; }
        Run("wait 1");
        Assert.False(icon.gameObject.activeSelf);
    }

    [Fact]
    public void KeysReachTheFocusedScreen()
    {
        StartToHome();
        // On desktop, the right arrow turns the page from Home to SinglePlayer.
        Run("key RightArrow");
        Assert.Equal(Screen.SinglePlayer, Game.Screen);
        Run("key UpArrow");
        Run("key RightArrow");
        // Up and then right move the focus on the hot laps page to the race settings button.
        Assert.Equal("RaceSettingsSelectionButton", UIManager.Instance.HotLapsUIInstance.GetSelectedGameObject().name);
        Run("key Escape");

        Run("click HotLapsUI/TrackSelectionButton");
        // In track selection, right, Return, right leaves SunSet as the saved time of day.
        foreach (var key in new[] { "RightArrow", "Return", "RightArrow" }) Run("key " + key);
        Assert.Equal(GameConstants.DayNight.SunSet, PlayerPreferencesManager.Instance.Prefs.Tracks.LastPlayedTrackDayNight);
        // Each Escape goes back one level: out of track selection, back to SinglePlayer, then back
        // to Home.
        Run("key Escape");
        Run("key Escape");
        Assert.Equal(Screen.SinglePlayer, Game.Screen);
        Run("key Escape");
        Assert.Equal(Screen.HomeScreen, Game.Screen);

        Run("click HomeScreenUI/CarRenderTextureButton");
        var driver = PlayerPreferencesManager.Instance.Prefs.Cars.GetDriverForCarType(PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType);
        // On car selection, the left arrow switches the driver for the last played car type.
        Run("key LeftArrow");
        Assert.NotEqual(driver, PlayerPreferencesManager.Instance.Prefs.Cars.GetDriverForCarType(PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType));
        Run("key Escape");
        Assert.Equal(Screen.HomeScreen, Game.Screen);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void PhonesSwipeInsteadOfKeys()
    {
        try
        {
            Application.platform = RuntimePlatform.Android;
            StartToHome();
            // On Android the arrow key does not turn the page, because swipe controls are used
            // instead.
            Run("key RightArrow");
            Assert.Equal(Screen.HomeScreen, Game.Screen);
            Assert.True(InputManager.Instance.SwipeControls);
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
    }

    [Fact]
    public void HomeButtonsXpAndStatisticsComeFromTheStoredData()
    {
        StartToHome();
        // Each Home button opens its screen, and the matching close or apply button returns to
        // Home.
        foreach (var (button, screen, close) in new[] {
            ("LeaderboardsButton", Screen.LeaderboardsScreen, "CloseButtonMainScreen"),
            ("NamePlateButton", Screen.NameEntry, "NameEntryUI/MainBackgroundButton/CloseButton"),
            ("CarRenderTextureButton", Screen.CarSelection, "CarSelectionUI/MainBackgroundButton/ApplyButton") })
        {
            Run("click HomeScreenUI/" + button);
            Assert.Equal(screen, Game.Screen);
            Run("click " + close);
            Assert.Equal(Screen.HomeScreen, Game.Screen);
        }
        // The statistics button stays hidden until there are statistics to show.
        Assert.False(UIManager.Instance.HomeScreenUIInstance.StatsButton.gameObject.activeSelf);

        // Four races (first, first, second, fifth) with AI on the last played track and car, and 250 XP.
        PlayerPreferencesManager.Instance.SetRaceMode(GameConstants.RaceType.SinglePlayer);
        // Four single-player results: two firsts, one second and one fifth, each at 60 s.
        foreach (int position in new[] { 1, 1, 2, 5 }) PlayerStatisticsManager.Instance.AddStatistics(position, 60);
        ExperienceManager.Instance.AddPlayerExp(250);
        // Six seconds let the statistics and XP save before the restart reads them back.
        Run("wait 6");
        StartToHome();
        Assert.Equal("2", Shown("HomeScreenUI/ExpLevelText"));
        // 250 XP is level 2, shown against a target of 300.
        Assert.Equal("250 / 300", Shown("HomeScreenUI/ExpValueText"));

        Run("click HomeScreenUI/StatsButton");
        Run("wait 5");
        Assert.Equal(Screen.StatisticsScreen, Game.Screen);
        Assert.Equal("XP: 250", Shown("XPCountText"));
        Assert.Equal("XP Level: 2", Shown("XPLevelText"));
        Assert.Equal("4 races completed", Shown("RaceCompletedText"));
        // 20 laps over 4 races is 5 laps per race.
        Assert.Equal("20 laps completed", Shown("TotalLapsCompletedText"));
        Assert.Equal("0 minutes played", Shown("PlayTimeText"));
        // The fifth place counts under others, and no race ended third.
        Assert.Equal(new[] { "2", "1", "0", "1" }, new[] { "FirstPlaceWinsText", "SecondPlaceWinsText", "ThirdPlaceWinsText", "OthersPlaceWinsText" }.Select(Shown));
        // Two wins out of four races fill the first-place slider halfway.
        Assert.Equal(0.5f, UIManager.Instance.StatisticsUIInstance.FirstPlaceSlider.fillAmount, 3);
        var prefs = PlayerPreferencesManager.Instance.Prefs;
        Assert.Equal(GameConstants.GetDriverData(prefs.Cars.GetDriverForCarType(prefs.Cars.LastPlayedCarType)).RealName, Shown("FavouriteDriverText"));
        Assert.Equal(prefs.Tracks.LastPlayedTrack.ToString(), UIManager.Instance.StatisticsUIInstance.FavouriteTrackImage.sprite.name);
        Run("click StatisticsUI/MainBackgroundButton/CloseButton");
        Assert.Equal(Screen.HomeScreen, Game.Screen);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void SettingsVolumesReachTheMixerAndSurviveARestart()
    {
        StartToHome();
        Run("click AppSettingsButton");
        Assert.Equal("V " + Application.version, Shown("AppSettingsUI/MainBackgroundButton/AppVersionText"));
        Assert.Equal("ID: " + PlayFabManager.Instance.PFID, Shown("PlayFabID"));
        Assert.Equal(PlayerPreferencesManager.Instance.Prefs.Settings.PlayerName, Shown("AppSettingsUI/MainBackgroundButton/PlayerNameText"));
        // The music volume starts at 100.
        Assert.Equal("Music: <color=#e9a70c>100</color>", Shown("MusicVolumeSliderText"));

        Run("slide MusicVolumeSlider 40");
        // The SFX button sets the effects volume to 0.
        Run("click SFXVolumeButton");
        Assert.Equal("Music: <color=#e9a70c>40</color>", Shown("MusicVolumeSliderText"));
        Assert.Equal("SFX: <color=#e9a70c>0</color>", Shown("SFXVolumeSliderText"));
        Assert.Equal(40, AudioManager.Instance.MusicVolume);
        Run("click AppSettingsUI/MainBackgroundButton/ApplyButton");
        Run("wait 3");

        StartToHome();
        var mixer = AudioManager.Instance.AudioMixerInstance;
        // The start-up setup and AudioManager share one mixer instance.
        Assert.Same(mixer, Object.FindObjectOfType<AudioSetupOnStartUp>().AudioMixerInstance);
        Assert.True(mixer.GetFloat("Music", out float music));
        Assert.True(mixer.GetFloat("SFX", out float sfx));
        // After the restart, the saved volumes of 40 and 0 are applied to the mixer as -48 and
        // -80.
        Assert.Equal(-48f, music, 3);
        Assert.Equal(-80f, sfx, 3);
        Run("click AppSettingsButton");
        Assert.Equal("Music: <color=#e9a70c>40</color>", Shown("MusicVolumeSliderText"));
    }

    [Fact]
    public void NotificationToggleSchedulesOrCancelsTheComebackReminder()
    {
        StartToHome();
        var scheduled = Prime31.EtceteraAndroid.ScheduledNotifications;
        // Pausing the app schedules the comeback reminder, and the highest id is the one just
        // scheduled.
        EngineHost.SendApplicationPause(true);
        int id = scheduled.Keys.Max();
        Assert.Equal("Time to race!", scheduled[id].title);

        Run("click AppSettingsButton");
        Run("toggle NotificationToggle");
        Assert.False(LocalNotificationManager.Instance.LocalNotificationsEnabled);
        // Turning notifications off cancels that reminder.
        Assert.Contains(id, Prime31.EtceteraAndroid.CancelledNotifications);
        EngineHost.SendApplicationPause(true);
        // While notifications are off, pausing schedules nothing new.
        Assert.Equal(id, scheduled.Keys.Max());

        StartToHome();
        Run("click AppSettingsButton");
        // The off setting is still there after a restart.
        Assert.False(Game.Find<Toggle>("NotificationToggle").isOn);
    }

    [Fact]
    public void CreditsAndPartnerLinks()
    {
        StartToHome();
        Run("click AppSettingsButton");
        Run("click CreditsButton");
        var credits = UIManager.Instance.AppSettingsUIInstance.CreditsGameObject;
        Assert.True(credits.activeSelf);
        // Opening the credits scrolls them below the top.
        Assert.True(credits.GetComponent<ScrollRect>().verticalNormalizedPosition < 1);
        Run("click CreditsCloseButton");
        Assert.False(credits.activeSelf);

        // Each logo button opens its web address in the in-app browser.
        Run("click FSGLogoButton");
        Assert.Equal("http://www.studio.example/", InAppBrowser.LastOpenedURL);
        Run("click AlmenexLogoButton");
        Assert.Equal("http://www.partner-app.example/", InAppBrowser.LastOpenedURL);
    }

    [Fact]
    public void WarningPopupsOpenAndTheirButtonsAct()
    {
        StartToHome();
        Run("click AppSettingsButton");
        Run("click RestartCareerButton");
        Assert.Equal(Screen.ResetCareerModeScreen, Game.Screen);
        Assert.Equal("Reset Career Progress?", Shown("GenericWarningUI/MainBackgroundButton/TitleText"));
        // No closes the warning and goes back to Home, while Yes below keeps the settings screen
        // open.
        Run("click NoButton");
        Assert.Equal(Screen.HomeScreen, Game.Screen);

        Run("click AppSettingsButton");
        Run("click RestartCareerButton");
        Run("click YesButton");
        Assert.Equal(Screen.AppSettingsScreen, Game.Screen);

        // Each warning screen opened directly shows its own title, and its close button returns to
        // Home.
        foreach (var (screen, title) in new[] { (Screen.AFKWarningScreen, "AFK"), (Screen.GenericWarning, "Something went wrong"), (Screen.BannedWarningScreen, "You're banned") })
        {
            UIManager.Instance.ShowUI(screen);
            Assert.Equal(title, Shown("GenericWarningUI/MainBackgroundButton/TitleText"));
            Run("click GenericWarningUI/MainBackgroundButton/CloseButton");
            Assert.Equal(Screen.HomeScreen, Game.Screen);
        }
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void NameRulesGiveFeedbackAndAnAcceptedNameReachesHome()
    {
        StartToHome();
        Run("click HomeScreenUI/NamePlateButton");
        // Cases: three letters is too short, 25 letters is too long, an offensive word is
        // rejected, and a registered driver's real name is still rejected with a trailing space.
        // Each case also disables Apply.
        foreach (var (name, feedback) in new[] { ("Bob", "Name too short"), ("Abcdefghijklmnopqrstuvwxy", "Name is too long"),
            ("Mr Shithead", "Name not appropriate"), (ApplicationManager.Instance.RegisteredDrivers.First().RealName + " ", "Name not appropriate") })
        {
            Run("type DriverNameInputField " + name);
            Assert.Equal(feedback, Shown("PlayerNameFeedbackText"));
            Assert.False(UIManager.Instance.NameEntryUIInstance.ApplyButton.interactable);
        }
        Run("type DriverNameInputField Speedy Racer 7");
        // A name containing "!" is not accepted, so the field keeps the previous valid name.
        Run("type DriverNameInputField Speedy Racer!");
        Assert.Equal("Speedy Racer 7", Game.Find<InputField>("DriverNameInputField").text);
        Run("click NameEntryUI/MainBackgroundButton/ApplyButton");
        Assert.Equal(Screen.HomeScreen, Game.Screen);
        Assert.Equal("Speedy Racer 7", Shown("HomeScreenUI/PlayerNameText"));

        StartToHome();
        // The accepted name is saved and shown again after a restart.
        Assert.Equal("Speedy Racer 7", Shown("HomeScreenUI/PlayerNameText"));
    }

    [Fact]
    public void DecorativeWidgetsRunInThePlayerLoop()
    {
        Game.Start(DataFolder);
        EngineHost.Run(1);
        // After one second the loading wheel has already turned.
        Assert.NotEqual(0f, Game.Find<Transform>("LoadingWheel").localEulerAngles.z);
        EngineHost.Run(9);
        Assert.NotEmpty(Shown("LedBoardText"));
        // After the loading period, the glows are partly transparent and the logo shine has moved.
        Assert.InRange(Game.Find<Image>("NamePlateGlow").color.a, 0.4f, 1f);
        Assert.InRange(Game.Find<Image>("LeaderboardsGlow").color.a, 0.4f, 0.6f);
        Assert.InRange(Game.Find<Scrollbar>("LogoShine").value, 0.01f, 2f);
        Assert.NotNull(CarRenderTexture.Instance.GetComponentInChildren<Image>().sprite);

        // The notification toggle's open/close animation plays its sound once per change, however often the panel was opened.
        Run("click AppSettingsButton");
        Run("click AppSettingsUI/MainBackgroundButton/ApplyButton");
        Run("click AppSettingsButton");
        Run("toggle NotificationToggle");
        // The count is taken after the first toggle, so exactly one more play is expected from the
        // second toggle.
        int before = Played(SoundNames.leaderboardtabs);
        Run("toggle NotificationToggle");
        Assert.Equal(before + 1, Played(SoundNames.leaderboardtabs));
        Assert.True(Game.Find<Animator>("NotificationToggle").GetBool("IsOpen"));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }
}
