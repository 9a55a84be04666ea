/*
 * Drives the multiplayer flow end to end by sending text commands through Run, stepping the engine
 * frame by frame, and asserting on the returned screen text, the current UI screen and
 * PhotonNetwork state. ToLobby reaches the lobby tab, and HostRace builds on it to create a room,
 * add remote players, ready the host and start. RunUntil waits for a screen against a game-time
 * deadline, and Car finds a player's networked car. The room command takes track, car, time of
 * day, laps and player count, then an optional race name and password. Several tests end by
 * requiring EngineHost.ExceptionCount to be zero, so an exception logged anywhere in those runs
 * fails them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using LR = LoadingScreenUI.MultiplayerLoadingState;
using Object = UnityEngine.Object;

/// <summary>Multiplayer through the Photon stand-in: the other players come from the start's room, player and leave commands.</summary>
public class MultiplayerTests : GameTest
{
    /// <summary>
    /// Full hierarchy path handed to click; HostRace and the tests that start a race by hand both
    /// use it.
    /// </summary>
    const string StartRace = "MultiPlayerWaitingRoomUI/MainBackgroundButton/StartRaceButton";

    /// <summary>
    /// Leaves the player on the lobby tab, which commands such as room and toggle CreateTab then
    /// act on.
    /// </summary>
    void ToLobby()
    {
        StartToHome();
        Run("toggle MultiPlayerLobbyTab");
    }

    /// <summary>
    /// Tests index the result as if it followed the order the rooms were added, so [0] is the first
    /// room command's row.
    /// </summary>
    static LobbyElementHandler[] Rows() => Object.FindObjectsOfType<LobbyElementHandler>();

    /// <summary>Hosts a public race with the given players, readies up and starts it.</summary>
    void HostRace(params string[] others)
    {
        ToLobby();
        Run("toggle CreateTab");
        Run("click CreateRoomButton");
        // Each nick joins the room as a remote player before the host readies.
        foreach (var nick in others) Run("player " + nick);
        // A #n suffix picks the n-th matching control counting from 1, as JoinRoomButton#3 being
        // the third room shows. #1 is therefore the host's own ready button, and StartRace refuses
        // clicks until it is pressed.
        Run("click ReadyCheckButton#1");
        Run("click " + StartRace);
    }

    void RunUntil(UIManager.UIScreen screen, float seconds = 200)
    {
        // The deadline is in game time, read before each step, so nothing is stepped when the
        // screen is already shown. The failure message names the screen actually reached.
        for (float end = Time.time + seconds; Game.Screen != screen; EngineHost.Step())
            Assert.True(Time.time < end, "never reached " + screen + ", on " + Game.Screen);
    }

    /// <summary>
    /// Returns null when no view's owner has that nickname, as for a player dropped before
    /// spawning. The ?. also skips views that have no owner.
    /// </summary>
    static PhotonView Car(string nick) => Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.owner?.NickName == nick);

    [Fact]
    public void ConnectsWithThePlayFabTokenJoinsTheLobbyAndReconnects()
    {
        Game.Start(DataFolder);
        // Makes every connection attempt fail, so the game sits in its connecting state.
        PhotonNetwork.ConnectFails = true;
        EngineHost.Run(10);
        Assert.Contains("Connecting to the lobby", Run("toggle MultiPlayerLobbyTab"));
        // Run throws InvalidOperationException when a control can't be used; here the create tab
        // stays locked until the lobby is joined.
        Assert.Throws<InvalidOperationException>(() => Run("toggle CreateTab"));

        PhotonNetwork.ConnectFails = false;
        // Once connecting is allowed again, the game connects and joins an empty lobby within 5
        // seconds of game time, without another command.
        Assert.Contains("No races found", Run("wait 5"));
        Assert.True(PhotonNetwork.insideLobby);
        // The auth parameters must carry both a username and a token as a query string.
        Assert.Matches("username=.+&token=.+", PhotonNetwork.AuthValues.AuthGetParameters);
        Run("toggle CreateTab");
        Assert.Equal(UIManager.UIScreen.MultiPlayerCreateRace, Game.Screen);

        Run("disconnect");
        Assert.False(PhotonNetwork.connected);
        // No command follows the disconnect: the game reconnects and rejoins the lobby by itself
        // within 3 seconds.
        Run("wait 3");
        Assert.True(PhotonNetwork.insideLobby);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void LobbyRowsShowTheRoomsThroughTheFiltersKeptAcrossARestart()
    {
        ToLobby();
        Run("room DTM MidgetCar Night 10 2");
        Run("room TheClip NonWingedCar SunSet 20 3 Friday 1234");
        var shown = Run("wait 2");
        // A room without a name is shown as a coloured RACE n, while a named room shows as n :
        // name.
        Assert.Contains("RACE 1</color>", shown);
        Assert.Contains("1 : Friday", shown);
        var dtm = Rows()[0];
        Assert.Equal(new[] { "DTM", "MidgetCarSprite", "NightTimeSprite" }, new[] { dtm.TrackImage.sprite.name, dtm.CarImage.sprite.name, dtm.TimeImage1.sprite.name });
        Assert.Contains("10</color> LAPS", dtm.LapCounterText.text);
        Assert.Contains("2 / 15", dtm.NumberOfPlayersText.text);
        // Only the room given a password shows its padlock.
        Assert.Equal(new[] { false, true }, Rows().Select(r => r.PadlockImage.enabled));

        Run("toggle FiltersTab");
        Run("toggle MidgetCarFilter");
        Run("toggle PrivateRaceFilter");
        // Filtering out midget cars hides the DTM room, and the private-race filter hides Friday,
        // so no rows remain.
        Assert.Contains("No races found", Run("toggle LobbyTab"));

        // The saved filters come back with the game: one tap turns the private-race filter off again.
        // A track with no saved filter entry (saved before it came) still flips and shows its state.
        PlayerPreferencesManager.Instance.Prefs.Settings.TrackFilters.RemoveAll(f => f.Track == GameConstants.Tracks.DTM);
        PlayerPreferencesManager.Instance.SavePlayerPrefChanges();
        StartToHome();
        Run("toggle MultiPlayerLobbyTab");
        Run("room TheClip NonWingedCar SunSet 20 3 Friday 1234");
        Run("toggle FiltersTab");
        Run("toggle PrivateRaceFilter");
        // The DTM filter, with no saved entry, flips from its default on state to off and its
        // image must follow.
        Run("toggle DTMFilter");
        var filter = Object.FindObjectsOfType<FilterTrackElementHandler>().Single(f => f.Track == GameConstants.Tracks.DTM);
        Assert.Same(filter.OffState, filter.OnOffToggleImage.sprite);
        // Only Friday was added after the restart, and it shows because the private filter is off
        // again.
        Assert.Contains("1 : Friday", Run("toggle LobbyTab"));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void JoiningGoesToTheWaitingRoomAPrivateRoomAfterItsPassword()
    {
        ToLobby();
        Run("room DTM MidgetCar Night 10 2");
        Run("room TheClip NonWingedCar SunSet 20 3 Friday 1234");
        Run("room Brownstown WingedCar Day 5 15");
        // Fifteen players fill the Brownstown room, so its row reads RACE FULL and its join button
        // throws.
        Assert.Contains("RACE FULL", Run("wait 2"));
        Assert.Throws<InvalidOperationException>(() => Run("click JoinRoomButton#3"));

        var room = Run("click JoinRoomButton#1");
        Assert.Equal(UIManager.UIScreen.MultiPlayerWaitingRoom, Game.Screen);
        Assert.Contains("RACE 1 - Dirt Trackin Motorplex - Midgets - Night Time - 10 LAPS", room);
        // The room's existing remote players appear by name in the waiting room.
        Assert.Contains("NameText: Player2", room);
        Run("click LeaveButton");

        // A private room opens the password entry first, titled with the room's name, instead of
        // joining.
        Assert.Contains("RaceNameText: 1 : Friday", Run("click JoinRoomButton#2"));
        Run("type PasswordEntryUI/MainBackgroundButton/PasswordInputField 4321");
        Assert.Contains("Wrong password", Run("click JoinButton"));
        // A wrong password leaves the player outside any room.
        Assert.False(PhotonNetwork.inRoom);
        Run("type PasswordEntryUI/MainBackgroundButton/PasswordInputField 1234");
        Assert.Contains("Friday - The Clip", Run("click JoinButton"));
        // The room's three players plus the local player.
        Assert.Equal(4, PhotonNetwork.room.PlayerCount);
    }

    [Fact]
    public void CreatedPublicAndPrivateRacesAreSeenInTheLobby()
    {
        ToLobby();
        Run("toggle CreateTab");
        Run("toggle TrackToggleGroup/DTM");
        Run("toggle TimeOfDayToggleGroup/Night");
        Run("toggle MidgetCarToggle");
        Run("slide LapsSlider 12");
        // The laps slider set to 12 still comes out as 10 LAPS in the room header.
        Assert.Contains("RACE 1 - Dirt Trackin Motorplex - Midgets - Night Time - 10 LAPS", Run("click CreateRoomButton"));
        Run("player Bob");
        // After the host leaves, the room stays listed with only Bob in it, hence 1 / 15.
        Run("click LeaveButton");
        var row = Assert.Single(Rows());
        Assert.Equal("<color=#A6F007FF>1 / 15</color> PLAYERS", row.NumberOfPlayersText.text);
        Assert.False(row.PadlockImage.enabled);

        Run("toggle CreateTab");
        Run("toggle PrivateRaceToggle");
        Run("type NameInputField Sunday");
        // A three-digit password is rejected with a message, and Submit then refuses the click.
        Assert.Contains("Password must have 4 digits", Run("type PrivateRaceCreationUI/MainBackgroundButton/PasswordInputField 123"));
        Assert.Throws<InvalidOperationException>(() => Run("click SubmitButton"));
        Run("type PrivateRaceCreationUI/MainBackgroundButton/PasswordInputField 4321");
        Assert.Contains("Sunday</color> - [4321]", Run("click SubmitButton"));
        Run("click CreateRoomButton");
        Run("player Ann");
        // The second created room is numbered 2 and shown with its name.
        Assert.Contains("2 : Sunday", Run("click LeaveButton"));
        Assert.True(Rows()[1].PadlockImage.enabled);
    }

    [Fact]
    public void HostStartsAndEveryPlayerLoadsInStepToItsGridPlace()
    {
        ToLobby();
        Run("toggle CreateTab");
        Run("click CreateRoomButton");
        var room = Run("player Bob");
        Assert.Contains("Waiting for every player to be ready", room);
        var rows = Object.FindObjectsOfType<WaitingRoomElementHandler>();
        // Only the first row, the host's, carries the host label; Bob joins already ready while
        // the host is not.
        Assert.Equal(new[] { true, false }, rows.Select(r => r.HostText.gameObject.activeSelf));
        Assert.Equal(new[] { false, true }, rows.Select(r => r.ReadyStateCheckMarkImage.enabled));
        Assert.Throws<InvalidOperationException>(() => Run("click " + StartRace));
        Assert.Contains("Everyone is ready", Run("click ReadyCheckButton#1"));
        Run("click " + StartRace);

        // Records, for each named loading-screen row, the distinct sequence of loading states seen
        // until the race scene shows.
        var seen = new Dictionary<string, List<LR>>();
        while (Game.Screen != UIManager.UIScreen.InGame)
        {
            foreach (var r in Object.FindObjectsOfType<LoadingScreenElementHandler>().Where(r => r.NameText.text != ""))
            {
                // Fetches the player's list, or creates and stores an empty one on first sight of
                // the name.
                var states = seen.TryGetValue(r.NameText.text, out var s) ? s : seen[r.NameText.text] = new List<LR>();
                // Appends only when the state changes, so a state lasting many frames is recorded
                // once.
                if (states.Count == 0 || states[^1] != r.State) states.Add(r.State);
            }
            EngineHost.Step();
            // Caps the wait at 40 seconds of game time.
            Assert.True(Time.time < 40, "the race never started");
        }
        var steps = new[] { LR.Loading, LR.Loaded, LR.Activated, LR.Spawned };
        // Bob may first show Connecting, which is skipped; after that, both players must pass
        // through the same four steps in order.
        Assert.Equal(steps, seen["Bob"].SkipWhile(s => s == LR.Connecting));
        Assert.Equal(steps, seen[PhotonNetwork.player.NickName]);
        var grid = IRDSPlaceCars.instance.gridPositionsCarsRollingStart;
        // The host takes grid slot 0 and Bob slot 1 of the rolling-start grid.
        Assert.Equal(grid.GetChild(0).position, Car(PhotonNetwork.player.NickName).transform.position);
        Assert.Equal(grid.GetChild(1).position, Car("Bob").transform.position);
        Run("wait 4");
        Assert.True(IRDSStatistics.canRace);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void APlayerNotYetReadyIsListedByName()
    {
        ToLobby();
        Run("toggle CreateTab");
        Run("click CreateRoomButton");
        RemotePlayers.Join("Bob");
        // Disabling RemotePlayers stops Bob from ever readying, so his row keeps its waiting text.
        Object.FindObjectOfType<RemotePlayers>().enabled = false;
        Assert.Contains("NameText: Bob", Run("wait 1"));
        Assert.Contains("Waiting for player", Object.FindObjectsOfType<WaitingRoomElementHandler>()[1].ReadyCheckText.text);
    }

    [Fact]
    public void APeerAheadInLoadingDoesNotHoldTheOthersBack()
    {
        ToLobby();
        Run("toggle CreateTab");
        Run("click CreateRoomButton");
        var bob = RemotePlayers.Join("Bob");
        Run("click ReadyCheckButton#1");
        Run("click " + StartRace);
        Run("wait 2");
        // Bob's state jumps ahead to Activated while the host is still loading. The host must
        // still reach the race within 15 seconds.
        PhotonNetwork.SetRemotePlayerProperties(bob, new Hashtable { { PhotonManager.LOADING_READY_KEY, LR.Activated } });
        RunUntil(UIManager.UIScreen.InGame, 15);
    }

    [Fact]
    public void APlayerStuckLoadingIsDroppedAndTheReadyOnesRaceOn()
    {
        HostRace("Bob");
        Run("wait 1");
        // Freezes Bob mid-loading. The host must then start the race within 60 seconds without
        // Bob's car and still be in the room.
        Object.FindObjectOfType<RemotePlayers>().enabled = false;
        RunUntil(UIManager.UIScreen.InGame, 60);
        Assert.True(PhotonNetwork.inRoom);
        Assert.NotNull(Car(PhotonNetwork.player.NickName));
        Assert.Null(Car("Bob"));
    }

    [Fact]
    public void RemoteCarsFollowTheirStreamAndGoWhenTheirPlayerLeaves()
    {
        HostRace("Bob", "Carl");
        RunUntil(UIManager.UIScreen.InGame);
        Run("wait 25");
        var bob = Car("Bob");
        // The car's GameObject is named after its owner.
        Assert.Equal("Bob", bob.name);
        // Remote cars are kinematic, so they move only by their network stream and not by physics.
        Assert.True(bob.GetComponent<Rigidbody>().isKinematic);
        Assert.InRange(bob.transform.position.magnitude, 45f, 61f);
        // The local best lap of 20 s matches IRDSStatistics.BaseLapTime, which RaceTests restores
        // to 20 after each of its tests.
        Assert.Equal(20f, PhotonNetwork.player.CustomProperties[PhotonManager.BEST_LAP_TIME_KEY]);

        // When Carl leaves, his AI controller is removed and his name drops from the screen text,
        // while Bob stays listed.
        var shown = Run("leave Carl");
        Assert.DoesNotContain(Object.FindObjectsOfType<IRDSCarControllerAI>(), c => c.driverName == "Carl");
        Assert.DoesNotContain("Carl", shown);
        Assert.Contains("DriverNameText: Bob", shown);

        // Resuming the app in a race with a car keeps the race; in a waiting room it leaves the room.
        Assert.Contains("[screen InGame]", Run("resume"));
        Assert.Equal(0, EngineHost.ExceptionCount);
        ToLobby();
        Run("room DTM MidgetCar Night 10 2");
        Run("wait 2");
        Run("click JoinRoomButton");
        Run("resume");
        // Resuming in a waiting room leaves the room and returns to the lobby.
        Assert.False(PhotonNetwork.inRoom);
        Assert.Equal(UIManager.UIScreen.MultiPlayerLobby, Game.Screen);
    }

    [Fact]
    public void ResultsListFinishedRacingAndLeftPlayersAndTheVoteRestarts()
    {
        HostRace("Bob", "Carl");
        Run("wait 40");
        Run("leave Carl");
        RunUntil(UIManager.UIScreen.EndOfGame);
        Run("wait 1.5");
        var rows = UIManager.Instance.EndOfGameUIInstance.MultiPlayerResultElements;
        Assert.StartsWith("Bob in race", rows[1].DriverNameText.text);
        // Carl left mid-race, so he is listed third as DNF behind the two finishers.
        Assert.Equal(new[] { "1", "2", "DNF" }, rows.Take(3).Select(r => r.FinishPositionText.text));
        // The restart vote is not yet open when the results first show.
        Assert.False(UIManager.Instance.EndOfGameUIInstance.RestartGameButton.interactable);

        var shown = Run("wait 5");
        Assert.Contains("MultiPlayerResultElements1/BestLapTimeText: 0:20.700", shown);
        // The vote countdown is then running, still in the fifties of seconds.
        Assert.Matches("VOTE RESTART - 5[0-9]s", shown);
        Run("click RestartGameButton");
        RunUntil(UIManager.UIScreen.InGame, 30);
        // The restart vote brings Bob back into the new race with a car.
        Assert.NotNull(Car("Bob"));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void AVoteAloneSaysNotEnoughPlayersAndLeaves()
    {
        HostRace("Bob");
        RunUntil(UIManager.UIScreen.EndOfGame);
        Run("wait 5");
        Run("leave Bob");
        Run("click RestartGameButton");
        // With Bob gone the vote has no one to join it, so the local player is told and leaves the
        // room.
        Assert.Contains("NOT ENOUGH PLAYERS", Run("wait 2"));
        Assert.False(PhotonNetwork.inRoom);
        Run("click CloseGameButton");
        Assert.Equal(UIManager.UIScreen.MultiPlayerLobby, Game.Screen);

        // The next race's results open without the old warning.
        Run("toggle CreateTab");
        Run("click CreateRoomButton");
        Run("player Carl");
        Run("click ReadyCheckButton#1");
        Run("click " + StartRace);
        RunUntil(UIManager.UIScreen.EndOfGame);
        // A fresh race's results must not carry over the previous warning.
        Assert.DoesNotContain("NOT ENOUGH PLAYERS", Run("wait 5"));
    }

    [Fact]
    public void AJoinerRacesTheRemoteHostsRaceToTheResultsAndTheRestart()
    {
        ToLobby();
        // A remote-hosted room with 2 laps and 2 players, so the local player joins as a
        // non-master.
        Run("room DTM MidgetCar Night 2 2");
        Run("wait 2");
        Run("click JoinRoomButton");
        Assert.False(PhotonNetwork.isMasterClient);
        // The joiner's ready button is the third, after the two remote players' buttons.
        Run("click ReadyCheckButton#3");
        RunUntil(UIManager.UIScreen.InGame, 30);
        Assert.NotNull(Car("Player1"));
        RunUntil(UIManager.UIScreen.EndOfGame);
        var shown = Run("wait 5");
        Assert.Contains("MultiPlayerResultElements1/DriverNameText: Player1", shown);
        Assert.Contains("MultiPlayerResultElements2/BestLapTimeText: 0:20.900", shown);
        Assert.Matches("VOTE RESTART - 5[0-9]s", shown);
        Run("click RestartGameButton");
        RunUntil(UIManager.UIScreen.InGame, 30);
        RunUntil(UIManager.UIScreen.EndOfGame);

        // No vote this time: the host's 60 s run out, and the joiner is told and leaves the room.
        Assert.DoesNotContain("NOT ENOUGH PLAYERS", Run("wait 50"));
        Assert.True(PhotonNetwork.inRoom);
        Assert.Contains("NOT ENOUGH PLAYERS", Run("wait 15"));
        Assert.False(PhotonNetwork.inRoom);
        Run("click CloseGameButton");
        Assert.Equal(UIManager.UIScreen.MultiPlayerLobby, Game.Screen);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }
}
