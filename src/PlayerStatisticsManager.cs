/*
 * Keeps the player's statistics in memory, records each finished race into them, and saves them to
 * a JSON file under persistentDataPath and, in batches, to PlayFab user data. Each call to
 * SavePlayerStatsChanges restarts a five-second wait and decrements a batch counter. A single
 * coroutine waits out the timer, writes the file, and pushes to PlayFab once the counter reaches
 * zero; a successful push resets the counter. The counter is kept across launches in PlayerPrefs.
 * Play time runs from _gameStartTime and is added to the statistics on pause and destroy. Server
 * data is combined through MergeDataWithJson and the extension Merge, and the remaining methods
 * total the data for display.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.Analytics;
using MovementEffects;
using FSG.Log;
using System.IO;
using System.Xml.Serialization;
using PlayFab.DataModels;

public class PlayerStatisticsManager : FSGSingleton<PlayerStatisticsManager>
{
    /// <summary>
    /// These keys name the PlayFab user-data entries written by SerializeToDictionary and read by
    /// MergeDataWithJson. Renaming one leaves data already stored under the old key unread.
    /// </summary>
    public const string PLAYER_STATISTICS_PLAYED_GAMES_PLAYFAB_KEY = "PlayerStatisticsPlayedGames";
    public const string PLAYER_STATISTICS_DRIVERS_USED_PLAYFAB_KEY = "PlayerStatisticsDriversUsed";
    public const string PLAYER_STATISTICS_MINUTES_PLAYED_PLAYFAB_KEY = "PlayerStatisticsMinutesPlayed";
    public const string PLAYER_STATISTICS_CURRENT_XP_PLAYFAB_KEY = "PlayerStatisticsCurrentXp";

    private const string JSON_FILE_NAME = "PlayerStatistics";
    /// <summary>
    /// Formatted with JSON_FILE_NAME and appended to persistentDataPath, giving a path that ends in
    /// "/PlayerStatistics.json".
    /// </summary>
    private const string RESOURCES_PATH = "/{0}.json";
    private const float MAX_SAVE_WAIT_TIME = 5f; // in seconds
    /// <summary>
    /// Counts SavePlayerStatsChanges calls, not disk writes, between PlayFab pushes.
    /// </summary>
    private const int DATA_SAVES_TO_WAIT_TILL_PUSH_TO_PLAYFAB = 5;
    private const string PLAYER_PREF_BATCH_KEY = "PlayerStatsCountBatch";

    public PlayerStatistics Statistics;

    string _path;
    /// <summary>
    /// Seconds left before the pending disk write. It is reset to MAX_SAVE_WAIT_TIME on every
    /// change.
    /// </summary>
    float _saveTimer;
    /// <summary>
    /// Counts down from DATA_SAVES_TO_WAIT_TILL_PUSH_TO_PLAYFAB, and a push is attempted once it
    /// reaches zero or less.
    /// </summary>
    int _batchingCounter;
    /// <summary>
    /// Null while no save is pending, and used as the flag that stops a second save coroutine from
    /// starting.
    /// </summary>
    MovementEffects.CoroutineHandle _savingInProgressCoroutine;
    /// <summary>
    /// Start of the play time not yet added to MinutesPlayed.
    /// </summary>
    DateTime _gameStartTime;

    protected override void Awake()
    {
        base.Awake();
        _gameStartTime = DateTime.UtcNow;

        _path = string.Format("{0}{1}", Application.persistentDataPath, string.Format(RESOURCES_PATH, JSON_FILE_NAME));
        // The default applies on first launch, and a counter saved by OnDestroy replaces it.
        _batchingCounter = DATA_SAVES_TO_WAIT_TILL_PUSH_TO_PLAYFAB;

        if (PlayerPrefs.HasKey(PLAYER_PREF_BATCH_KEY))
        {
            _batchingCounter = PlayerPrefs.GetInt(PLAYER_PREF_BATCH_KEY);
        }

        // Must exist before LoadFromDisk, because Deserialize writes into this instance. Without a
        // file the defaults remain.
        Statistics = new PlayerStatistics();
        LoadFromDisk();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause) // named pause, but actually going to background
        {
            AddMinutesPlayed();
        }
        else
        {
            // Restarting the clock on resume keeps time spent in the background out of
            // MinutesPlayed.
            _gameStartTime = DateTime.UtcNow;
        }
    }

    void OnDestroy()
    {
        AddMinutesPlayed();
        // Persists the number of unpushed saves so that batching continues on the next launch.
        PlayerPrefs.SetInt(PLAYER_PREF_BATCH_KEY, _batchingCounter);
    }

    /// <summary>
    /// Rapid changes produce one disk write, five seconds after the last of them. For example,
    /// starting at 5, five calls within the wait bring the counter to 0, and the single write that
    /// follows also pushes to PlayFab.
    /// </summary>
    public void SavePlayerStatsChanges()
    {
        _saveTimer = MAX_SAVE_WAIT_TIME;
        _batchingCounter--;

        if (_savingInProgressCoroutine == null)
        {
            _savingInProgressCoroutine = Timing.RunCoroutine(SavePlayerStats_Coroutine());
        }
    }

    /// <summary>
    /// Applies a finished race to the entry for the last played track and car: best time,
    /// placement, game type and laps. Only the first matching entry is updated. If none matches,
    /// the track data is left alone, but the driver count and the save still happen.
    /// </summary>
    public void AddStatistics(int position, float time)
    {
        foreach (PlayerStatistics.TrackCarPlayedData data in Statistics.PlayedGames)
        {
            if (data.Track == PlayerPreferencesManager.Instance.Prefs.Tracks.LastPlayedTrack && data.CarType == PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType)
            {
                // A best time of 0 means no time has been recorded yet, the same rule that Merge
                // uses.
                if (data.BestTime == 0 || data.BestTime > time)
                {
                    data.BestTime = time;
                }

                // Multiplayer races count in MultiPlayer, single-player and career races count in
                // SinglePlayer, and any other mode records no placement.
                bool isMpGame = PlayerPreferencesManager.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer;

                if (isMpGame)
                {
                    if (position == 1)
                    {
                        data.MultiPlayer.FirstPlacements++;
                    }
                    else if (position == 2)
                    {
                        data.MultiPlayer.SecondPlacements++;
                    }
                    else if (position == 3)
                    {
                        data.MultiPlayer.ThirdPlacements++;
                    }
                    else
                    {
                        data.MultiPlayer.OtherPlacements++;
                    }
                }

                else if (PlayerPreferencesManager.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.SinglePlayer ||
                         PlayerPreferencesManager.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.Career)
                {
                    if (position == 1)
                    {
                        data.SinglePlayer.FirstPlacements++;
                    }
                    else if (position == 2)
                    {
                        data.SinglePlayer.SecondPlacements++;
                    }
                    else if (position == 3)
                    {
                        data.SinglePlayer.ThirdPlacements++;
                    }
                    else
                    {
                        data.SinglePlayer.OtherPlacements++;
                    }
                }

                // Any AI opponents make the race an AI game, even in multiplayer mode. With no AI
                // it counts as multiplayer or solo, and a negative quantity counts as neither.
                if (PlayerPreferencesManager.Instance.Prefs.Tracks.AIQuantity == 0)
                {
                    if (isMpGame)
                    {
                        data.MpGamesPlayed++;
                    }
                    else
                    {
                        data.SoloGamesPlayed++;
                    }
                }
                else if (PlayerPreferencesManager.Instance.Prefs.Tracks.AIQuantity > 0)
                {
                    data.AIGamesPlayed++;
                }

                data.LapsCompleted += PlayerPreferencesManager.Instance.Prefs.Settings.LastLapsCount;

                break;
            }
        }

        // The driver credited is the one assigned to the last played car type.
        var driver = PlayerPreferencesManager.Instance.Prefs.Cars.GetDriverForCarType(PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType);
        foreach (var data in Statistics.DriversUsed)
        {
            if (data.Driver == driver)
            {
                data.TimesPlayed++;
                break;
            }
        }

        SavePlayerStatsChanges();
    }

    public PlayerStatistics.TrackCarPlayedData GetDetailsFor()
    {
        // Looks up the entry for the last played car and track.
        return GetDetailsFor(PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType, PlayerPreferencesManager.Instance.Prefs.Tracks.LastPlayedTrack);
    }

    public PlayerStatistics.TrackCarPlayedData GetDetailsFor(GameConstants.CarTypes car, GameConstants.Tracks track)
    {
        foreach (PlayerStatistics.TrackCarPlayedData data in Statistics.PlayedGames)
        {
            if (data.Track == track && data.CarType == car)
            {
                return data;
            }
        }

        // The returned entry is not part of Statistics, so changes made to it are never saved.
        return new PlayerStatistics.TrackCarPlayedData();
    }

    public void LoadPlayerStatistics()
    {
        LoadFromDisk();
    }

    /// <summary>
    /// Each key is optional, and a missing key leaves that field as a new PlayerStatistics has it
    /// before the merge. The merged result is not saved here.
    /// </summary>
    public void MergeDataWithJson(Dictionary<string, UserDataRecord> resultData)
    {
        var serverStatistics = new PlayerStatistics();

        if (resultData.ContainsKey(PLAYER_STATISTICS_PLAYED_GAMES_PLAYFAB_KEY))
        {
            serverStatistics.PlayedGames = JsonWrapper.DeserializeObject<List<PlayerStatistics.TrackCarPlayedData>>(resultData[PLAYER_STATISTICS_PLAYED_GAMES_PLAYFAB_KEY].Value, new FSGSerializerStrategy());
        }

        if (resultData.ContainsKey(PLAYER_STATISTICS_CURRENT_XP_PLAYFAB_KEY))
        {
            serverStatistics.CurrentPlayerExp = JsonWrapper.DeserializeObject<int>(resultData[PLAYER_STATISTICS_CURRENT_XP_PLAYFAB_KEY].Value, new FSGSerializerStrategy());
        }

        if (resultData.ContainsKey(PLAYER_STATISTICS_DRIVERS_USED_PLAYFAB_KEY))
        {
            serverStatistics.DriversUsed = JsonWrapper.DeserializeObject<List<PlayerStatistics.DriversPlayedCountData>>(resultData[PLAYER_STATISTICS_DRIVERS_USED_PLAYFAB_KEY].Value, new FSGSerializerStrategy());
        }

        if (resultData.ContainsKey(PLAYER_STATISTICS_MINUTES_PLAYED_PLAYFAB_KEY))
        {
            serverStatistics.MinutesPlayed = JsonWrapper.DeserializeObject<int>(resultData[PLAYER_STATISTICS_MINUTES_PLAYED_PLAYFAB_KEY].Value, new FSGSerializerStrategy());
        }

        Statistics.Merge(serverStatistics);
    }

    public int GetTimePlayedInMinutes()
    {
        return Statistics.MinutesPlayed;
    }

    /// <summary>
    /// Counts AI and solo games only, not multiplayer games. A track has one entry per car, so
    /// totals are summed per track first.
    /// </summary>
    public GameConstants.Tracks GetMostPlayedTrack()
    {
        Dictionary<GameConstants.Tracks, int> trackTotals = new Dictionary<GameConstants.Tracks, int>();
        foreach (var track in Statistics.PlayedGames)
        {
            if (trackTotals.ContainsKey(track.Track))
            {
                trackTotals[track.Track] += track.AIGamesPlayed + track.SoloGamesPlayed;
            }
            else
            {
                trackTotals.Add(track.Track, track.AIGamesPlayed + track.SoloGamesPlayed);
            }
        }

        int highestGamesPlayed = 0;
        // Returned when no track has any games. The strict comparison below keeps the first track
        // reached on a tie.
        GameConstants.Tracks mostPlayedTrack = GameConstants.Tracks.Floodplains;

        foreach (var track in trackTotals.Keys)
        {
            if (trackTotals[track] > highestGamesPlayed)
            {
                mostPlayedTrack = track;
                highestGamesPlayed = trackTotals[track];
            }
        }

        return mostPlayedTrack;
    }

    /// <summary>
    /// Unlike the track total, this one includes multiplayer games. Totals are summed over all
    /// tracks for each car.
    /// </summary>
    public GameConstants.CarTypes GetMostPlayedCarType()
    {
        Dictionary<GameConstants.CarTypes, int> carTotals = new Dictionary<GameConstants.CarTypes, int>();

        foreach (var track in Statistics.PlayedGames)
        {
            if (carTotals.ContainsKey(track.CarType))
            {
                carTotals[track.CarType] += track.AIGamesPlayed + track.SoloGamesPlayed + track.MpGamesPlayed;
            }
            else
            {
                carTotals.Add(track.CarType, track.AIGamesPlayed + track.SoloGamesPlayed + track.MpGamesPlayed);
            }
        }

        // Returned when no car has any games.
        GameConstants.CarTypes mostPlayedCar = GameConstants.CarTypes.MidgetCar;
        int mostRacesPlayedInCar = 0;

        foreach (var car in carTotals.Keys)
        {
            if (carTotals[car] > mostRacesPlayedInCar)
            {
                mostRacesPlayedInCar = carTotals[car];
                mostPlayedCar = car;
            }
        }

        return mostPlayedCar;
    }

    public GameConstants.Driver GetMostPlayedDriver()
    {
        // Returned when every driver has zero plays.
        GameConstants.Driver mostPlayedDriver = GameConstants.Driver.Dirt_Trackin;
        int highest = 0;

        foreach (var data in Statistics.DriversUsed)
        {
            if (data.TimesPlayed > highest)
            {
                mostPlayedDriver = data.Driver;
                highest = data.TimesPlayed;
            }
        }

        return mostPlayedDriver;
    }


    /// <summary>
    /// The car and track arguments matter only when their flag is set. For example, filteredByCar
    /// true with filteredByTrack false sums laps for that car over every track.
    /// </summary>
    public int GetTotalLapsDone(bool filteredByCar = false, GameConstants.CarTypes car = GameConstants.CarTypes.MidgetCar, bool filteredByTrack = false, GameConstants.Tracks track = GameConstants.Tracks.AtomicSpeedway)
    {
        int totalLaps = 0;

        if (filteredByCar || filteredByTrack)
        {
            if (filteredByCar && filteredByTrack)
            {
                foreach (var data in Statistics.PlayedGames)
                {
                    if (data.CarType == car && data.Track == track)
                    {
                        totalLaps += data.LapsCompleted;
                    }
                }
            }
            else if (filteredByCar)
            {
                foreach (var data in Statistics.PlayedGames)
                {
                    if (data.CarType == car)
                    {
                        totalLaps += data.LapsCompleted;
                    }
                }
            }
            else if (filteredByTrack)
            {
                foreach (var data in Statistics.PlayedGames)
                {
                    if (data.Track == track)
                    {
                        totalLaps += data.LapsCompleted;
                    }
                }
            }

        }
        else
        {
            foreach (var data in Statistics.PlayedGames)
            {
                totalLaps += data.LapsCompleted;
            }
        }

        return totalLaps;
    }

    /// <summary>
    /// Uses the same filtering as GetTotalLapsDone. The three game-type flags choose which counters
    /// GetRacesForFilter adds for each entry.
    /// </summary>
    public int GetRacesComplete(bool getSoloGames, bool getAiGames, bool getMPGames, bool filteredByCar = false, GameConstants.CarTypes car = GameConstants.CarTypes.MidgetCar, bool filteredByTrack = false, GameConstants.Tracks track = GameConstants.Tracks.AtomicSpeedway)
    {
        int totalRacesPlayed = 0;

        if (filteredByCar || filteredByTrack)
        {
            if (filteredByCar && filteredByTrack)
            {
                foreach (var data in Statistics.PlayedGames)
                {
                    if (data.CarType == car && data.Track == track)
                    {
                        totalRacesPlayed += GetRacesForFilter(getSoloGames, getAiGames, getMPGames, data);
                    }
                }
            }
            else if (filteredByCar)
            {
                foreach (var data in Statistics.PlayedGames)
                {
                    if (data.CarType == car)
                    {
                        totalRacesPlayed += GetRacesForFilter(getSoloGames, getAiGames, getMPGames, data);
                    }
                }
            }
            else if (filteredByTrack)
            {
                foreach (var data in Statistics.PlayedGames)
                {
                    if (data.Track == track)
                    {
                        totalRacesPlayed += GetRacesForFilter(getSoloGames, getAiGames, getMPGames, data);
                    }
                }
            }

        }
        else
        {
            foreach (var data in Statistics.PlayedGames)
            {
                totalRacesPlayed += GetRacesForFilter(getSoloGames, getAiGames, getMPGames, data);
            }
        }

        return totalRacesPlayed;
    }


    public void AddMinutesPlayed()
    {
        // If the clock has never been started, it is started and nothing is added.
        if (_gameStartTime == DateTime.MinValue)
        {
            _gameStartTime = DateTime.UtcNow;
            return;
        }

        var timePlayed = (DateTime.UtcNow - _gameStartTime).TotalMinutes;

        // Convert.ToInt32 rounds to the nearest whole number, with halves going to the even one,
        // so 2.5 becomes 2 and 2.6 becomes 3. Less than half a minute adds 0, and that time is
        // lost because the clock restarts below.
        var timePlayedInMinutes = Convert.ToInt32(timePlayed);
        Statistics.MinutesPlayed += timePlayedInMinutes;

        // The time is still added even when the warning fires.
        if (timePlayedInMinutes > 120)
        {
            FSGDebug.LogErrorFormat("Over 120 minutes played in 1 session. Looks wrong. Start time {0}. Time now: {1}.", _gameStartTime, DateTime.UtcNow);
        }

        _gameStartTime = DateTime.UtcNow;

        FSGDebug.LogFormat("Time: {0}. Total Minutes played now: {1}. Total on disk: {2}", DateTime.UtcNow, timePlayedInMinutes, Statistics.MinutesPlayed);
        // Writes straight to disk without the wait and without decrementing the batch counter.
        SaveToDisk();
    }

    /// <summary>
    /// The components hold first (w), second (x), third (y) and other (z) placements, summed over
    /// single-player and multiplayer. For example, 2 firsts, 1 second and 1 other give w 0.5, x
    /// 0.25, y 0 and z 0.25.
    /// </summary>
    public Vector4 GetNormalizedWinPercentage()
    {
        Vector4 totalPlacements = Vector4.zero;
        foreach (var data in Statistics.PlayedGames)
        {
            totalPlacements.w += data.SinglePlayer.FirstPlacements;
            totalPlacements.x += data.SinglePlayer.SecondPlacements;
            totalPlacements.y += data.SinglePlayer.ThirdPlacements;
            totalPlacements.z += data.SinglePlayer.OtherPlacements;

            totalPlacements.w += data.MultiPlayer.FirstPlacements;
            totalPlacements.x += data.MultiPlayer.SecondPlacements;
            totalPlacements.y += data.MultiPlayer.ThirdPlacements;
            totalPlacements.z += data.MultiPlayer.OtherPlacements;
        }

        float placementsCount = totalPlacements.w + totalPlacements.x + totalPlacements.y + totalPlacements.z;
        // With no placements, the zero vector is returned, which avoids dividing by zero.
        if (placementsCount == 0f) return totalPlacements;

        Vector4 normalized = new Vector4 { w = totalPlacements.w / placementsCount, x = totalPlacements.x / placementsCount, y = totalPlacements.y / placementsCount, z = totalPlacements.z / placementsCount };

        return normalized;
    }


    /// <summary>
    /// Only memory and the local file are cleared, not PlayFab data. A save that is still pending
    /// will write the new empty statistics.
    /// </summary>
    public void DeleteStatistics()
    {
        Statistics = new PlayerStatistics();

        if (File.Exists(_path))
        {
            File.Delete(_path);
        }
    }

    /// <summary>
    /// Adds only the game-type counters whose flags are set, so all flags false gives 0.
    /// </summary>
    int GetRacesForFilter(bool getSoloGames, bool getAiGames, bool getMPGames, PlayerStatistics.TrackCarPlayedData trackData)
    {
        int racesCount = 0;

        if (getAiGames)
            racesCount += trackData.AIGamesPlayed;

        if (getSoloGames)
            racesCount += trackData.SoloGamesPlayed;

        if (getMPGames)
            racesCount += trackData.MpGamesPlayed;

        return racesCount;
    }

    IEnumerator<float> SavePlayerStats_Coroutine()
    {
        // Counts down by frame time and yields once per frame. Because each change resets
        // _saveTimer, the write waits for five quiet seconds.
        while (_saveTimer > 0)
        {
            _saveTimer -= Time.deltaTime;
            yield return 0f;
        }

        SaveToDisk();
        // Cleared before the push, so any change after this point starts a new coroutine.
        _savingInProgressCoroutine = null;

        // The counter can fall below zero while pushes fail or are skipped. Every later write then
        // tries again until a success resets it.
        if (_batchingCounter <= 0)
        {
            SaveToPlayfab();
        }
    }

    void LoadFromDisk()
    {
        if (!File.Exists(_path))
        {
            return;
        }

        // The read-only flag is cleared first because FileMode.OpenOrCreate opens the file for
        // writing as well as reading.
        FileAttributes attributes = File.GetAttributes(_path);
        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
            attributes &= ~FileAttributes.ReadOnly;
            File.SetAttributes(_path, attributes);
        }

        string loadedData = string.Empty;

        using (FileStream fileStream = new FileStream(_path, FileMode.OpenOrCreate))
        {
            using (StreamReader reader = new StreamReader(fileStream))
            {
                loadedData = reader.ReadToEnd();
            }

        }
        Statistics.Deserialize(loadedData);
    }

    void SaveToDisk()
    {
        string json = Statistics.Serialize();

        // FileMode.Create truncates any existing file, so the file holds only the new JSON.
        using (FileStream file = new FileStream(_path, FileMode.Create))
        {
            using (StreamWriter stream = new StreamWriter(file))
            {
                stream.Write(json);
            }
        }
        FSGDebug.Log("Save to file complete");
    }

    void SaveToPlayfab()
    {
        // Skipping leaves the batch counter as it is, so the next disk write tries the push again.
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            FSGDebug.Log("Playfab not logged in");
            return;
        }

        UpdateUserDataRequest playerData = new UpdateUserDataRequest
        {
            Data = Statistics.SerializeToDictionary(),
            Permission = UserDataPermission.Public
        };

        PlayFabClientAPI.UpdateUserData(playerData,
        result =>
        {
            // Only a successful push restarts the batch. On error the message is logged and the
            // counter stays at zero or below.
            _batchingCounter = DATA_SAVES_TO_WAIT_TILL_PUSH_TO_PLAYFAB;
            FSGDebug.Log("Push to PF: Success");
        },
        error => { FSGDebug.Log(error.ToString()); }
        );
    }
}
