/*
 * A singleton for the player's car that ties the AI car controller's race events to lap records,
 * UI and end-of-race bookkeeping. Awake gathers child renderers and components and subscribes to
 * lap, position and race-end events. Lap completions fill a dictionary keyed by lap number,
 * position changes are staged and applied in LateUpdate, and race end submits results and opens
 * the end screen. Other code reads lap data, position and the current lap through the properties,
 * and calls the helpers to retexture the car or apply shadow settings.
 */
using FSG;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;


/// <summary>
/// <para>This class should deal with all code related to things that effect the player's
/// vehicle.</para>
/// </summary>
public class PlayerAPI : FSGSingleton<PlayerAPI>
{
    // Properties
    public List<Material> MaterialsOnCar { get; private set; }

    public DirtScript DirtScriptInstance { get; private set; }

    public EVP.VehicleAudio VehicleAudioInstance { get; private set; }

    public Dictionary<int, float> LapTimesDictionary
    {
        get { return _lapTimesDictionary; }
    }

    /// <summary>
    /// Built by SortLapTimesByValue and null until then; the query is deferred, so it reflects the
    /// dictionary at the moment it is enumerated.
    /// </summary>
    public IOrderedEnumerable<KeyValuePair<int, float>> SortedLapTimes { get; private set; }

    public int RacePosition
    {
        get { return _currentPosition; }
    }

    public int CurrentLap { get; private set; }

    public float CurrentLapTime
    {
        get { return _carControllerAiInstance.GetCurrentLapTime(); }
    }

    public float FastestLapTime
    {
        get { return _carControllerAiInstance.GetFastestLapTime(); }
    }

    // Private
    private PilotAnimator _pilotAnimator;

    private Dictionary<int, float> _lapTimesDictionary = new Dictionary<int, float>();
    private MeshRenderer[] _meshRenderers;

    private IRDSCarControllerAI _carControllerAiInstance;

    /// <summary>
    /// The position staged by OnPositionChange and copied to _currentPosition in LateUpdate.
    /// </summary>
    private int _futurePosition;
    private int _currentPosition;
    private bool isApplicationQuitting;
    private bool _shouldChangePlayerPosition;

    // Unity
    protected override void Awake()
    {
        base.Awake();

        name = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;

        _meshRenderers = this.CheckChildComponentsExist<MeshRenderer>();
        _pilotAnimator = this.CheckChildComponentExists<PilotAnimator>();
        _carControllerAiInstance = this.CheckComponentExists<IRDSCarControllerAI>();

        DirtScriptInstance = this.CheckComponentExists<DirtScript>();
        VehicleAudioInstance = this.CheckComponentExists<EVP.VehicleAudio>();

         _carControllerAiInstance.onLapCompletedValue += OnLapComplete;
        _carControllerAiInstance.onPositionChanged += OnPositionChange;
        _carControllerAiInstance.onRaceEnd += OnRaceEnded;

        FSGSingleton<AudioManager>.Instance.PlayMusic(false);
    }

    private void Start()
    {
        FSGSingleton<CF2FSGManager>.Instance.DisableAllControls(false);

        TrackManager.Instance.IRDSCarCameraInstance.ChangeToPlayerCar();
        SetCarShadowsState();
        FSGSingleton<AudioManager>.Instance.FadeVehicleSounds(false);

        UIManager.Instance.InGameScreenUIInstance.PlayerFastestLapTimeOverall =
            FSGSingleton<PlayerStatisticsManager>.Instance.GetDetailsFor().BestTime;
    }

    private void LateUpdate()
    {
        // Applying the staged position once per frame, after all Update calls, lets several
        // changes in one frame collapse to the last one and triggers a single UI refresh.
        if (_shouldChangePlayerPosition)
        {
            _shouldChangePlayerPosition = false;
            _currentPosition = _futurePosition;

            UIManager.Instance.InGameScreenUIInstance.PositionVisualsRequireRefresh = true;
        }
    }

    private void OnDisable()
    {
        // Unity calls OnApplicationQuit before OnDisable when quitting, so this flag skips screen
        // cleanup and the music restart during shutdown.
        if (!isApplicationQuitting)
        {
            DirtScriptInstance.TryCleanScreen();
            FSGSingleton<AudioManager>.Instance.PlayMusic(true);
        }
    }

    private void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    public void SetPreferredControls()
    {
        // Copies the three recognized modes to the control manager; any other value leaves its
        // mode unchanged.
        switch (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PreferedControlMode)
        {
            case GameConstants.ControlMode.TiltSteering:
                CF2FSGManager.Instance.ControlMode = GameConstants.ControlMode.TiltSteering; break;
            case GameConstants.ControlMode.DirectionalArrows:
                CF2FSGManager.Instance.ControlMode = GameConstants.ControlMode.DirectionalArrows; break;
            case GameConstants.ControlMode.VirtualWheel:
                CF2FSGManager.Instance.ControlMode = GameConstants.ControlMode.VirtualWheel; break;
            default: break;
        }
    }

