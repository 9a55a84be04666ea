/*
 * Drives sign-in and account scenarios through the game and checks the results both on screen and
 * in PlayFabServer.json under DataFolder, which holds the accounts that the PlayFab client calls
 * write. Three small helpers read a UI text, the current PlayFab id and one account's JSON record.
 * OtherPlayer logs a second account in through the client API before the game starts, so a test
 * can begin with that account already holding a Facebook link or a statistic. Reconnect drops the
 * simulated reachability and brings it back, so the game's reconnect handling runs. Tests that
 * change Application.platform or the simulated status restore them in finally blocks, because both
 * are static and would carry over into later tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Sign-in (guest, Facebook, Game Center), account links, statistics upload and the leaderboards screen.</summary>
public class AccountTests : GameTest
{
    static string Shown(string path) => Game.Find<Text>(path).text;
    static string Pfid => PlayFabManager.Instance.PFID;
    /// <summary>
    /// Reads and parses the file again on each call, so an assertion sees what the server holds
    /// after the latest steps rather than an earlier snapshot.
    /// </summary>
    JToken Account(string pfid) => JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "PlayFabServer.json")))["Accounts"][pfid];

    /// <summary>Another player's account on the stand-in server, made before the game starts: a custom id or a Facebook token.</summary>
    string OtherPlayer(string id, string name, string statistic = null, int value = 0)
    {
        // Set before the login so that this account is created against the same data folder the
        // game is later started with.
        Application.persistentDataPath = DataFolder;
        string pfid = null;
        // The display name and the optional statistic are sent from inside the login callback, so
        // they go out only after the session exists. A null statistic sends the name alone.
        System.Action<PlayFab.ClientModels.LoginResult> then = r =>
        {
            pfid = r.PlayFabId;
            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, null, null);
            if (statistic != null)
                PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = statistic, Value = value } } }, null, null);
        };
        // An id starting with "FB-" is sent as a Facebook access token. The tests expect
        // "FB-10001-old" to leave an account whose Facebook link is "10001".
        if (id.StartsWith("FB-")) PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = id, CreateAccount = true }, then, null);
        else PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = id, CreateAccount = true }, then, null);
        // Three steps give the login callback and its follow-up requests time to finish. If the
        // login has not called back by then, pfid is still null.
        for (int i = 0; i < 3; i++) EngineHost.Step();
        return pfid;
    }

    /// <summary>Network drops and comes back: the verifier reports NetVerified again.</summary>
    static void Reconnect()
    {
        // One second offline lets the verifier register the drop. The two seconds after
        // NetVerified is restored let the game react to the connection coming back.
        InternetReachabilityVerifier.SimulatedStatus = InternetReachabilityVerifier.Status.Offline;
        EngineHost.Run(1);
        InternetReachabilityVerifier.SimulatedStatus = InternetReachabilityVerifier.Status.NetVerified;
        EngineHost.Run(2);
    }

    [Fact]
    public void GuestAccountUploadsStatsEveryFifthSaveAndComesBackAfterReinstall()
    {
        Game.Start(DataFolder);
        // The title data is set before the first run, and LEDNews is expected to carry it once
        // login has completed.
        PlayFabClientAPI.SetTitleData(PlayFabManager.LED_NEWS_TITLE_DATA_KEY, "RACE NIGHT");
        EngineHost.Run(10);
        // The id and name are kept so the reinstall below can show that the same account comes
        // back.
        string pfid = Pfid, name = Shown("HomeScreenUI/PlayerNameText");
        // A guest is linked by the device's custom id rather than by a social login.
        Assert.Equal("standin-device-0001", (string)Account(pfid)["Links"]["CustomId"]);
        Assert.Equal(name, (string)Account(pfid)["DisplayName"]);
        Assert.Equal(GameConstants.LogInMode.Guest, PlayerPreferencesManager.Instance.Prefs.Settings.LoginPreference);
        Assert.Equal("RACE NIGHT", PlayFabManager.Instance.LEDNews);

        var prefs = PlayerPreferencesManager.Instance;
        // With no AI and the multiplayer race mode, each AddStatistics call below counts as a
        // multiplayer game.
        prefs.SetAIQuantity(0);
        prefs.SetRaceMode(GameConstants.RaceType.MultiPlayer);
        // Four saves reach the local file ("MPGames":4), yet the account's Data is still empty.
        // The fifth save, at 60.25 s, is the one that uploads, and it carries "MPGames":5.
        for (int i = 0; i < 4; i++) PlayerStatisticsManager.Instance.AddStatistics(2, 61.5f);
        EngineHost.Run(6);
        Assert.Contains("\"MPGames\":4", File.ReadAllText(Path.Combine(DataFolder, "PlayerStatistics.json")));
        Assert.Empty(Account(pfid)["Data"]);
        PlayerStatisticsManager.Instance.AddStatistics(1, 60.25f);
        EngineHost.Run(6);
        Assert.Contains("\"MPGames\":5", (string)Account(pfid)["Data"][PlayerStatisticsManager.PLAYER_STATISTICS_PLAYED_GAMES_PLAYFAB_KEY]["Value"]);
        var career = new PlayerCareerStatusData { SeriesId = GameConstants.CareerSeries.MidgetCarMedium, RaceSeriesIndex = "4" };
        // The career status is written straight to user data with race index "4", so after the
        // reinstall it can only come back from the server.
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { CareerModeManager.CareerStatusDataKey, PlayerCareerStatusData.SerializeToJson(career) } } }, null, null);
        EngineHost.Run(1);

        // Reinstall: only the server keeps the player's data.
        EngineHost.Reset();
        // The "Player*" pattern removes the player's local files but leaves PlayFabServer.json,
        // because that name starts with "PlayF" rather than "Player".
        foreach (var file in Directory.GetFiles(DataFolder, "Player*")) File.Delete(file);
        StartToHome();
        // The device id is unchanged, so the custom-id login finds the same account again.
        Assert.Equal(pfid, Pfid);
        Assert.Equal(name, Shown("HomeScreenUI/PlayerNameText"));
        Assert.Equal("4", CareerModeManager.Instance.PlayerCareerStatusDataInstance.RaceSeriesIndex);
        var played = PlayerStatisticsManager.Instance.GetDetailsFor(prefs.Prefs.Cars.LastPlayedCarType, prefs.Prefs.Tracks.LastPlayedTrack);
        // Five games and a best time of 60.25 rather than 61.5 are restored from the uploaded
        // statistics.
        Assert.Equal((5, 60.25f), (played.MpGamesPlayed, played.BestTime));
        Assert.Equal(5, PlayerStatisticsManager.Instance.Statistics.DriversUsed.Sum(d => d.TimesPlayed));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void FacebookLinkShowsProfileAndNextLaunchReusesTheSavedToken()
    {
        StartToHome();
        string pfid = Pfid;
        Run("click AppSettingsButton");
        // Linking Facebook from settings signs in with the Facebook profile, and the profile name
        // replaces the guest name on Home.
        Run("click FBLoginButton");
        Assert.Equal("Alex", Shown("HomeScreenUI/PlayerNameText"));
        // The Facebook id is attached to the guest's own account, so no new account is created.
        Assert.Equal("10001", (string)Account(pfid)["Links"]["Facebook"]);
        string token = FacebookManager.Instance.AccessToken.TokenString;

        // Second launch: the preference stored by the link decides how this start signs in.
        StartToHome();
        EngineHost.Run(15);   // past Game Center's 10 s wait
        Assert.Equal(GameConstants.LogInMode.Facebook, PlayerPreferencesManager.Instance.Prefs.Settings.LoginPreference);
        Assert.Equal(token, FacebookManager.Instance.AccessToken.TokenString);
        Assert.Equal(pfid, Pfid);
        // The profile picture sprite is named after the Facebook id, which shows the picture
        // belongs to this profile.
        Assert.Equal("FacebookPicture_10001.png", Game.Find<Button>("HomeScreenUI/ProfilePictureButton").image.sprite.name);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ClaimedFacebookOpensLinkErrorWhereForceLinkOrOldAccountWork(bool forceLink)
    {
        // An existing account already owns the Facebook login, so linking it from a new guest
        // causes a conflict.
        string old = OtherPlayer("FB-10001-old", "OldDriver");
        StartToHome();
        string guest = Pfid;
        Run("click AppSettingsButton");
        Run("click FBLoginButton");
        // The conflict opens the LinkError screen, where the player chooses between the two
        // accounts.
        Assert.Equal(UIManager.UIScreen.LinkError, Game.Screen);

        Run(forceLink ? "click ForceLinkButton" : "click LoginWithOldAccountButton");
        Assert.Equal(UIManager.UIScreen.HomeScreen, Game.Screen);
        // With force link, the guest keeps its id and takes the Facebook link. Otherwise the game
        // signs in as the old account, which keeps the link. Single fails unless exactly one
        // account carries "10001".
        Assert.Equal(forceLink ? guest : old, Pfid);
        Assert.Equal(forceLink ? guest : old, JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "PlayFabServer.json")))["Accounts"]
            .Children<JProperty>().Single(a => (string)a.Value["Links"]["Facebook"] == "10001").Name);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void OldAccountLoginWithoutInternetKeepsThePlayerAndTheirStats()
    {
        OtherPlayer("FB-10001-old", "OldDriver");
        StartToHome();
        string guest = Pfid;
        PlayerStatisticsManager.Instance.AddStatistics(1, 60.25f);
        Run("click AppSettingsButton");
        Run("click FBLoginButton");
        // The connection drops while the LinkError screen is open. One step lets the verifier
        // notice before the choice is made.
        InternetReachabilityVerifier.SimulatedStatus = InternetReachabilityVerifier.Status.Offline;
        try
        {
            EngineHost.Step();
            Run("click LoginWithOldAccountButton");
            // With no network, choosing the old account cannot sign in, so the guest stays and
            // keeps its local best time.
            Assert.Equal(guest, Pfid);
            Assert.Equal(60.25f, PlayerStatisticsManager.Instance.GetDetailsFor().BestTime);
        }
        finally { InternetReachabilityVerifier.SimulatedStatus = InternetReachabilityVerifier.Status.NetVerified; }
    }

    [Fact]
    public void FacebookFailureFallsBackToGuestAndTheNextConnectionRetries()
    {
        Game.Start(DataFolder);
        EngineHost.Step();
        // The Facebook preference is set after one step, before login has run, so the first
        // sign-in attempt uses Facebook.
        PlayerPreferencesManager.Instance.SetPreferredLoginMode(GameConstants.LogInMode.Facebook);
        // With the Graph request failing, login falls back to the device's custom id and the
        // Facebook manager returns to Idle.
        FB.FailGraph = true;
        EngineHost.Run(10);
        Assert.Equal("standin-device-0001", (string)Account(Pfid)["Links"]["CustomId"]);
        Assert.Equal(FacebookManager.FBState.Idle, FacebookManager.Instance.State);

        FB.FailGraph = false;
        // Once the Graph request works again, the reconnect retries Facebook and links it to the
        // current account.
        Reconnect();
        Assert.Equal("Alex", Shown("HomeScreenUI/PlayerNameText"));
        Assert.Equal("10001", (string)Account(Pfid)["Links"]["Facebook"]);
    }

    [Fact]
    public void UnreachableServiceShowsTheErrorAndEmptyBoardThenSignsInOnReconnect()
    {
        Game.Start(DataFolder);
        // The PlayFab client is offline from the first frame, so the first login fails and its
        // error stays on the Home screen.
        PlayFabClientAPI.Offline = true;
        EngineHost.Run(10);
        Assert.StartsWith("Login failed", Shown("HomeScreenUI/LoginInText"));
        Run("click LeaderboardsButton");
        // "#1" selects the first cloned track button. The board must show its empty text rather
        // than stay on the loading text.
        Run("click LeaderboardTrackSelectionButton(Clone)#1");
        Assert.Contains("NoLeaderboardText", Game.Show());
        Assert.DoesNotContain("Loading", Game.Show());

        PlayFabClientAPI.Offline = false;
        Reconnect();
        // After reconnecting, the login goes through and uploads the player name saved in
        // preferences as the display name.
        Assert.Equal(PlayerPreferencesManager.Instance.Prefs.Settings.PlayerName, (string)Account(Pfid)["DisplayName"]);
    }

    [Fact]
    public void GameCenterSignsInOnAnIPhoneHoldsPastItsWaitAndReportsALevelTime()
    {
        // Setting the iPhone platform makes the start sign in with Game Center.
        Application.platform = RuntimePlatform.IPhonePlayer;
        try
        {
            StartToHome();
            EngineHost.Run(15);   // past Game Center's 10 s wait
            string pfid = Pfid;
            Assert.Equal(GameConstants.LogInMode.GameCenter, PlayerPreferencesManager.Instance.Prefs.Settings.LoginPreference);
            Assert.Equal(Social.localUser.id, (string)Account(pfid)["Links"]["GameCenter"]);
            // An empty login text means no error was shown.
            Assert.Equal("", Shown("HomeScreenUI/LoginInText"));

            // The next start signs in to no other account on the way, and stays past the wait.
            Game.Start(DataFolder);
            // Steps through 25 seconds of game time and checks, on each frame, that the saved
            // PlayFab id never changes. A brief login to another account would fail this.
            for (float end = Time.time + 25; Time.time < end; EngineHost.Step())
                Assert.Equal(pfid, PlayerPreferencesManager.Instance.Prefs.Settings.PlayFabId);
            Assert.Equal(pfid, Pfid);
            Assert.Equal(GameConstants.LogInMode.GameCenter, PlayerPreferencesManager.Instance.Prefs.Settings.LoginPreference);
            GameCenterManager.Instance.SubmitLeaderboardTime(83.7f, 3);
            // 83.7 s for level 3 is reported as the whole number 83 under "Level3CompleteTime".
            Assert.Equal(("Level3CompleteTime", 83L), Social.ReportedScores.Single());
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
    }

    [Fact]
    public void LeaderboardShowsTopRowsThePlayersOwnRowAndSaysWhenEmpty()
    {
        var track = (GameConstants.Tracks)0;
        for (int i = 0; i < 26; i++)
            OtherPlayer("rival" + i, "Rival" + i, track + "_WingedCar_BestLapTime", int.MaxValue - (60 + i) * 1000000);
        StartToHome();
        PlayerPreferencesManager.Instance.SetLastPlayedTrack(track);
        PlayerPreferencesManager.Instance.SetPreferredCar(GameConstants.CarTypes.WingedCar);
        // At 95.5 s the player is slower than all 26 rivals, so the player's own row reads
        // position 27 and 1:35.500.
        LeaderboardManager.Instance.PushLeaderboardTime(95.5f);
        EngineHost.Run(1);

        Run("click LeaderboardsButton");
        string board = Run("click LeaderboardTrackSelectionButton(Clone)#1");
        Assert.Contains("LeaderboardEntryUI(Clone)/NameText: Rival0", board);
        Assert.Contains("LeaderboardEntryUI(Clone)/TimeText: 1:00.000", board);
        // Only 25 rows are listed even though 26 rivals have times, and the player's place appears
        // only in the separate static row.
        Assert.Equal(25, board.Split('\n').Count(l => l.Contains("(Clone)/NameText")));
        Assert.Contains("PlayerStaticEntry/PositionText: 27", board);
        Assert.Contains("PlayerStaticEntry/TimeText: 1:35.500", board);
        // The player's static row uses the PlayerBackground sprite on its background image.
        Assert.Equal(Game.Find<LeaderboardEntryUI>("PlayerStaticEntry").PlayerBackground, Game.Find<Image>("PlayerStaticEntry/BackgroundImage").sprite);

        Run("click CloseButtonContentScreen");
        // Switching to MidgetCar selects a board with no times, which shows the empty text and no
        // rows.
        Run("toggle CarToggleGroup/MidgetCar");
        board = Run("click LeaderboardTrackSelectionButton(Clone)#1");
        Assert.Contains("NoLeaderboardText: No times", board);
        Assert.DoesNotContain("(Clone)/NameText", board);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }
}
