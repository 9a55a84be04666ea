using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FSG.Log;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// App flow, kept from the first scene on: loads the race scenes (held at 90 % until
/// ActivateSceneNow/ActivateSceneIn), leaves or restarts a race, keeps the pause state, the IRDS
/// load variables and the driver profiles, and reports device facts.
/// A race scene is named after its track, the GameConstants.Tracks value ("DTM"); the time of
/// day is not part of the name (TrackPostProcessor applies it).
/// </summary>
public class ApplicationManager : FSGSingleton<ApplicationManager>
{
    /// <summary>What IRDS reads when a race scene loads: car, laps, "&lt;Track&gt;&lt;DayNight&gt;", grid slot.</summary>
    public IRDSLevelLoadVariables IRDSLoader;
    /// <summary>Driver profiles; a Driver missing here gets one named after it ("Sadie_Siegel" → "Sadie Siegel").</summary>
    public FSGDriver[] Drivers = new FSGDriver[0];

    const float ELLIPSE_STEP_TIME = 0.4f;
    const float IPHONE_X_MIN_RATIO = 2.1f;
    static readonly Regex DEFAULT_NAME = new Regex(@"^Player\d{9}$");

    AsyncOperation _sceneLoad;
    bool _isPaused;

    public IEnumerable<FSGDriver> RegisteredDrivers { get { return Drivers; } }

    /// <summary>The scene load under way (a race load waits at progress 0.9 to be activated); null when none.</summary>
    public AsyncOperation SceneLoadingRoutine
    {
        get { return _sceneLoad != null && !_sceneLoad.isDone ? _sceneLoad : null; }
    }

    /// <summary>Pausing a race stops game time (Time.timeScale 0).</summary>
    public bool IsPaused
    {
        get { return _isPaused; }
        set
        {
            _isPaused = value;
            Time.timeScale = value ? 0f : 1f;
        }
    }

    /// <summary>Notched screens (iPhone X and alike) are more than 2.1 times as long as wide.</summary>
    public bool IsIphoneX
    {
        get
        {
            float shortSide = Mathf.Min(Screen.width, Screen.height);
            return shortSide > 0 && Mathf.Max(Screen.width, Screen.height) / shortSide > IPHONE_X_MIN_RATIO;
        }
    }

    public string DeviceName
    {
        get
        {
            string name = Environment.MachineName;
            if (string.IsNullOrEmpty(name))
            {
                return GameConstants.DEFAULT_DEVICE_NAME;
            }
            return name.Length > GameConstants.MAX_CHARS_IN_DEVICE_NAME ? name.Substring(0, GameConstants.MAX_CHARS_IN_DEVICE_NAME) : name;
        }
    }

