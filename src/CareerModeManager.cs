/*
 * Tracks a player's progress through nine career series, three car types by three AI difficulties
 * with twelve races each, and stores that progress as PlayFab user data. ParseCareerPlayerData
 * must run first with the loaded records: it builds the player status (current series id and race
 * index) and one stage record per series, and later methods reach the current stage through
 * PlayerCareerStatusDataInstance.SeriesId. After each race, UpdateResultsForRace turns the
 * finishing order into names, updates that series' scores and advances the race index. At the
 * twelfth race it moves the player on, resets the series for a retry, or ends the career, and then
 * queues saves. The query methods rank drivers by series score for grid order and standings, and
 * derive the track, time of day, car type and difficulty from the stored status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSG.Log;
using MovementEffects;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Scene singleton: Awake stores this component in _instance, and callers reach it through
/// Instance.
/// </summary>
public class CareerModeManager : MonoBehaviour
{
    /// <summary>
    /// Last value handed out by GetNextTimeOfDay. Each call advances from it, so it carries state
    /// between races.
    /// </summary>
    private GameConstants.DayNight _lastTimeOfDay;

    /// <summary>
    /// Outcome of the latest parse, race update or reset. Callers read it after
    /// UpdateResultsForRace to decide what to show.
    /// </summary>
    public CareerStatus CurrentCareerStatus;

    public enum CareerStatus
    {
        InRaces,
        CompletedSeries,
        FailedSeries,
        CompletedFullCareer,
    }

    /// <summary>
    /// The race index counts races finished in the current series, so it runs from 0 to this value.
    /// Reaching it ends the series.
    /// </summary>
    public const int RACE_COUNT_IN_SERIES = 12;
    /// <summary>
    /// Name given to a finisher that has no driver data. GetMyRankingPosition finds the player by
    /// looking for this text inside a score key.
    /// </summary>
    public const string PlayerTag = "(Player)";
    public const int NumberOfLapsPerCareerRace = 20;
    public const int NUMBER_OF_AI_CARS_IN_CAREER_MODE = 8;
    /// <summary>
    /// PlayFab key for the status JSON. Each series' stage JSON is stored under that series' enum
    /// name instead.
    /// </summary>
    public const string CareerStatusDataKey = "CareerStatusDataKey";
    /// <summary>
    /// PlayFab key holding the career completion count as a decimal string.
    /// </summary>
    public const string CompletedCareerModeKey = "CompletedCareerModeKey";

    private static CareerModeManager _instance;

    /// <summary>
    /// Copy of the scores of the most recently finished series, made at series end.
    /// UpdateResultsForRace empties it at the start of every race update, so it only holds data
    /// right after a series ends.
    /// </summary>
    public Dictionary<string, int> CachedSeriesData { get; private set; }
    public static CareerModeManager Instance
    {
        get
        {
            // Null until some instance's Awake runs. If several instances wake, the last one to
            // wake is returned.
            return _instance;
        }
    }
    /// <summary>
    /// Loaded from the server and raised by one when the final series is won. ResetCareerModeData
    /// leaves it unchanged.
    /// </summary>
    public int TimesCompletedCareerMode {
        get; private set;
    }

    public Dictionary<string,string> SeriesNames;

    public PlayerCareerStatusData PlayerCareerStatusDataInstance;
    /// <summary>
    /// One stage record per series, keyed by series id. The loaders fill all nine entries.
    /// </summary>
    public Dictionary<GameConstants.CareerSeries, CareerStageData> CareerStagesDataInstance;

    void Awake()
    {
        _instance = this;

        // Random.Range with int arguments excludes its upper bound, so this seeds value 0 or 1.
        // The first GetNextTimeOfDay call advances from the seed before returning.
        _lastTimeOfDay = (GameConstants.DayNight)UnityEngine.Random.Range(0, 2);
    }

    /// <summary>
    /// Needs a non-null data dictionary, because CheckIfCompletedCareerMode calls ContainsKey on
    /// it. It replaces all stage records, so any earlier state is discarded.
    /// </summary>
    public void ParseCareerPlayerData(Dictionary<string, UserDataRecord> data)
    {
        CareerStagesDataInstance = new Dictionary<GameConstants.CareerSeries, CareerStageData>();

        // The order matters: the status must exist before the completion test below reads it. The
        // stage dictionary is created first because SeekAndSetDriverDataForEachStage adds to it.
        CheckIfCompletedCareerMode(data);
        SeekAndSetYourCareerStatus(data);
        SeekAndSetDriverDataForEachStage(data);

        // Finishing everything requires finishing all series, all difficulties. It does not require winning.
        if (int.Parse(PlayerCareerStatusDataInstance.RaceSeriesIndex) == RACE_COUNT_IN_SERIES
            && PlayerCareerStatusDataInstance.SeriesId == GetStageId(GameConstants.CarTypes.WingedCar, GameConstants.AIDifficulty.Hard))
        {
            // This state can be reached at load because winning WingedCarHard never resets the
            // race index, so "12" is what was saved. Failing that series resets the index to "0"
            // and does not match.
            CurrentCareerStatus = CareerStatus.CompletedFullCareer;
        }
    }

    /// <summary>
    /// Called once per finished career race. It reads the finishing order from the track
    /// statistics, adds it to the current series' scores, advances the race index, and at series
    /// end picks the outcome.
    /// </summary>
    public void UpdateResultsForRace()
    {
        FSGDebug.LogWarningFormat("============ ON CAREER RACE ENDED =======");

        // Print results in order
        List<IRDSCarControllerAI> raceDrivers = FSGSingleton<TrackManager>.Instance.IRDSStatisticsInstance.GetAllDriversList();

        // Index 0 is the race winner, and the list keeps the statistics' order. It is passed to
        // UpdateResults, and again to ResetScoreData if the series is failed.
        List<string> driverScores = new List<string>(raceDrivers.Count);
        foreach(var row in raceDrivers)
        {
            var fsgDriver = GameConstants.GetDriverData(row.GetDriverName());

            // A finisher with no driver data is recorded as PlayerTag. This is how the player's
            // row is told apart from the rest.
            string finalName = PlayerTag;
            if (fsgDriver != null)
            {
                finalName = fsgDriver.RealName;
            }

            driverScores.Add(finalName);
            FSGDebug.LogFormat("#{0} - {1}", driverScores.Count, finalName);
        }

        // Update results
        if (CachedSeriesData != null)
        {
            // Clear empties the existing dictionary in place, so any caller still holding the
            // previous CachedSeriesData reference also sees it empty.
            CachedSeriesData.Clear();
        }

        if (CareerStagesDataInstance.ContainsKey(PlayerCareerStatusDataInstance.SeriesId))
        {
            var currentStageData = CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId];
            currentStageData.UpdateResults(driverScores);
            // Writes the key back into the record. SaveToPlayfab uses the record's own SeriesId as
            // its PlayFab key.
            currentStageData.SeriesId = PlayerCareerStatusDataInstance.SeriesId;

            FSGDebug.Log( string.Format( "UpdateResultsForRace CurrentStageData: {0}. Updated results." , currentStageData.SeriesId) );
        }
        else
        {
            // Reached only when the current series has no entry. The nine-entry fill in both
            // loaders normally prevents this.
            FSGDebug.Log("==> CurrentStageData is null - creating new instance.");
            var newcurrentStageData = new CareerStageData();
            newcurrentStageData.SeriesId = PlayerCareerStatusDataInstance.SeriesId;
            CareerStagesDataInstance.Add(PlayerCareerStatusDataInstance.SeriesId, newcurrentStageData);
            CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].UpdateResults(driverScores);
        }

        // Track that a race completed
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.CompletedACareerRace, new Dictionary<string, object>() { { PlayerCareerStatusDataInstance.SeriesId.ToString(), PlayerCareerStatusDataInstance.RaceSeriesIndex } });

        // Modify player data
        int raceIndex = int.Parse(PlayerCareerStatusDataInstance.RaceSeriesIndex) + 1;
        // Example: a stored "11" becomes 12 and is saved as "12", which ends the series below. A
        // non-numeric stored value makes int.Parse throw FormatException.
        PlayerCareerStatusDataInstance.RaceSeriesIndex = string.Format("{0}", raceIndex);

        // Check if finished series or continuing
        if (raceIndex < CareerModeManager.RACE_COUNT_IN_SERIES)
        {
            // Mid-series: only the delayed save at the end of the method runs.
            CurrentCareerStatus = CareerStatus.InRaces;
        }
        else
        {
            // The series has ended, and the player's final rank decides between advancing,
            // completing the career and retrying.
            FSGDebug.Log(string.Format("You reached end of current career series. You finished at: {0}", GetMyRankingPosition()));
            // Taken before the series moves on or resets, so the events below name the series just raced.
            var finishedSeries = new Dictionary<string, object>() { { PlayerCareerStatusDataInstance.SeriesId.ToString(), PlayerCareerStatusDataInstance.RaceSeriesIndex } };
            // Check results and win. Switching between series etc.
            if (GetMyRankingPosition() == 0)
            {
                // Rank 0 means the player's key has the highest score. OrderByDescending is
                // stable, so ties keep the order in which the dictionary enumerates them.
                FSGDebug.Log("You placed first at END OF THE SERIES. Congrats.");

                // The winged hard series is the last one. The race index is not reset here, so it
                // stays "12" and marks the career as complete.
                if (PlayerCareerStatusDataInstance.SeriesId == GetStageId(GameConstants.CarTypes.WingedCar, GameConstants.AIDifficulty.Hard))
                {
                    // Snapshot taken before anything else changes the stage, so results screens
                    // can read the final scores.
                    CacheCareerDataTemporary(CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].CareerSeriesDriversAndScore);

                    FSGDebug.Log("You completed career mode - unlock cool thing here....");
                    // The incremented count is what SaveCompletedFullCareerMode writes as a
                    // string.
                    TimesCompletedCareerMode++;
                    CurrentCareerStatus = CareerStatus.CompletedFullCareer;
                    SaveCompletedFullCareerMode();
                    FSGSingleton<ExperienceManager>.Instance.AddPlayerExp(GameConstants.XPToGrantOnTotalCareerCompletion);

                    FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.CompletedFullCareerMode, null);
                }
                else
                {
                    FSGDebug.LogWarningFormat( string.Format("================================        You completed series {0} - move onto next one", PlayerCareerStatusDataInstance.SeriesId) );

                    // Copied before SeriesId moves on, while the index still points at the
                    // finished series.
                    CacheCareerDataTemporary(CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].CareerSeriesDriversAndScore);

                    // Start next series
                    PlayerCareerStatusDataInstance.RaceSeriesIndex = "0";
                    // GetNextSeriesId works from the old SeriesId, so it has to run before the
                    // assignment overwrites it.
                    PlayerCareerStatusDataInstance.SeriesId = GetNextSeriesId();
                    // Saves the next series' record and the status with index "0", with no delay.
                    // The finished series' record is not written here.
                    Timing.RunCoroutine(SaveToPlayfab(PlayerCareerStatusDataInstance, CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId]));

                    FSGDebug.Log(string.Format("Your next series is {0}", PlayerCareerStatusDataInstance.SeriesId));
                    // Prepares the next series' record for its first race, and the delayed save at
                    // the end writes it again.
                    CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].InitSeries(PlayerCareerStatusDataInstance.SeriesId);

                    CurrentCareerStatus = CareerStatus.CompletedSeries;
                    FSGSingleton<ExperienceManager>.Instance.AddPlayerExp(GameConstants.XPToGrantOnSeriesCompletion);
                    FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.CompletedCareerSeries, finishedSeries);
                }
            }
            // Didn't win boo - try again. Reset Scores
            else
            {
                // The player did not finish first, so the same series restarts from race 0.
                FSGDebug.LogWarning(string.Format("You finished all {0} races but didn't place first. You placed {1}. Try again.", RACE_COUNT_IN_SERIES, GetMyRankingPosition()));

                foreach (var row in CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].CareerSeriesDriversAndScore)
                {
                    FSGDebug.LogFormat("Score. {0} - {1}", row.Key, row.Value);
                }
                // Always track the players score

                CacheCareerDataTemporary(CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].CareerSeriesDriversAndScore);
                // The save is queued before the index and scores are reset below. The delayed save
                // at the end writes the same keys afterwards.
                Timing.RunCoroutine(SaveToPlayfab(PlayerCareerStatusDataInstance, CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId]));

                // Clear out driver scores for the event over
                PlayerCareerStatusDataInstance.RaceSeriesIndex = "0";
                // Resets this series' scores using the last race's finishing order.
                CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].ResetScoreData(driverScores);

                CurrentCareerStatus = CareerStatus.FailedSeries;
                FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.FailedCareerSeries, finishedSeries);
            }
        }

        // Delayed save of whatever series is current now. After a win that is the new series, and
        // after a failure it is the same series reset. After a full career it is WingedCarHard
        // with index "12".
        Timing.RunCoroutine(SaveToPlayfab(PlayerCareerStatusDataInstance, CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId], 5f));
    }

    /// <summary>
    /// Copies the entries into a new dictionary, so later resets or InitSeries calls on the stage
    /// do not change the cache. Int values copy by value.
    /// </summary>
    private void CacheCareerDataTemporary(Dictionary<string, int> careerSeriesDriversAndScore)
    {
        CachedSeriesData = new Dictionary<string, int>(careerSeriesDriversAndScore.Count);
        foreach(KeyValuePair<string, int> row in careerSeriesDriversAndScore)
        {
            CachedSeriesData.Add(row.Key, row.Value);
        }
    }

    /// <summary>
    /// Returns early without saving if PlayFab is not logged in, and nothing retries. Both JSON
    /// strings are built before the wait, so changes made during the wait are not in the payload.
    /// </summary>
    private IEnumerator<float> SaveToPlayfab(PlayerCareerStatusData playerCareerStatusDataInstance, CareerStageData careerStageData, float waitTime = 0)
    {
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            FSGDebug.Log("Playfab not logged in");
            yield break;
        }

        UpdateUserDataRequest updateUserDataRequest = new UpdateUserDataRequest();
        string careerStageDataToJson = CareerStageData.SerializeToJson(careerStageData);
        string playerCareerStatusDataToJson = PlayerCareerStatusData.SerializeToJson(playerCareerStatusDataInstance);
        Dictionary<string, string> data = new Dictionary<string, string>
            {
                { careerStageData.SeriesId.ToString(), careerStageDataToJson},
                { CareerStatusDataKey, playerCareerStatusDataToJson }
            };

        updateUserDataRequest.Data = data;
        // Marks the records as Public user data.
        updateUserDataRequest.Permission = UserDataPermission.Public;

        // With the default of 0 the request goes out after a zero-second wait.
        // UpdateResultsForRace passes 5 for its final save.
        yield return Timing.WaitForSeconds(waitTime);

        FSGDebug.LogFormat("Saving series {0} - {1}. {2}.", careerStageData.SeriesId, playerCareerStatusDataInstance.RaceSeriesIndex, careerStageData.SeriesId);
        PlayFabClientAPI.UpdateUserData(updateUserDataRequest, OnUpdateUserDataRequestSuccess, OnUpdateUserDataRequestFail);
    }

    /// <summary>
    /// Writes only the completion count. Unlike SaveToPlayfab, it does not check the login state or
    /// set a permission.
    /// </summary>
    private void SaveCompletedFullCareerMode()
    {
        UpdateUserDataRequest updateUserDataRequest = new UpdateUserDataRequest();

        Dictionary<string, string> data = new Dictionary<string, string>
            {
                { CompletedCareerModeKey, TimesCompletedCareerMode.ToString() }
            };

        updateUserDataRequest.Data = data;

        FSGDebug.LogFormat("Saving completed full career series {0} - {1}", CompletedCareerModeKey, TimesCompletedCareerMode);
        PlayFabClientAPI.UpdateUserData(updateUserDataRequest, OnUpdateUserDataRequestSuccess, OnUpdateUserDataRequestFail);
    }

    private void OnUpdateUserDataRequestSuccess(UpdateUserDataResult obj)
    {
        FSGDebug.LogFormat("Saved Career data on server.");
    }

    private void OnUpdateUserDataRequestFail(PlayFabError pfError)
    {
        FSGDebug.LogErrorFormat("Failed to saved career data. {0}", pfError.Error);
    }

    private void OnResetCareerDataRequestSuccess(UpdateUserDataResult obj)
    {
        // Returns to the previous screen only when the server reset succeeds.
        FSGSingleton<UIManager>.Instance.ShowPreviousScreen();
        FSGDebug.LogFormat("Reset career data");
    }

    private void OnResetCareerDataRequestFail(PlayFabError pfError)
    {
        // On failure the local data has already been reset by ResetCareerModeData. Only the server
        // keys are left as they were.
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.error);
        FSGDebug.LogErrorFormat("FAILED TO RESET CAREER DATA. {0}", pfError.Error);
    }

    /// <summary>
    /// Reset the career mode data back to default
    /// </summary>
    public void ResetCareerModeData()
    {
        // Reset happens locally first and does not wait for the server reply.
        CurrentCareerStatus = CareerStatus.InRaces;
        // Sent before the status is replaced, so the event reports the progress being discarded.
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.ResetCareerProgress, new Dictionary<string, object>() { { PlayerCareerStatusDataInstance.SeriesId.ToString(), PlayerCareerStatusDataInstance.RaceSeriesIndex } });

        // A fresh dictionary is needed because SeekAndSetDriverDataForEachStage uses Add, which
        // throws ArgumentException on a key already present.
        CareerStagesDataInstance = new Dictionary<GameConstants.CareerSeries, CareerStageData>();
        // Null data selects the defaults, MidgetCarEasy at index "0", and InitSeries for all nine
        // series.
        SeekAndSetYourCareerStatus(null);
        SeekAndSetDriverDataForEachStage(null);

        // Removes the status key and the nine stage keys. CompletedCareerModeKey is not in the
        // list, so the completion count survives both on the server and locally.
        UpdateUserDataRequest updateUserDataRequest = new UpdateUserDataRequest();
        updateUserDataRequest.KeysToRemove = new List<string>
        {
            CareerStatusDataKey, GetStageId(GameConstants.CarTypes.MidgetCar, GameConstants.AIDifficulty.Easy).ToString(), GetStageId(GameConstants.CarTypes.MidgetCar, GameConstants.AIDifficulty.Medium).ToString(), GetStageId(GameConstants.CarTypes.MidgetCar, GameConstants.AIDifficulty.Hard).ToString(),
            GetStageId(GameConstants.CarTypes.NonWingedCar, GameConstants.AIDifficulty.Easy).ToString(), GetStageId(GameConstants.CarTypes.NonWingedCar, GameConstants.AIDifficulty.Medium).ToString(), GetStageId(GameConstants.CarTypes.NonWingedCar, GameConstants.AIDifficulty.Hard).ToString(),
            GetStageId(GameConstants.CarTypes.WingedCar, GameConstants.AIDifficulty.Easy).ToString(), GetStageId(GameConstants.CarTypes.WingedCar, GameConstants.AIDifficulty.Medium).ToString(), GetStageId(GameConstants.CarTypes.WingedCar, GameConstants.AIDifficulty.Hard).ToString()
        };

        PlayFabClientAPI.UpdateUserData(updateUserDataRequest, OnResetCareerDataRequestSuccess, OnResetCareerDataRequestFail);
    }

    public GameConstants.Tracks GetCurrentRaceTrack()
    {
        // The race index wraps over the track list. Example: with a five-entry CareerStage, race
        // index 7 gives 7 % 5 = 2.
        int indexInStage = int.Parse(PlayerCareerStatusDataInstance.RaceSeriesIndex) % GameConstants.CareerStage.Length;
        return GameConstants.CareerStage[indexInStage];
    }

    public GameConstants.DayNight GetNextTimeOfDay()
    {
        // A last-played DownUnderSpeedway forces the next race to Night, and the following call
        // advances from Night's value.
        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.LastPlayedTrack == GameConstants.Tracks.DownUnderSpeedway)
        {
            _lastTimeOfDay = GameConstants.DayNight.Night;
        }
        else
        {
            // Cycles through three values: 0 goes to 1, 1 to 2, and 2 back to 0.
            _lastTimeOfDay = (GameConstants.DayNight)(((int)_lastTimeOfDay + 1) % 3);
        }

        return _lastTimeOfDay;
    }

    public string GetDriverNameOnGridPosition(int gridPosition)
    {

        // Grid position 0 is the highest series score. The list is sorted again on every call, and
        // a position at or past the number of entries makes ElementAt throw
        // ArgumentOutOfRangeException.
        var sortedDict = CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].CareerSeriesDriversAndScore.OrderByDescending(pair => pair.Value);
        return sortedDict.ElementAt(gridPosition).Key;
    }

    public int GetMyRankingPosition()
    {
        // Returns a zero-based rank by descending score. If no key contains PlayerTag, it logs an
        // error and returns the entry count, which places the player after everyone.
        var sortedDict = CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].CareerSeriesDriversAndScore.OrderByDescending(pair => pair.Value);

        int rank = 0;
        foreach (var row in sortedDict)
        {
            // This is a substring test, so any key containing PlayerTag counts as the player.
            if(row.Key.Contains(PlayerTag))
            {
                FSGDebug.Log(string.Format("Player tag found. Will place player in position {0}", rank));
                return rank;
            }
            ++rank;
        }

        FSGDebug.LogError(string.Format("Player tag not found while looking in database. Will place player in position {0}", rank));
        return rank;
    }

    public List<string> GetDriverRefsForCurrentSeries()
    {
        var driverNames = CareerStagesDataInstance[PlayerCareerStatusDataInstance.SeriesId].CareerSeriesDriversAndScore;

        // Names that do not resolve to driver data are skipped with a warning, so the list can be
        // shorter than the score dictionary.
        List<string> driverRefs = new List<string>();
        foreach (string driverName in driverNames.Keys)
        {
            var fsgDriverData = GameConstants.GetDriverDataFromRealName(driverName);
            if (fsgDriverData != null)
            {
                driverRefs.Add(fsgDriverData.DriverRef.ToString());
            }
            else
            {
                FSGDebug.LogWarningFormat("= > Cannot add driver {0}", driverName);
            }
        }
        return driverRefs;
    }

    private void CheckIfCompletedCareerMode(Dictionary<string, UserDataRecord> data)
    {
        // A missing key or an unparsable value leaves TimesCompletedCareerMode as it was, not
        // zero.
        if(data.ContainsKey(CompletedCareerModeKey))
        {
            int value = 0;
            bool success = int.TryParse(data[CompletedCareerModeKey].Value, out value);

            if(success)
            {
                TimesCompletedCareerMode = value;
            }
        }
    }

    private void SeekAndSetYourCareerStatus(Dictionary<string, UserDataRecord> data)
    {
        // Null data, as passed by ResetCareerModeData, goes straight to the defaults.
        if (data != null && data.ContainsKey(CareerStatusDataKey))
        {
            PlayerCareerStatusDataInstance = PlayerCareerStatusData.DeserializeFromJson(data[CareerStatusDataKey].Value);

            FSGDebug.Log(string.Format("PlayerCareerStatusData data found - {0}", PlayerCareerStatusDataInstance.ToString()));
        }
        else
        {
            // A new career starts at the first race of the midget easy series.
            PlayerCareerStatusDataInstance = new PlayerCareerStatusData()
            {
                RaceSeriesIndex = "0",
                SeriesId = GetStageId(GameConstants.CarTypes.MidgetCar, GameConstants.AIDifficulty.Easy),
            };

            FSGDebug.LogWarning(string.Format("PlayerCareerStatusData data not found - setting defaults: {0}", PlayerCareerStatusDataInstance.ToString()));
        }
    }

    private void SeekAndSetDriverDataForEachStage(Dictionary<string, UserDataRecord> data)
    {
        // Casts 0 to 2 to both enums, which assumes each enum has members at those values whose
        // names combine into CareerSeries names.
        for (int i = 0; i < 3; ++i)
        {
            for (int j = 0; j < 3; ++j)
            {
                GameConstants.CareerSeries careerSeriesId = GetStageId((GameConstants.CarTypes)i, (GameConstants.AIDifficulty)j);
                if (data != null && data.ContainsKey(careerSeriesId.ToString()))
                {
                    // The record is keyed by its deserialized SeriesId, not by careerSeriesId, so
                    // stored JSON must carry the series of its key. If it does not, Add throws on
                    // a key already present.
                    CareerStageData careerStageData = CareerStageData.DeserializeFromJson(data[careerSeriesId.ToString()].Value);
                    CareerStagesDataInstance.Add(careerStageData.SeriesId, careerStageData);
                }
                else
                {
                    CareerStageData careerStageData = new CareerStageData();
                    // A series with no saved record is initialized fresh.
                    careerStageData.InitSeries(careerSeriesId);
                    CareerStagesDataInstance.Add(careerSeriesId, careerStageData);
                }
            }
        }
    }

    private GameConstants.CareerSeries GetStageId(GameConstants.CarTypes carType, GameConstants.AIDifficulty aiDifficulty)
    {
        // Joins the two enum names. Example: WingedCar and Hard give "WingedCarHard". Enum.Parse
        // throws ArgumentException if no CareerSeries member has that name.
        string value = string.Format("{0}{1}", carType, aiDifficulty);
        return (GameConstants.CareerSeries)Enum.Parse(typeof(GameConstants.CareerSeries), value);
    }

    private GameConstants.CareerSeries GetNextSeriesId()
    {
        GameConstants.CarTypes currentModel = GetCurrentCarTypes();
        GameConstants.AIDifficulty aiDifficulty = GetCurrentAIDifficulty();

        // Order of play: Easy, Medium, Hard within a car type, then MidgetCar, NonWingedCar,
        // WingedCar.
        switch(aiDifficulty)
        {
            case GameConstants.AIDifficulty.Easy:
                return GetStageId(currentModel, GameConstants.AIDifficulty.Medium);
            case GameConstants.AIDifficulty.Medium:
                return GetStageId(currentModel, GameConstants.AIDifficulty.Hard);
            case GameConstants.AIDifficulty.Hard:
            {
                switch(currentModel)
                {
                    case GameConstants.CarTypes.MidgetCar:
                        return GetStageId(GameConstants.CarTypes.NonWingedCar, GameConstants.AIDifficulty.Easy);
                    case GameConstants.CarTypes.NonWingedCar:
                        return GetStageId(GameConstants.CarTypes.WingedCar, GameConstants.AIDifficulty.Easy);
                    // Reached for WingedCar Hard. UpdateResultsForRace handles that series before
                    // it calls here, so it does not ask for a successor.
                    default:
                        FSGDebug.LogError(string.Format("Should never get here. Car Type: {0}. Difficulty: {1}", currentModel, aiDifficulty));
                        return GameConstants.CareerSeries.MidgetCarEasy;
                }
            }
        }

        // Reached only for an AIDifficulty value outside the three cases above.
        FSGDebug.LogError(string.Format("Should never get here. Car Type: {0}. Difficulty: {1}", currentModel, aiDifficulty));
        return GameConstants.CareerSeries.MidgetCarEasy;
    }

    public GameConstants.CarTypes GetCurrentCarTypes()
    {
        // Maps each of the nine series to its car type.
        switch (PlayerCareerStatusDataInstance.SeriesId)
        {
            case GameConstants.CareerSeries.WingedCarEasy:
            case GameConstants.CareerSeries.WingedCarMedium:
            case GameConstants.CareerSeries.WingedCarHard:
                return GameConstants.CarTypes.WingedCar;

            case GameConstants.CareerSeries.NonWingedCarEasy:
            case GameConstants.CareerSeries.NonWingedCarMedium:
            case GameConstants.CareerSeries.NonWingedCarHard:
                return GameConstants.CarTypes.NonWingedCar;

            case GameConstants.CareerSeries.MidgetCarEasy:
            case GameConstants.CareerSeries.MidgetCarMedium:
            case GameConstants.CareerSeries.MidgetCarHard:
                return GameConstants.CarTypes.MidgetCar;
        }
        FSGDebug.LogError(string.Format("No Car type found for series id {0}. Returning SS.", PlayerCareerStatusDataInstance.SeriesId));
        // Any other SeriesId logs an error and falls back to MidgetCar.
        return GameConstants.CarTypes.MidgetCar;
    }

    public GameConstants.AIDifficulty GetCurrentAIDifficulty()
    {
        switch (PlayerCareerStatusDataInstance.SeriesId)
        {
            case GameConstants.CareerSeries.MidgetCarEasy:
            case GameConstants.CareerSeries.NonWingedCarEasy:
            case GameConstants.CareerSeries.WingedCarEasy:
                return GameConstants.AIDifficulty.Easy;

            case GameConstants.CareerSeries.MidgetCarMedium:
            case GameConstants.CareerSeries.NonWingedCarMedium:
            case GameConstants.CareerSeries.WingedCarMedium:
                return GameConstants.AIDifficulty.Medium;

            case GameConstants.CareerSeries.MidgetCarHard:
            case GameConstants.CareerSeries.NonWingedCarHard:
            case GameConstants.CareerSeries.WingedCarHard:
                return GameConstants.AIDifficulty.Hard;
        }
        FSGDebug.LogError(string.Format("No AI difficulty type found for series id {0}. Returning Easy.", PlayerCareerStatusDataInstance.SeriesId));
        // Any other SeriesId logs an error and falls back to Easy.
        return GameConstants.AIDifficulty.Easy;
    }
}
