/*
 * Plays career mode through the UI and checks standings, series progress, experience, analytics,
 * and what survives a StartToHome restart. The constructor sets the static
 * IRDSStatistics.BaseLapTime to 1, and Dispose sets it back to 20 and restores the platform,
 * because both are shared with other tests. RaceToResults runs one real race. FeedElevenRaces then
 * calls UpdateResultsForRace eleven times to finish the twelve-race series without loading more
 * scenes. SeedCareer writes status and stage records to PlayFab user data, so a later restart
 * begins partway through the career.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Screen = UIManager.UIScreen;
using Series = GameConstants.CareerSeries;

/// <summary>Career mode: a race scores and moves the series on, the series ends, the state is saved and restored, and reset.</summary>
public class CareerTests : GameTest, IDisposable
{
    public CareerTests() { IRDSStatistics.BaseLapTime = 1f; }

    /// <summary>
    /// Because the class lists IDisposable again, the interface call runs this method, which then
    /// calls the base cleanup itself.
    /// </summary>
    public new void Dispose()
    {
        IRDSStatistics.BaseLapTime = 20f;
        Application.platform = RuntimePlatform.LinuxPlayer;
        base.Dispose();
    }

    static CareerModeManager Manager => CareerModeManager.Instance;
    static CareerUI Career => UIManager.Instance.CareerUIInstance;
    static string Status => Career.RaceStatusText.text;
    /// <summary>
    /// Builds the rich-text fragment around the race number. For example, n = 2 gives
    /// "&gt;2&lt;/color&gt; / &lt;color=#FFFFFF&gt;12&lt;", which is matched with Contains inside
    /// the longer status text.
    /// </summary>
    static string RaceOf12(int n) => $">{n}</color> / <color=#FFFFFF>12<";
    /// <summary>
    /// Finds the row by the player's saved name. Single fails if no row or more than one row
    /// carries that name.
    /// </summary>
    static CareerRankingUIElement PlayerRow =>
        Career.CareerPositionElements.Single(r => r.DriverNameText.text == PlayerPreferencesManager.Instance.Prefs.Settings.PlayerName);

    void OpenCareer()
    {
        Run("toggle CareerScreenTab");
        // Two seconds let the page switch finish before the screen is checked.
        Run("wait 2");
        Assert.Equal(Screen.CareerScreen, Game.Screen);
    }

    /// <summary>Next race, as the player taps it, run until the results screen; the player's car may be slowed.</summary>
    void RaceToResults(float playerLapTime = 0)
    {
        Run("click NextCareerRaceButton");
        // Waits up to 400 steps for both the in-game screen and a current car, because the lap
        // time below can only be set once a car exists.
        for (int i = 0; i < 400 && (Game.Screen != Screen.InGame || IRDSStatistics.CurrentCar == null); i++) EngineHost.Step();
        // The loaded scene is the career stage at the saved race index modulo the stage count. For
        // example, index "0" expects CareerStage[0].
        Assert.Equal(GameConstants.CareerStage[int.Parse(Manager.PlayerCareerStatusDataInstance.RaceSeriesIndex) % GameConstants.CareerStage.Length].ToString(), SceneManager.GetActiveScene().name);
        if (playerLapTime > 0) IRDSStatistics.CurrentCar.lapTime = playerLapTime;
        // Up to 2000 steps for the race to end. The assert after the loop catches a race that
        // never reaches the results screen.
        for (int i = 0; i < 2000 && Game.Screen != Screen.EndOfGameCareer; i++) EngineHost.Step();
        Assert.Equal(Screen.EndOfGameCareer, Game.Screen);
    }

    /// <summary>The other 11 races of the series, through the entry point the race end calls (the race scene is still
    /// loaded), on a phone so that the analytics events are recorded.</summary>
    static void FeedElevenRaces()
    {
        // The platform is set to Android only for these calls so that analytics events are
        // recorded, and then set back.
        Application.platform = RuntimePlatform.Android;
        for (int i = 0; i < 11; i++) Manager.UpdateResultsForRace();
        Application.platform = RuntimePlatform.LinuxPlayer;
    }

    /// <summary>Writes career records to the player's PlayFab user data, as an earlier session would have.</summary>
    static void SeedCareer(Series series, string raceIndex, int playerPoints)
    {
        var stage = new CareerStageData();
        stage.InitSeries(series);
        // InitSeries fills in the series drivers first, and then the player's score is overwritten
        // with the seeded points.
        stage.CareerSeriesDriversAndScore[CareerModeManager.PlayerTag] = playerPoints;
        var status = new PlayerCareerStatusData { SeriesId = series, RaceSeriesIndex = raceIndex };
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> {
            { CareerModeManager.CareerStatusDataKey, PlayerCareerStatusData.SerializeToJson(status) },
            { series.ToString(), CareerStageData.SerializeToJson(stage) } } }, r => { }, e => throw new Exception(e.ErrorMessage));
        EngineHost.Run(1);
    }

    [Fact]
    public void RaceScoresAnimatesStandingsAndSurvivesRestart()
    {
        StartToHome();
        OpenCareer();
        Assert.Contains(RaceOf12(1), Status);
        Assert.True(Career.CareerMapRaceElements[0].GlowImage.gameObject.activeSelf);

        RaceToResults();
        EngineHost.Run(6);
        // Winning the first race at the default lap time gives the player +10.
        Assert.Equal("<size=11>+</size>10", PlayerRow.PointDeltaText.text);
        // The animated results end with the next race button shown, before the career page returns.
        for (int i = 0; i < 2000 && Game.Screen == Screen.EndOfGameCareer && !Career.NextCareerRaceButton.gameObject.activeInHierarchy; i++) EngineHost.Step();
        Assert.Equal(Screen.EndOfGameCareer, Game.Screen);
        EngineHost.Run(20);
        Assert.Equal(Screen.CareerScreen, Game.Screen);
        // Read in sibling order, the nine rows list their points from the winner's 10 down to 1.
        Assert.Equal(new[] { "10", "8", "7", "6", "5", "4", "3", "2", "1" },
            Career.CareerPositionElements.OrderBy(r => r.transform.GetSiblingIndex()).Select(r => r.FinishPositionText.text));
        Assert.Contains("Midgets Easy", Status);
        Assert.Contains(RaceOf12(2), Status);
        Assert.Equal(GameConstants.Tracks.ElbowsUp.ToString(), Career.RaceTrackImage.sprite.name);
        // The map glow moves from race 1 to race 2.
        Assert.True(Career.CareerMapRaceElements[1].GlowImage.gameObject.activeSelf);
        Assert.False(Career.CareerMapRaceElements[0].GlowImage.gameObject.activeSelf);
        Assert.True(Career.NextCareerRaceButton.gameObject.activeInHierarchy);
        Assert.Equal(0, EngineHost.ExceptionCount);

        StartToHome();
        OpenCareer();
        Assert.Contains(RaceOf12(2), Status);
        // After the restart, the player still has 10 points and the top ranking.
        Assert.Equal("10", PlayerRow.FinishPositionText.text);
        Assert.Equal("1", PlayerRow.RankingPositionText.text);
    }

    [Fact]
    public void WinningTheSeriesCelebratesAndMovesToTheNext()
    {
        StartToHome();
        OpenCareer();
        RaceToResults();
        // Experience is read after the real race, so the assert below isolates the 100 XP bonus
        // for finishing the series.
        int xp = ExperienceManager.Instance.CurrentExp;
        FeedElevenRaces();
        Assert.Equal(xp + 100, ExperienceManager.Instance.CurrentExp);
        var completed = UnityEngine.Analytics.Analytics.Events.Single(e => e.Key == AnalyticsConstants.CompletedCareerSeries).Value;
        // The analytics event records the series key with 12 races.
        Assert.Equal("12", completed[Series.MidgetCarEasy.ToString()]);

        EngineHost.Run(25);
        Assert.True(Career.FireworksParentGo.activeSelf);
        // Twelve wins at 10 points each give 120, shown at a larger text size.
        Assert.Equal("<size=12>120</size>", PlayerRow.FinishPositionText.text);
        Run("click CompletedCareerCloseButton");
        Run("wait 2");
        Assert.Equal(Screen.CareerScreen, Game.Screen);
        Assert.False(Career.FireworksParentGo.activeSelf);
        Assert.Contains("Midgets Medium", Status);
        Assert.Contains(RaceOf12(1), Status);
        // The new series starts at race 1 with the player's points back at 0.
        Assert.Equal("0", PlayerRow.FinishPositionText.text);
        Assert.Equal(0, EngineHost.ExceptionCount);

        StartToHome();
        OpenCareer();
        Assert.Contains("Midgets Medium", Status);
    }

    [Fact]
    public void LosingTheSeriesWarnsAndRestartsIt()
    {
        StartToHome();
        OpenCareer();
        // A player lap three times the base lap time puts the player last in every race.
        RaceToResults(3 * IRDSStatistics.BaseLapTime);
        FeedElevenRaces();
        var failed = UnityEngine.Analytics.Analytics.Events.Single(e => e.Key == AnalyticsConstants.FailedCareerSeries).Value;
        Assert.Equal("12", failed[Series.MidgetCarEasy.ToString()]);

        EngineHost.Run(25);
        Assert.Equal(Screen.FailedCareerSeriesWarningScreen, Game.Screen);
        Assert.Contains("Failed Career Series", Game.Show());
        // Rank 9 is the last of the nine rows.
        Assert.Equal("9", PlayerRow.RankingPositionText.text);
        Run("click CloseButton");
        Assert.Equal(Screen.CareerScreen, Game.Screen);
        // Closing the warning puts the career back into its races, restarting the same series from
        // race 1 with every row at 0.
        Assert.Equal(CareerModeManager.CareerStatus.InRaces, Manager.CurrentCareerStatus);
        Run("wait 2");
        Assert.Contains("Midgets Easy", Status);
        Assert.Contains(RaceOf12(1), Status);
        Assert.All(Career.CareerPositionElements, r => Assert.Equal("0", r.FinishPositionText.text));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void LastSeriesWonCompletesTheCareerForGood()
    {
        StartToHome();
        // Index "11" is the twelfth and final race of the last series, shown as 12 / 12, with 200
        // points already scored.
        SeedCareer(Series.WingedCarHard, "11", 200);
        StartToHome();
        OpenCareer();
        Assert.Contains("Winged Hard", Status);
        Assert.Contains(RaceOf12(12), Status);
        Assert.Equal("200", PlayerRow.FinishPositionText.text);

        int xp = ExperienceManager.Instance.CurrentExp;
        RaceToResults();
        // The last race grants its normal race XP plus 250 for completing the whole career.
        Assert.Equal(xp + GameConstants.GetXpValueToGrant() + 250, ExperienceManager.Instance.CurrentExp);
        EngineHost.Run(25);
        Assert.Equal(CareerModeManager.CareerStatus.CompletedFullCareer, Manager.CurrentCareerStatus);
        Assert.Equal("You've completed career mode!", Status);
        Run("click CompletedCareerCloseButton");
        Assert.Equal(Screen.CareerScreen, Game.Screen);

        StartToHome();
        OpenCareer();
        Assert.Equal(CareerModeManager.CareerStatus.CompletedFullCareer, Manager.CurrentCareerStatus);
        Assert.Equal("You've completed career mode!", Status);
        Assert.Equal("Career completed 1 time.", Career.TimesCompletedCareerText.text);
        // Once the career is complete, no next race button is offered.
        Assert.False(Career.NextCareerRaceButton.gameObject.activeInHierarchy);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void ResetFromSettingsClearsTheCareerHereAndOnPlayFab()
    {
        StartToHome();
        SeedCareer(Series.NonWingedCarMedium, "4", 40);
        StartToHome();
        OpenCareer();
        // Seeded index "4" shows as race 5, because the status shows the index plus one.
        Assert.Contains(RaceOf12(5), Status);

        Run("click AppSettingsButton");
        Run("click RestartCareerButton");
        Assert.Contains("Reset Career Progress?", Game.Show());
        Run("click YesButton");
        Assert.Equal(Screen.AppSettingsScreen, Game.Screen);
        // The series falls back to MidgetCarEasy at once. The restart below then shows the first
        // series at race 1, which means the PlayFab records were reset too.
        Assert.Equal(Series.MidgetCarEasy, Manager.PlayerCareerStatusDataInstance.SeriesId);

        StartToHome();
        OpenCareer();
        Assert.Contains("Midgets Easy", Status);
        Assert.Contains(RaceOf12(1), Status);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }
}