    /// <summary>The race scene for the loader's track: the Tracks name that starts trackToRace.</summary>
    string RaceSceneName
    {
        get
        {
            string scene = null;
            foreach (string track in Enum.GetNames(typeof(GameConstants.Tracks)))
            {
                if (IRDSLoader.trackToRace.StartsWith(track, StringComparison.Ordinal) && (scene == null || track.Length > scene.Length))
                {
                    scene = track;
                }
            }
            return scene;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
        if (IRDSLoader == null)
        {
            IRDSLoader = GetComponent<IRDSLevelLoadVariables>();
        }
        if (IRDSLoader == null)
        {
            IRDSLoader = gameObject.AddComponent<IRDSLevelLoadVariables>();
        }
        RegisterMissingDrivers();
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void Start()
    {
        SetInputModes();
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SetInputModes();
    }

    /// <summary>
    /// InputManager turns both modes off in its Awake; once it exists (it may come with a later
    /// scene) keys are turned on for computers, swipes for phones.
    /// </summary>
    void SetInputModes()
    {
        bool isPhone = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        InputManager input = FSGSingleton<InputManager>.Instance;
        if (input != null)
        {
            input.KeyboardControls = !isPhone;
            input.SwipeControls = isPhone;
            // The menus open on the bottom bar, which starts shown, so its Show never focuses it.
            if (input.CurrentActiveInputHandler == null && FSGSingleton<UIManager>.Instance != null)
            {
                FSGSingleton<UIManager>.Instance.BottomBarUIInstance.SetFocus(true);
            }
        }
    }

    /// <summary>True while the player still has the temporary "Player#########" name.</summary>
    public bool IsDefaultName()
    {
        string name = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;
        return string.IsNullOrEmpty(name) || DEFAULT_NAME.IsMatch(name);
    }

    /// <summary>".", ".." and "..." in turn.</summary>
    public string GetEllipse()
    {
        int dots = 1 + (int)(Time.time / ELLIPSE_STEP_TIME) % GameConstants.ELLIPSES_TEXT.Length;
        return GameConstants.ELLIPSES_TEXT.Substring(0, dots);
    }

    #region Scene loading

    /// <summary>Single player and hot laps: the caller has shown the loading screen.</summary>
    public void LoadSceneToStartRace()
    {
        LoadRaceScene();
    }

    /// <summary>Multiplayer: activated once every player has loaded (LoadingScreenUI).</summary>
    public void LoadSceneToMultiplayer()
    {
        LoadRaceScene();
    }

    /// <summary>Sets up the next career race (track, time, car, AI, laps) and loads it.</summary>
    public void LoadNextCareerTrackScene()
    {
        CareerModeManager career = CareerModeManager.Instance;
        PlayerPreferencesManager prefs = FSGSingleton<PlayerPreferencesManager>.Instance;

        prefs.SetRaceMode(GameConstants.RaceType.Career);
        prefs.SetPreferredCar(career.GetCurrentCarTypes());
        prefs.SetAIDifficulty(career.GetCurrentAIDifficulty());
        prefs.SetAIQuantity(CareerModeManager.NUMBER_OF_AI_CARS_IN_CAREER_MODE);
        prefs.SetNumberOfLaps(CareerModeManager.NumberOfLapsPerCareerRace);
        prefs.SetLastPlayedTrack(career.GetCurrentRaceTrack());
        // After the track, which GetNextTimeOfDay reads (DownUnderSpeedway races at night).
        prefs.SetTimeTrack(career.GetNextTimeOfDay());

        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.LoadingScreen);
        LoadRaceScene();
    }

    /// <summary>The menus' empty backdrop scene.</summary>
    public void LoadEmptyScene()
    {
        LoadScene(GameConstants.EMPTY_SCENE, true);
    }

    public void ActivateSceneNow()
    {
        if (_sceneLoad != null)
        {
            _sceneLoad.allowSceneActivation = true;
        }
    }

    public void ActivateSceneIn(float seconds)
    {
        StartCoroutine(ActivateSceneAfter(seconds));
    }

    IEnumerator ActivateSceneAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        ActivateSceneNow();
    }

