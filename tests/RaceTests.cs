/*
 * Runs single-player races and hot laps from the menus through the race scene to the results.
 * SetUp walks from Home to the race options and applies them, and Start presses start and steps
 * until the race scene is counting down. RunTo steps up to 2000 frames to reach a screen, and Text
 * and Card read UI labels by hierarchy path. The constructor shortens IRDSStatistics.BaseLapTime
 * so races finish quickly, and Dispose puts it and the screen size back, since both are static and
 * would carry into later tests. Assertions cover loader settings, scene contents, HUD texts,
 * results rows, saved statistics and logged exceptions.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Screen = UIManager.UIScreen;

/// <summary>Single-player races and hot laps, from the menus through the race scene to the results.</summary>
public class RaceTests : GameTest, IDisposable
{
    /// <summary>
    /// A 2 s base lap keeps races short; expected times such as 0:02.000 in these tests follow from
    /// it.
    /// </summary>
    public RaceTests() { IRDSStatistics.BaseLapTime = 2f; }

    /// <summary>
    /// The class names IDisposable again, so a call through the interface reaches this method,
    /// which restores the statics before the base cleanup.
    /// </summary>
    public new void Dispose()
    {
        IRDSStatistics.BaseLapTime = 20f;
        // Undoes the notched screen size set by NotchedScreenStartCardsEndOnTheLastGridSlots.
        UnityEngine.Screen.width = 1920;
        UnityEngine.Screen.height = 1080;
        base.Dispose();
    }

    static PlayerPreferences Prefs => PlayerPreferencesManager.Instance.Prefs;
    static IRDSLevelLoadVariables Loader => ApplicationManager.Instance.IRDSLoader;
    /// <summary>
    /// Game.Find throws ArgumentException for a missing path, which the results tests use to prove
    /// a row list is absent.
    /// </summary>
    static string Text(string path) => Game.Find<Text>(path).text;
    /// <summary>
    /// The finish-position label of the i-th in-race position card.
    /// </summary>
    static string Card(int i) => Text($"InGamePositionElements{i}/FinishPositionText");

    /// <summary>From Home to the single-player page, then the race options the commands set.</summary>
    void SetUp(params string[] options)
    {
        StartToHome();
        // Dragging the main menu by -900 scrolls to the single-player page.
        Run("drag UIManager/ScrollableMainMenu -900");
        Run("click HotLapsUI/RaceSettingsSelectionButton");
        foreach (var option in options) Run(option);
        Run("click RaceOptionsUI/MainBackgroundButton/ApplyButton");
        Assert.Equal(Screen.SinglePlayer, Game.Screen);
    }

    /// <summary>START, the loading screen, then the race scene during its countdown.</summary>
    void Start()
    {
        Run("click HotLapsUI/StartRaceButton");
        // At most 200 frames. canRace still being false shows the race is in its countdown.
        for (int i = 0; i < 200 && Game.Screen != Screen.InGame; i++) EngineHost.Step();
        Assert.Equal(Screen.InGame, Game.Screen);
        Assert.False(IRDSStatistics.canRace);
    }

    void RunTo(Screen screen)
    {
        // At most 2000 frames, enough for a whole short race.
        for (int i = 0; i < 2000 && Game.Screen != screen; i++) EngineHost.Step();
        Assert.Equal(screen, Game.Screen);
    }

    [Fact]
    public void CarSelectionChangesBioPreviewAndLoader()
    {
        StartToHome();
        Run("click HomeScreenUI/CarRenderTextureButton");
        Assert.Equal(Screen.CarSelection, Game.Screen);
        Assert.Equal("Dirt Trackin", Text("DriverBioNameText"));
        Run("toggle CarToggleGroupComponent/MidgetCarToggle");
        // Toggling the midget car writes straight through to the scene loader's selected car.
        Assert.Equal("MidgetCar", Loader.selectedCar);
        Assert.Equal(UIManager.Instance.GetSpriteForCarType(GameConstants.CarTypes.MidgetCar, true), Game.Find<Image>("MidgetCarVisualImage").sprite);

        var drivers = GameConstants.GetDriversForCarType();
        Run("click CarSelectionUI/MainBackgroundButton/NextCarSkinButton");
        var driver = Prefs.Cars.GetDriverForCarType(GameConstants.CarTypes.MidgetCar);
        Assert.Equal(GameConstants.GetDriverData(driver).RealName, Text("DriverBioNameText"));
        Assert.Equal(driver, CarRenderTexture.Instance.CurrentDriver);

        // A saved driver of another car type; Previous wraps to the last driver instead of throwing.
        PlayerPreferencesManager.Instance.ChangeSkin(Enum.GetValues<GameConstants.Driver>().First(d => !drivers.Contains(d)));
        Run("click CarSelectionUI/MainBackgroundButton/PreviousCarSkinButton");
        Assert.Equal(GameConstants.GetDriverData(drivers[^1]).RealName, Text("DriverBioNameText"));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void TrackAndNightReachTheLoaderAndLightTheTrack()
    {
        SetUp();
        Run("click HotLapsUI/TrackSelectionButton");
        Run("toggle TrackSelectionToggleGroup/DTM");
        Run("toggle TimeToggleGroup/NightTimeToggle");
        Assert.Equal("DTMNight", Loader.trackToRace); // the time alone rebuilds it
        Run("click TrackSelectionUI/MainBackgroundButton/ApplyButton");
        // Subscribed before Start so the probe exists once the race scene loads. The handler stays
        // subscribed for the rest of the test.
        SceneManager.sceneLoaded += (scene, mode) => new GameObject("RealtimeProbe").AddComponent<ReflectionProbe>(); // no baked texture
        Start();
        Assert.Equal("DTM", SceneManager.GetActiveScene().name);
        Assert.True(GameObject.Find("NightLights").activeSelf);
        Assert.Null(GameObject.Find("DayLights"));
        Assert.Equal("SkyNight", RenderSettings.skybox.name);
        Assert.Equal("TrackNight", GameObject.Find("TrackSurface").GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal("NightSkidMaterial", UnityEngine.Object.FindObjectOfType<EVP.TireMarksRenderer>().material.name);
        Assert.Same(Resources.Load("Lightmaps/DTMNight/ReflectionProbe-0"), Game.Find<ReflectionProbe>("ReflectionProbe").customBakedTexture);
        // The night DTM scene must not gain a track post-processor.
        Assert.Null(UnityEngine.Object.FindObjectOfType<TrackPostProcessor>());
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void RaceOptionsSetUpHotLapsAndTheLoadingScreenLetsTheRaceIn()
    {
        SetUp("slide LapsSlider 12", "slide AIQuantitySlider 0", "click AILevelButton", "toggle TiltSteering/Toggle", "slide TiltSensitivitySlider 1.5");
        Assert.Equal("START HOT LAPS", Text("StartRaceButtonText"));
        // A slider value of 12 shows as 10 laps, and the loader later receives 10.
        Assert.Equal("10", Text("CurrentLapCountText"));
        Assert.Equal("Tilt Steering", Text("PreferredInputModeText"));
        Assert.Contains("1.5", Text("PreferredInputModeSensitivityText"));

        Run("click HotLapsUI/StartRaceButton");
        Assert.Equal(Screen.LoadingScreen, Game.Screen);
        Run("wait 2");
        // Unity's async loading reports 0.9 while it waits for activation, so the percentage label
        // shows two digits between 10% and 99%.
        Assert.Equal(0.9f, ApplicationManager.Instance.SceneLoadingRoutine.progress);
        Assert.Matches("^[1-9][0-9]%$", Text("LoadingPercentageText"));
        Run("wait 4");
        Assert.Equal(Screen.InGame, Game.Screen);
        Assert.Equal(GameConstants.RaceType.HotLaps, Prefs.Settings.LastRaceMode);
        Assert.Equal((10, 0, 1), (Loader.laps, Loader.aiCount, Loader.aiLevel));
        // Zero AI leaves the player's car as the only AI controller in the scene.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<IRDSCarControllerAI>());
    }

    [Fact]
    public void InRaceHudButtonsAndCarHelpers()
    {
        SetUp("toggle TiltSteering/Toggle");
        Start();
        var assistant = IRDSManagerFSGAssistant.Instance;
        Assert.Equal(5, assistant.OtherPlayers.Count);
        Assert.Contains(assistant.OtherPlayers, ai => ai.name == "FSG Mela" && ai.MaterialsOnCar[0].mainTexture != null);
        Assert.Equal(Prefs.Settings.PlayerName, PlayerAPI.Instance.name);
        Assert.Equal(AudioManager.Instance.SFXVehicleChannel, PlayerAPI.Instance.GetComponent<AudioSource>().outputAudioMixerGroup);
        Assert.False(AudioManager.Instance.IsMusicPlaying);
        // Tilt steering is chosen but stays inactive during the countdown; it takes effect 6
        // seconds later.
        Assert.NotEqual(GameConstants.ControlMode.TiltSteering, CF2FSGManager.Instance.ControlMode);

        Run("wait 6");
        Assert.Equal(GameConstants.ControlMode.TiltSteering, CF2FSGManager.Instance.ControlMode);
        Assert.Contains(SoundNames.startRace321, AudioManager.Instance.PlayedSounds);
        // Lap 2 of 5 and first of 6 cars: the player and the five AI counted above.
        Assert.Equal("<color=#ffff00ff>2</color>/5", Text("CurrentLapText"));
        Assert.Equal("<color=#ffff00ff>1</color>/6", Text("CurrentPositionText"));
        Assert.Equal(Prefs.Settings.PlayerName, Text("InGamePositionElements0/DriverNameText"));
        Assert.Equal("FSG Mela", Text("InGamePositionElements1/DriverNameText"));
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<TrackerOHD>(), m => m.PlayerNameText.text == "FSG Mela" && m.PlacementText.text == "2");

        Run("click InGameScreenUI/MainBackgroundButton/PauseButton");
        Assert.Equal(Screen.RaceOptionsScreen, Game.Screen);
        Assert.True(AudioManager.Instance.SFXBusPaused);
        float lapTime = PlayerAPI.Instance.CurrentLapTime;
        Run("wait 3");
        // While paused, the lap timer doesn't advance over 3 seconds.
        Assert.Equal(lapTime, PlayerAPI.Instance.CurrentLapTime);
        Run("click RaceOptionsUI/MainBackgroundButton/ResumeButton");
        Assert.Equal(Screen.InGame, Game.Screen);
        Assert.Equal(1f, Time.timeScale);

        Run("click InGameScreenUI/MainBackgroundButton/CameraButton");
        Run("click InGameScreenUI/MainBackgroundButton/CameraButton");
        // Two camera presses leave the camera on WheelRight, and that view turns off the car
        // body's shadow casting.
        Assert.Equal(GameConstants.CarCameraTypes.WheelRight, Prefs.Cars.CameraLocation);
        Assert.Equal(ShadowCastingMode.Off, PlayerAPI.Instance.GetComponentInChildren<MeshRenderer>().shadowCastingMode);
        Run("click InGameScreenUI/MainBackgroundButton/VisorButton");
        Assert.Equal("5", Text("VisorCountText"));

        // Car dirt, camera mount, centre of mass, throttle cap and crowd, as the frames went by.
        var car = PlayerAPI.Instance;
        Assert.True(car.MaterialsOnCar[0].GetFloat("_blueValue") > 0);
        Assert.Equal(car.transform.position.x, car.GetComponentInChildren<IRDSCameraPosition>().transform.position.x);
        Assert.Equal(car.GetComponent<CoGController>().DefaultCOGPosition, car.GetComponent<EVP.VehicleController>().centerOfMassPosition);
        var input = car.GetComponent<EVP.VehicleStandardInput>();
        // The throttle is capped at half. At a speed of 20 the minimum throttle rises to 0.25, and
        // a sudden drop to 5 sets it back to 0.
        Assert.Equal(0.5f, input.MaxThrottle);
        car.GetComponent<Rigidbody>().velocity = new Vector3(20f, 0f, 0f);
        EngineHost.Step();
        Assert.Equal(0.25f, input.MinThrottle);
        car.GetComponent<Rigidbody>().velocity = new Vector3(5f, 0f, 0f); // a crash drops the speed in one step
        EngineHost.Step();
        Assert.Equal(0f, input.MinThrottle);
        Assert.True(UnityEngine.Object.FindObjectOfType<CrowdAudioSource>().GetComponent<AudioSource>().volume > 0);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void LeaderFallingBehindSeesGapToLeader()
    {
        SetUp();
        Start();
        IRDSStatistics.CurrentCar.lapTime = 1f; // the player leads lap 1 by far...
        // Waits until the HUD starts showing lap deltas, before switching the player's lap time.
        for (int i = 0; i < 200 && !UIManager.Instance.InGameScreenUIInstance.ShouldUpdateLapDeltaTime; i++) EngineHost.Step();
        IRDSStatistics.CurrentCar.lapTime = 4f; // ...then drops to last before the others cross
        Run("wait 8");
        Assert.Equal("<color=#ffff00ff>3</color>/5", Text("CurrentLapText"));
        Assert.StartsWith("+", Text("LapTimeDeltaText")); // the gap to the leader, not the leader's timer
    }

    [Fact]
    public void FinishGrantsXpStatsAndRatePromptAndResultsRestartAndClose()
    {
        SetUp();
        Start();
        // Three races in a row; each race adds 10 experience and one completed race.
        for (int race = 1; race <= 3; race++)
        {
            RunTo(Screen.EndOfGame);
            Run("wait 6");
            Assert.Equal(10 * race, ExperienceManager.Instance.CurrentExp);
            Assert.Equal(race, PlayerStatisticsManager.Instance.GetRacesComplete(true, true, true));
            // Race mode shows the single-player result rows, never the hot-lap rows.
            Assert.Throws<ArgumentException>(() => Text("HotLapsResultElements0/LapIndexText"));
            Assert.Equal(Prefs.Settings.PlayerName, Text("SinglePlayerResultElements0/DriverNameText"));
            Assert.Equal("0:02.000", Text("SinglePlayerResultElements0/BestLapTimeText"));
            Assert.Equal("FSG Mela", Text("SinglePlayerResultElements1/DriverNameText"));
            // Row index 5 holds the sixth and last car.
            Assert.Equal("6", Text("SinglePlayerResultElements5/FinishPositionText"));
            if (race < 3) Run("click EndOfGameUI/MainBackgroundButton/RestartGameButton");
        }
        // The saved statistics list the last track and winged car, the 2 s best lap and three
        // races against AI.
        Assert.Contains($"\"Trk\":\"{Prefs.Tracks.LastPlayedTrack}\",\"Car\":\"WingedCar\",\"BestTime\":2.0,\"SoloGames\":0,\"AIGames\":3",
            File.ReadAllText(Path.Combine(DataFolder, "PlayerStatistics.json")));
        Run("click EndOfGameUI/MainBackgroundButton/CloseGameButton");
        Assert.Equal(Screen.SinglePlayer, Game.Screen);
        Assert.Equal(GameConstants.EMPTY_SCENE, SceneManager.GetActiveScene().name);
        Assert.True(AudioManager.Instance.IsMusicPlaying);
        int prompts = Prime31.EtceteraAndroid.ReviewPromptsShown.Count;
        Run("wait 6");
        Assert.Equal(prompts, Prime31.EtceteraAndroid.ReviewPromptsShown.Count);
        Run("drag UIManager/ScrollableMainMenu 900");
        Run("wait 6");
        // No review prompt appears on the single-player page; it shows once after the third race,
        // when Home is back on screen.
        Assert.Equal(prompts + 1, Prime31.EtceteraAndroid.ReviewPromptsShown.Count); // the third race, once Home shows
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void PlayerBelowTheLastResultRowShowsOwnLapTime()
    {
        // Ten AI make eleven cars, and a 4 s lap puts the player last.
        SetUp("slide AIQuantitySlider 10");
        Start();
        IRDSStatistics.CurrentCar.lapTime = 4f;
        RunTo(Screen.EndOfGame);
        Run("wait 9");
        // With only ten result rows, the last row shows the eleventh-placed player with their own
        // time.
        Assert.Equal("11", Text("SinglePlayerResultElements9/FinishPositionText"));
        Assert.Equal(Prefs.Settings.PlayerName, Text("SinglePlayerResultElements9/DriverNameText"));
        Assert.Equal("0:04.000", Text("SinglePlayerResultElements9/BestLapTimeText"));
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    [Fact]
    public void NotchedScreenStartCardsEndOnTheLastGridSlots()
    {
        UnityEngine.Screen.width = 2436;
        UnityEngine.Screen.height = 1125;
        SetUp("slide AIQuantitySlider 10");
        Start();
        // On a wide notched screen, the six cards show the top three and the last three grid
        // places, with the player in the final slot.
        Assert.Equal(new[] { "1", "2", "3", "9", "10", "11" }, Enumerable.Range(0, 6).Select(Card));
        Assert.Equal(Prefs.Settings.PlayerName, Text("InGamePositionElements5/DriverNameText"));
    }

    [Fact]
    public void HotLapsShowLastLapsDeltaAndLapList()
    {
        SetUp("slide AIQuantitySlider 0");
        Start();
        // A hot-laps run with no opponents has no position to show.
        Assert.Equal("-/-", Text("CurrentPositionText"));
        Run("wait 12");
        // In hot laps the cards list lap numbers, and the driver-name label holds the lap's time.
        Assert.Equal(new[] { "2", "3", "4" }, Enumerable.Range(0, 3).Select(Card));
        Assert.Equal("0:02.000", Text("InGamePositionElements2/DriverNameText"));
        Assert.Equal("0.000s", Text("LapTimeDeltaText"));
        RunTo(Screen.EndOfGame);
        Run("wait 6");
        // Hot laps give 3 experience, against the 10 for a race.
        Assert.Equal(3, ExperienceManager.Instance.CurrentExp);
        Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Enumerable.Range(0, 5).Select(i => Text($"HotLapsResultElements{i}/LapIndexText")));
        Assert.Equal("0:02.000", Text("HotLapsResultElements0/LapTimeText"));
        Assert.Equal("Personal Best: 0:02.000", Text("RHSBestLapTimeEverText"));
        // Hot laps show the lap list, never the race result rows.
        Assert.Throws<ArgumentException>(() => Text("SinglePlayerResultElements0/DriverNameText"));
    }
}