    public void SetTexturesTo(Texture texture)
    {
        // Rebuilt on every call, so it holds only the materials from the latest retexture.
        MaterialsOnCar = new List<Material>();

        // One copy of the first renderer's material, carrying the new texture, is shared by all
        // renderers, so _meshRenderers must not be empty.
        Material tempMat = new Material(_meshRenderers[0].material)
        {
            mainTexture = texture,
            name = "CarMaterial"
        };

        foreach (var mr in _meshRenderers)
        {
            mr.material = tempMat;
            MaterialsOnCar.Add(mr.material);
        }
    }

    public void SortLapTimesByValue()
    {
        if (_lapTimesDictionary != null)
        {
            SortedLapTimes = _lapTimesDictionary.OrderBy(entry => entry.Value);
        }
    }

    public IEnumerable<KeyValuePair<int, float>> GetLastLaps(int numberOfLaps)
    {
        // Assumes the keys run from 1 to Count. For example, 5 recorded laps and a request for 3
        // give indices 2 to 4, which is keys 3, 4 and 5; a request above Count returns every lap.
        int firstLapIndex = Mathf.Max(0, (_lapTimesDictionary.Count - numberOfLaps));
        int nOfLaps = Mathf.Min(_lapTimesDictionary.Count, numberOfLaps);
        Dictionary<int, float> lastLapDict = new Dictionary<int, float>(nOfLaps);

        for (int i = firstLapIndex; i < (firstLapIndex + nOfLaps); i++)
        {
            lastLapDict.Add((i + 1), _lapTimesDictionary[i + 1]);
        }

        return lastLapDict;
    }

    public void SetCarShadowsState()
    {
        GameConstants.CarCameraTypes camType = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.CameraLocation;
        // Only the two exterior cameras cast and receive car shadows, and the helmet is hidden
        // only for the interior camera.
        bool castShadows = camType == GameConstants.CarCameraTypes.ExteriorFar || camType == GameConstants.CarCameraTypes.ExteriorNear;

        foreach (var mr in _meshRenderers)
        {
            mr.shadowCastingMode = castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            mr.receiveShadows = castShadows;
        }

        _pilotAnimator.PilotHelmetMeshRenderer.enabled = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.CameraLocation != GameConstants.CarCameraTypes.Interior;
    }

    // Player FSG Events
    private void OnRaceEnded()
    {
        switch (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode)
        {
            case GameConstants.RaceType.HotLaps:
                break;

            // Multiplayer sends the best lap both to the Photon manager and to the leaderboard;
            // hot laps add nothing extra.
            case GameConstants.RaceType.MultiPlayer:
            {
                FSGPunSingleton<PhotonManager>.Instance.SetBestLapTime(FastestLapTime);
                FSGSingleton<LeaderboardManager>.Instance.PushLeaderboardTime(
                    IRDSStatistics.CurrentCar.GetFastestLapTime());
                break;
            }

            case GameConstants.RaceType.Career:
            {
                CareerModeManager.Instance.UpdateResultsForRace();
                break;
            }
        }

        // Experience, statistics and the rate prompt apply to every race mode.
        FSGSingleton<ExperienceManager>.Instance.AddPlayerExp(GameConstants.GetXpValueToGrant());
        FSGSingleton<PlayerStatisticsManager>.Instance.AddStatistics(IRDSStatistics.CurrentCar.racePosition,
            IRDSStatistics.CurrentCar.GetFastestLapTime());

        FSGSingleton<RateAppManager>.Instance.ShowRateApp(false);

        // Builds SortedLapTimes before the end screen is shown.
        SortLapTimesByValue();

        // Update UI
        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode ==
            GameConstants.RaceType.Career)
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.EndOfGameCareer);
        }
        else
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.EndOfGame);
        }
    }

    private void OnLapComplete(int currentLap)
    {
        // The event value is shifted down by one: 1 becomes 0 and is ignored, and 3 becomes lap 2.
        // The original value is kept only when the lower key is already recorded.
        EnsureUniqueLapIndex(ref currentLap);

        if (currentLap == 0)
        {
            return;
        }
        CurrentLap = currentLap;

        _lapTimesDictionary.Add(currentLap, _carControllerAiInstance.GetEllapsedTime());

        // Update UI
        if (currentLap != IRDSStatistics.totalLaps)
        {
            UIManager.Instance.InGameScreenUIInstance.OnPlayerCompleteLap(currentLap, _lapTimesDictionary[currentLap],
                _carControllerAiInstance.fastestLapTime, _carControllerAiInstance.GetCurrentTotalRaceTime(),
                _currentPosition);
        }
    }

    private void OnPositionChange()
    {
        _shouldChangePlayerPosition = true;
        _futurePosition = _carControllerAiInstance.racePosition;
    }

    /// <summary>
    /// For example, with laps 1 and 2 recorded, a value of 3 becomes 2, finds that key taken and is
    /// restored to 3.
    /// </summary>
    private void EnsureUniqueLapIndex(ref int currentLap)
    {
        currentLap -= 1;
        if (_lapTimesDictionary.ContainsKey(currentLap))
        {
            currentLap += 1;
        }
    }
}
