// Stand-in for IRDS (AI racing system): places the cars, counts down, then drives each car round the lap at a
// steady pace it gives the car and raises the race events; positions, lap times and the finish follow from them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>Race settings (the game's ApplicationManager exposes one as IRDSLoader). IRDS reads
/// IRDSLevelLoadVariables.Current: the last one to Awake, or one set through Current.</summary>
public class IRDSLevelLoadVariables : MonoBehaviour
{
    public string selectedCar = "";
    public int laps = 2;
    public string trackToRace = "";
    public int gridPosNumber;
    public int aiCount;
    public int aiLevel = 1; // 0 easy, 1 medium, 2 hard
    public List<string> aiDriverNames = new List<string>();
    /// <summary>Set for multiplayer: IRDS then places no cars and waits for the game's StartTheRace.</summary>
    public bool multiplayer;

    static IRDSLevelLoadVariables _current;
    public static IRDSLevelLoadVariables Current {
        get {
            if (_current == null) _current = Object.FindObjectOfType<IRDSLevelLoadVariables>();
            if (_current == null) {
                var go = new GameObject("IRDSLevelLoadVariables");
                Object.DontDestroyOnLoad(go);
                _current = go.AddComponent<IRDSLevelLoadVariables>();
            }
            return _current;
        }
        set { _current = value; }
    }

    void Awake() { _current = this; }
}

public class IRDSCarControllerAI : MonoBehaviour
{
    public enum SubTrackChooseModes { Random, Nearest, Farthest }

    public string driverName;
    public int myGridPosition;
    public int racePosition;
    public float fastestLapTime;
    public bool isPlayer;
    /// <summary>Seconds per lap; 0 = given at the start (IRDSStatistics.BaseLapTime, scaled for AI by the AI level).</summary>
    public float lapTime;

    public event Action<int> onLapCompletedValue;
    public event Action onPositionChanged;
    public event Action onRaceEnd;

    internal bool networkCar, finished;
    bool endRaised;
    int crossings; // times over the line; lap n is driven after n crossings, the race ends at totalLaps + 1
    float lastCross, lastLap, finishTime;
    readonly List<int> pending = new List<int>();

    public string GetDriverName() { return driverName; }
    public int GetLap() { return crossings; }
    /// <summary>Duration of the last completed lap.</summary>
    public float GetEllapsedTime() { return lastLap; }
    public float GetFastestLapTime() { return fastestLapTime; }
    public float GetCurrentTotalRaceTime() { return finished ? finishTime : IRDSStatistics.RaceTime; }
    public float GetCurrentLapTime() { return finished ? lastLap : IRDSStatistics.canRace ? IRDSStatistics.RaceTime - lastCross : 0f; }

    internal bool Finished => finished;
    internal float FinishTime => finishTime;
    float Offset => 0.002f * myGridPosition; // laps behind the line on the grid
    internal float Progress => finished ? IRDSStatistics.totalLaps : (lapTime > 0 ? IRDSStatistics.RaceTime / lapTime : 0f) - Offset;
    float CrossTime(int k) { return (k - 1 + Offset) * lapTime; }

    /// <summary>Counts the line crossings up to race time t (exact times, so every lap lasts lapTime).</summary>
    internal void Advance(float t)
    {
        while (!finished && lapTime > 0 && t >= CrossTime(crossings + 1)) {
            float ct = CrossTime(++crossings);
            if (crossings > 1) {
                lastLap = ct - lastCross;
                if (fastestLapTime <= 0 || lastLap < fastestLapTime) fastestLapTime = lastLap;
            }
            lastCross = ct;
            pending.Add(crossings);
            if (crossings > IRDSStatistics.totalLaps) { finished = true; finishTime = ct; }
        }
    }

    internal void SetPosition(int pos, bool force)
    {
        if (pos == racePosition && !force) return;
        racePosition = pos;
        onPositionChanged?.Invoke();
    }

    /// <summary>Raises the lap events counted by Advance (value = crossings so far), then the race end.</summary>
    internal void Flush()
    {
        var laps = pending.ToArray();
        pending.Clear();
        foreach (int k in laps) onLapCompletedValue?.Invoke(k);
        if (finished && !endRaised) { endRaised = true; onRaceEnd?.Invoke(); }
    }