    /// <summary>
    /// Loads the race the preferences describe, held until activated, and hands IRDS its settings:
    /// car, laps, track and time, AI count and level, and the AI drivers with the player's grid
    /// slot. A career race lines up the series by its standings; other races put the player
    /// behind the drivers of the car type. Multiplayer cars are placed by PhotonManager.
    /// </summary>
    void LoadRaceScene()
    {
        IsPaused = false;
        PlayerPreferences prefs = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs;
        GameConstants.CarTypes car = prefs.Cars.LastPlayedCarType;
        GameConstants.RaceType mode = prefs.Settings.LastRaceMode;

        // Copied from the prefs, whichever screen or flow set them.
        IRDSLoader.selectedCar = car.ToString();
        IRDSLoader.laps = prefs.Settings.LastLapsCount;
        IRDSLoader.trackToRace = $"{prefs.Tracks.LastPlayedTrack}{prefs.Tracks.LastPlayedTrackDayNight}";
        IRDSLoader.multiplayer = mode == GameConstants.RaceType.MultiPlayer;
        IRDSLoader.aiCount = IRDSLoader.multiplayer ? 0 : prefs.Tracks.AIQuantity;
        IRDSLoader.aiLevel = (int)prefs.Tracks.AIDifficultyLevel;
        IRDSLoader.aiDriverNames = new List<string>();
        if (mode == GameConstants.RaceType.Career)
        {
            CareerModeManager career = CareerModeManager.Instance;
            int driverCount = career.CareerStagesDataInstance[career.PlayerCareerStatusDataInstance.SeriesId].CareerSeriesDriversAndScore.Count;
            for (int i = 0; i < driverCount; i++)
            {
                FSGDriver driver = GameConstants.GetDriverDataFromRealName(career.GetDriverNameOnGridPosition(i));
                if (driver != null)
                {
                    IRDSLoader.aiDriverNames.Add(driver.DriverRef.ToString());
                }
            }
            IRDSLoader.gridPosNumber = career.GetMyRankingPosition();
        }
        else
        {
            GameConstants.Driver playerDriver = prefs.Cars.GetDriverForCarType(car);
            foreach (GameConstants.Driver driver in GameConstants.GetDriversForCarType())
            {
                if (driver != playerDriver)
                {
                    IRDSLoader.aiDriverNames.Add(driver.ToString());
                }
            }
            IRDSLoader.gridPosNumber = IRDSLoader.aiCount;
        }
        IRDSLevelLoadVariables.Current = IRDSLoader;

        LoadScene(RaceSceneName, false);
    }

    /// <summary>A load still held is let through first: loads run in turn and one cannot be cancelled.</summary>
    void LoadScene(string scene, bool activate)
    {
        ActivateSceneNow();
        FSGDebug.LogFormat("Loading scene {0}", scene);
        _sceneLoad = SceneManager.LoadSceneAsync(scene);
        if (_sceneLoad != null)
        {
            _sceneLoad.allowSceneActivation = activate;
        }
    }

    #endregion

    #region Leaving a race

    /// <summary>
    /// Leaves the race scene for the menus' empty scene (or, with reloadRace, loads the same race
    /// again behind the loading screen). showError shows the "Something went wrong" popup (a
    /// multiplayer race was lost); showMenu shows the menu page of the race mode (single player,
    /// multiplayer lobby or career). With neither, the current screen stays (the career results),
    /// unless it is a race screen, which gives way to the menu page.
    /// </summary>
    public void ExitRace(bool reloadRace, bool showError = false, bool showMenu = false)
    {
        IsPaused = false;
        UIManager ui = FSGSingleton<UIManager>.Instance;

        if (reloadRace)
        {
            ui.ShowUI(UIManager.UIScreen.LoadingScreen);
            LoadRaceScene();
            return;
        }

        LoadEmptyScene();
        UIManager.UIScreen screen = ui.CurrentUIScreen;
        if (showError)
        {
            ui.ShowUI(UIManager.UIScreen.GenericWarning);
        }
        else if (showMenu || screen == UIManager.UIScreen.InGame || screen == UIManager.UIScreen.LoadingScreen || screen == UIManager.UIScreen.RaceOptionsScreen)
        {
            ui.OnHomeButtonPress();
        }
    }

    /// <summary>Runs the current race again with the same settings.</summary>
    public void RestartGame()
    {
        ExitRace(true);
    }

    #endregion

    void RegisterMissingDrivers()
    {
        List<FSGDriver> drivers = new List<FSGDriver>(Drivers);
        foreach (GameConstants.Driver driver in Enum.GetValues(typeof(GameConstants.Driver)))
        {
            if (!drivers.Exists(d => d != null && d.DriverRef == driver))
            {
                drivers.Add(new FSGDriver { DriverRef = driver, RealName = driver.ToString().Replace('_', ' ') });
            }
        }
        Drivers = drivers.ToArray();
    }
}
