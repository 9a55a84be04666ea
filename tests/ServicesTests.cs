/*
 * Exercises the game's service features end to end. Each test starts the game to the Home screen
 * on its own save folder through GameTest. It then drives the game with text commands through Run
 * and checks the screen text from Game.Show, the posts recorded by LogService, the Analytics event
 * list and the EtceteraAndroid review counters. Calling StartToHome again restarts the game on the
 * same folder, which is how behaviour across launches is checked. Tests that change process-wide
 * settings put them back in finally blocks, since test parallelization is disabled.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

/// <summary>Log submission, the debug overlay, analytics, the rate prompt and the AI tuning import.</summary>
public class ServicesTests : GameTest
{
    /// <summary>
    /// Starts by clicking SendLogsButton, so the caller must already have the settings screen open.
    /// </summary>
    void SubmitSupportForm(string comment)
    {
        Run("click SendLogsButton");
        Run("type CustomerSupportEmailField me@example.com");
        Run("type CustomerSupportCommentsField " + comment);
        Run("click CustomerSupportSubmitButton");
        Run("wait 2");   // the form waits 1.5 s, the answer lands a frame after the post
    }

    [Fact]
    public void SupportLogsReachTheServiceOrShowTheErrorPanel()
    {
        StartToHome();
        Run("click AppSettingsButton");
        // Counts are checked against this snapshot, so entries already in the list do not matter.
        int before = LogService.Submissions.Count;
        SubmitSupportForm("The car stalls");
        Assert.Contains("Your logs were sent", Game.Show());
        Assert.Equal(before + 1, LogService.Submissions.Count);
        string sent = LogService.Submissions.Last();
        // One posted log must hold the email, the comment, the "Bug - Career" category and the
        // current player name.
        foreach (var part in new[] { "me@example.com", "The car stalls", "Bug - Career", PlayerPreferencesManager.Instance.Prefs.Settings.PlayerName })
            Assert.Contains(part, sent);
        // After a successful send the button stays disabled, so the same form cannot be sent
        // twice.
        Assert.False(Game.Find<Button>("SendLogsButton").interactable);
        Run("click SuccessSendCloseButton");
        // Lets 15 seconds of game time pass before the second submission.
        Run("wait 15");

        // With the service down, the count must stay at before + 1 and the button must be enabled
        // again so the player can retry.
        LogService.Stop();   // the service is down
        SubmitSupportForm("Still stalls");
        Assert.Contains("Sending failed", Game.Show());
        Assert.Equal(before + 1, LogService.Submissions.Count);
        Assert.True(Game.Find<Button>("SendLogsButton").interactable);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void F12TogglesTheOverlayWhoseSendLogsPostsTheLog()
    {
        StartToHome();
        Run("key F12");
        Assert.Contains("PhotonDebugText: Network Lobby", Game.Show());
        Assert.Contains("Environment: Prod", Game.Show());

        // The tool buttons are hidden for good in Awake; this is the send-logs button's listener.
        var overlay = Object.FindObjectOfType<DebugUIManager>();
        int before = LogService.Submissions.Count;
        // Posts from the overlay are tagged "F12 - Debug" rather than with the form's category.
        overlay.SendLogsButton.onClick.Invoke();
        Run("wait 0.5");
        Assert.Equal(before + 1, LogService.Submissions.Count);
        Assert.Contains("F12 - Debug", LogService.Submissions.Last());
        Assert.False(overlay.SendLogsButton.interactable);

        Run("key F12");
        Assert.DoesNotContain("PhotonDebugText", Game.Show());
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void AnalyticsEventsAreSentOnPhonesOnly()
    {
        try
        {
            // Set before StartToHome so the start-up events see a phone platform.
            Application.platform = RuntimePlatform.Android;
            StartToHome();
            string[] startUp = { "DefaultLanguageOnStartup", "AppStartedAndroid", "AppStartedSource", "PlayerStats" };
            // Where keeps only these four keys in the order they were recorded, so the check needs
            // each key exactly once and in this order.
            Assert.Equal(startUp, Analytics.Events.Select(e => e.Key).Where(startUp.Contains));
            Run("click AppSettingsButton");
            Run("click SendLogsButton");
            Assert.Equal("AccessContactCS", Analytics.Events.Last().Key);
            AnalyticsManager.Instance.SendEndOfRaceEvent();
            var race = Analytics.Events.Last();
            Assert.Equal("OnRaceComplete", race.Key);
            // The sensitivity is two numbers joined by a hyphen, such as "0.5-1.2".
            Assert.Matches(@"^[\d.]+-[\d.]+$", (string)race.Value["ControlsSensitivity"]);

            // After a restart on a desktop platform, the event list must be empty.
            Application.platform = RuntimePlatform.LinuxPlayer;
            StartToHome();
            Assert.Empty(Analytics.Events);
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
    }

    [Fact]
    public void RatePromptComesEveryThirdRaceOnHome()
    {
        StartToHome();
        // Clears the prompt counters so they start at zero whatever earlier tests did.
        EtceteraAndroid.ResetStandIn();
        // What the end of a race does (PlayerAPI.OnRaceEnded): count the race, then ask.
        void Race() { PlayerStatisticsManager.Instance.AddStatistics(1, 30f); RateAppManager.Instance.ShowRateApp(false); }
        Race(); Race();
        Assert.Empty(EtceteraAndroid.ReviewPromptsShown);
        // The third counted race, finished on Home, shows the first prompt.
        Race();
        Assert.Single(EtceteraAndroid.ReviewPromptsShown);

        Run("click AppSettingsButton");
        // Races 4 to 6 are counted away from Home, so the prompt for race 6 is held back.
        Race(); Race(); Race();   // the 6th away from Home waits for Home
        Assert.Single(EtceteraAndroid.ReviewPromptsShown);
        // Back on Home, the held prompt appears within 6 seconds.
        Run("click ApplyButton");
        Run("wait 6");
        Assert.Equal(2, EtceteraAndroid.ReviewPromptsShown.Count);

        // A pending prompt is dropped when the count moves on, and the retries stop.
        Run("click AppSettingsButton");
        // Races 7 to 10 count past 9, so the prompt held for race 9 is dropped.
        Race(); Race(); Race(); Race();
        var log = new StringWriter();
        // Captures the log so the test can check that no retry messages follow.
        Debug.Out = log;
        Run("click ApplyButton");
        Run("wait 11");
        Assert.Equal(2, EtceteraAndroid.ReviewPromptsShown.Count);
        Assert.DoesNotContain("Not showing review", log.ToString());

        // A forced prompt (the debug overlay's store-rating button) away from Home, off the count, waits for Home.
        Run("click AppSettingsButton");
        // Passing true skips the race count, but Home is still needed before the prompt shows.
        RateAppManager.Instance.ShowRateApp(true);
        Run("click ApplyButton");
        Run("wait 6");
        Assert.Equal(3, EtceteraAndroid.ReviewPromptsShown.Count);
    }

    [Fact]
    public void ReviewStateResetsOnANewVersion()
    {
        string version = Application.version;
        EtceteraAndroid.ResetStandIn();
        try
        {
            StartToHome();
            // Two starts on the same version reset the review state only once.
            StartToHome();
            Assert.Equal(1, EtceteraAndroid.ReviewResets);
            // A changed version string counts as a new version and triggers a second reset.
            Application.version = version + ".1";
            StartToHome();
            Assert.Equal(2, EtceteraAndroid.ReviewResets);
        }
        finally { Application.version = version; }
    }

    [Fact]
    public void AiTuningComesFromTheShippedDataThenTheCachedSheet()
    {
        StartToHome();
        var hard = ImportSpreadSheetDataManager.Instance.GetDriverSettings(GameConstants.Tracks.Brownstown, GameConstants.CarTypes.MidgetCar, GameConstants.AIDifficulty.Hard);
        Assert.Equal(new[] { 0.6f, 1.0f, 0.9f, 1.0f }, new[] { hard.collisionSideFactorMin, hard.CorneringSpeedFactorMin, hard.driftingThrotleFactorMin, hard.LOOKAHEAD_FACTORMin });
        var prefs = PlayerPreferencesManager.Instance.Prefs;
        // The preferred settings must be the same object as a lookup by the last played track, car
        // and difficulty.
        Assert.Same(ImportSpreadSheetDataManager.Instance.GetDriverSettings(prefs.Tracks.LastPlayedTrack, prefs.Cars.LastPlayedCarType, prefs.Tracks.AIDifficultyLevel),
            ImportSpreadSheetDataManager.Instance.GetPreferredDriverSettings());

        // A sheet cached by an earlier download is preferred to the shipped data.
        File.WriteAllText(Path.Combine(DataFolder, "DriverSettingsLatest.csv"), "Field,Slot0\ncollisionSideFactorMin,0.25\n");
        // The restart reads the cached sheet, and Slot0 maps to track, car and difficulty 0.
        StartToHome();
        Assert.Equal(0.25f, ImportSpreadSheetDataManager.Instance.GetDriverSettings(0, 0, 0).collisionSideFactorMin);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void AiTuningReadsDecimalPointsOnACommaDecimalDevice()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // German uses a comma as the decimal mark, yet the shipped "0.6" must still read as
            // 0.6.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            StartToHome();
            var hard = ImportSpreadSheetDataManager.Instance.GetDriverSettings(GameConstants.Tracks.Brownstown, GameConstants.CarTypes.MidgetCar, GameConstants.AIDifficulty.Hard);
            Assert.Equal(new[] { 0.6f, 1.0f, 0.9f, 1.0f }, new[] { hard.collisionSideFactorMin, hard.CorneringSpeedFactorMin, hard.driftingThrotleFactorMin, hard.LOOKAHEAD_FACTORMin });
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}