    /// <summary>Visuals only: a circle of radius 50 m, one turn a lap.</summary>
    internal void Move()
    {
        float a = Progress * 2f * MathF.PI, r = 50f + 3f * (myGridPosition % 3);
        transform.position = new Vector3(r * MathF.Cos(a), 0f, r * MathF.Sin(a));
    }
}

public class IRDSStatistics : MonoBehaviour
{
    static IRDSStatistics _instance;
    public static IRDSStatistics instance {
        get {
            if (_instance == null) { var f = FindObjectOfType<IRDSStatistics>(); if (f != null) _instance = f; }
            return _instance;
        }
    }
    public static IRDSCarControllerAI CurrentCar;
    public static int totalLaps;
    public static bool canRace;
    /// <summary>Host hook: the player's lap time in game seconds; AI laps are this times 1.035 - 0.04 * aiLevel + 0.01 * n.</summary>
    public static float BaseLapTime = 20f;
    /// <summary>Host hook: countdown steps, one a second (onInitialCounting 1..CountdownSteps).</summary>
    public static int CountdownSteps = 3;
    internal static float RaceTime;

    public event Action<int> onInitialCounting;
    public event Action onRaceStart;

    internal readonly List<IRDSCarControllerAI> cars = new List<IRDSCarControllerAI>();
    bool started;

    void Awake()
    {
        _instance = this;
        CurrentCar = null;
        canRace = false;
        RaceTime = 0f;
        totalLaps = IRDSLevelLoadVariables.Current.laps;
    }

    void OnDestroy() { if (ReferenceEquals(_instance, this)) canRace = false; }

    /// <summary>Cars in race order: finished ones by finish time, then by distance, then by grid slot.</summary>
    public List<IRDSCarControllerAI> GetAllDriversList()
    {
        return cars.Where(c => c != null).OrderBy(c => c.Finished ? 0 : 1)
            .ThenBy(c => c.Finished ? c.FinishTime : -c.Progress).ThenBy(c => c.myGridPosition).ToList();
    }

    /// <summary>Counts down (onInitialCounting 1, 2, 3 a second apart), then lets the cars go.</summary>
    public void StartTheRace()
    {
        if (started) return;
        started = true;
        StartCoroutine(Countdown());
    }

    IEnumerator Countdown()
    {
        yield return null; // let every Start of the scene run first
        for (int i = 1; i <= CountdownSteps; i++) {
            onInitialCounting?.Invoke(i);
            yield return new WaitForSeconds(1f);
        }
        int level = IRDSLevelLoadVariables.Current.aiLevel, n = 0;
        foreach (var c in cars.Where(c => c != null).OrderBy(c => c.myGridPosition))
            if (c.lapTime <= 0) c.lapTime = c.isPlayer ? BaseLapTime : BaseLapTime * (1.035f - 0.04f * level + 0.01f * n++);
        RaceTime = 0f;
        canRace = true;
        UpdatePositions(true);
        onRaceStart?.Invoke();
    }

    void Update()
    {
        if (!canRace || !started) return;
        RaceTime += Time.deltaTime;
        var all = cars.Where(c => c != null).ToArray();
        foreach (var c in all) c.Advance(RaceTime);
        UpdatePositions(false);
        foreach (var c in all) if (c != null) c.Flush();
        foreach (var c in all) if (c != null && !c.networkCar) c.Move();
    }

    internal void UpdatePositions(bool force)
    {
        var order = GetAllDriversList();
        for (int i = 0; i < order.Count; i++) order[i].SetPosition(i + 1, force);
    }
}

public class IRDSPlaceCars : MonoBehaviour
{
    static IRDSPlaceCars _instance;
    public static IRDSPlaceCars instance {
        get {
            if (_instance == null) { var f = FindObjectOfType<IRDSPlaceCars>(); if (f != null) _instance = f; }
            return _instance;
        }
    }
    public static event Action<GameObject, bool> OnCarCreated;

    /// <summary>Its children are the grid slots in order (16 are made here if the scene gives none).</summary>
    public Transform gridPositionsCarsRollingStart;

    void Awake()
    {
        _instance = this;
        if (gridPositionsCarsRollingStart != null) return;
        gridPositionsCarsRollingStart = new GameObject("GridPositions").transform;
        gridPositionsCarsRollingStart.SetParent(transform);
        for (int i = 0; i < 16; i++) {
            var slot = new GameObject("Grid" + i).transform;
            slot.SetParent(gridPositionsCarsRollingStart);
            slot.position = new Vector3(4f * (i % 2), 0f, -6f * i);
        }
    }

    /// <summary>Single player: the player car from Cars/selectedCar on slot gridPosNumber, AI cars on the other
    /// slots (same prefab, names from aiDriverNames), then the countdown.</summary>
    void Start()
    {
        var v = IRDSLevelLoadVariables.Current;
        if (v.multiplayer) return;
        int player = Math.Clamp(v.gridPosNumber, 0, Math.Max(0, v.aiCount)), ai = 0;
        for (int g = 0; g <= v.aiCount; g++)
            CreateCar(v.selectedCar, g == player ? "Player" : v.aiDriverNames[ai++ % v.aiDriverNames.Count], g, g == player);
        IRDSStatistics.instance.StartTheRace();
    }

    void CreateCar(string car, string driver, int grid, bool isPlayer)
    {
        var prefab = Resources.Load<GameObject>("Cars/" + car);
        var go = prefab != null ? Instantiate(prefab) : new GameObject(car);
        go.SetActive(true);
        if (grid < gridPositionsCarsRollingStart.childCount) {
            var slot = gridPositionsCarsRollingStart.GetChild(grid);
            go.transform.position = slot.position;
            go.transform.rotation = slot.rotation;
        }
        var c = go.GetComponent<IRDSCarControllerAI>();
        if (c == null) c = go.AddComponent<IRDSCarControllerAI>();
        c.driverName = driver;
        c.myGridPosition = grid;
        c.isPlayer = isPlayer;
        if (isPlayer) IRDSStatistics.CurrentCar = c;
        OnCarCreated?.Invoke(go, isPlayer);
        var sources = go.GetComponentsInChildren<AudioSource>();
        if (sources.Length == 0) sources = new[] { go.AddComponent<AudioSource>() };
        foreach (var s in sources) IRDSSoundController.AudioSourceCreated(s);
        RegisterNewCar(c, false);
    }

    /// <summary>Adds a car to the race; networkCar: moved by the network, not by IRDS.</summary>
    public void RegisterNewCar(IRDSCarControllerAI car, bool networkCar)
    {
        var stats = IRDSStatistics.instance;
        car.networkCar = networkCar;
        if (!stats.cars.Contains(car)) stats.cars.Add(car);
        stats.UpdatePositions(false);
    }

    /// <summary>The local human car (multiplayer); its grid slot is the one nearest to where it stands.</summary>
    public void AddNewPlayerCar(IRDSCarControllerAI car, IRDSOtherPlayers player, string playerName)
    {
        car.driverName = playerName;
        car.isPlayer = true;
        int best = 0;
        for (int i = 1; i < gridPositionsCarsRollingStart.childCount; i++)
            if (Vector3.Distance(gridPositionsCarsRollingStart.GetChild(i).position, car.transform.position) <
                Vector3.Distance(gridPositionsCarsRollingStart.GetChild(best).position, car.transform.position)) best = i;
        car.myGridPosition = best;
        IRDSStatistics.CurrentCar = car;
        RegisterNewCar(car, false);
    }

    /// <summary>Takes a car out of the race; destroyCar also destroys its GameObject.</summary>
    public void RemoveCar(IRDSCarControllerAI car, bool destroyCar = true)
    {
        var stats = IRDSStatistics.instance;
        stats.cars.Remove(car);
        if (ReferenceEquals(IRDSStatistics.CurrentCar, car)) IRDSStatistics.CurrentCar = null;
        if (destroyCar && car != null) Destroy(car.gameObject);
        stats.UpdatePositions(false);
    }
}
