/*
 * Holds one career series' standings, a map from driver name to total points, and the rules that
 * award them. InitSeries builds the table from the series' driver list with the player first, all
 * at zero. UpdateResults then adds the points for each race from the finishing order, and
 * ResetScoreData rebuilds the table at zero from a given list of names. The stage is saved and
 * loaded as JSON through the static pair of methods.
 */
using FSG.Log;
using PlayFab.Json;
using System;
using System.Collections.Generic;

[Serializable]
public class CareerStageData
{
    public GameConstants.CareerSeries SeriesId;

    /// <summary>
    /// The player's entry is keyed by CareerModeManager.PlayerTag, the AI entries by each driver's
    /// real name.
    /// </summary>
    public Dictionary<string, int> CareerSeriesDriversAndScore;

    /// <summary>
    /// The list is the finishing order: index 0 is the winner.
    /// </summary>
    public void UpdateResults(List<string> driverPositions)
    {
        if(CareerSeriesDriversAndScore == null)
        {
            CareerSeriesDriversAndScore = new Dictionary<string, int>();
        }

        for(int i = 0; i < driverPositions.Count; i++)
        {
            // For example, a list of three drivers adds 10, 8 and 7 points to them in that order.
            var points = GetPointsForPosition(i);
            var driverName = driverPositions[i];

            if (CareerSeriesDriversAndScore.ContainsKey(driverName))
            {
                CareerSeriesDriversAndScore[driverPositions[i]] += points;
            }
            else
            {
                // An unknown name is still added, starting from this race's points.
                CareerSeriesDriversAndScore.Add(driverName, points);

                FSGDebug.LogError(string.Format("This should not happen as you should be racing with the same drivers.  Driver {0} - Current score: {1}", driverName,
                    CareerSeriesDriversAndScore[driverName]));
            }  
        }
    }
    
    /// <summary>
    /// Sets a career stage known for starting a new career.  As the car type and difficulty is tracked we can reinit the data.  The driver will
    /// always start with a clean score.
    /// </summary>
    public void InitSeries(GameConstants.CareerSeries seriesId)
    {
        SeriesId = seriesId;
        
        if(CareerSeriesDriversAndScore == null)
        {
            CareerSeriesDriversAndScore = new Dictionary<string, int>();            
        }
        CareerSeriesDriversAndScore.Clear();

        // An unknown series falls back to the easy midget drivers; see GetDriversForSeries.
        var drivers = GetDriversForSeries( seriesId);

        CareerSeriesDriversAndScore.Add(CareerModeManager.PlayerTag, 0);

        foreach (var driverConstant in drivers)
        {
            var realName = GameConstants.GetDriverData(driverConstant.ToString()).RealName;

            // Two drivers with the same real name would collide as keys, so the second is skipped
            // rather than letting Add throw.
            if(CareerSeriesDriversAndScore.ContainsKey(realName))
            {
                FSGDebug.LogWarningFormat("Driver {0} already in career list.",realName);
                continue;
            }

            CareerSeriesDriversAndScore.Add(realName, 0);
        }
    }

    /// <summary>
    /// Every name starts at zero; a repeated name in the list makes Dictionary.Add throw an
    /// ArgumentException.
    /// </summary>
    public void ResetScoreData(List<string> driverPositions)
    {
        if (CareerSeriesDriversAndScore == null)
        {
            CareerSeriesDriversAndScore = new Dictionary<string, int>();
        }       
        CareerSeriesDriversAndScore.Clear();

        for(int i = 0; i < driverPositions.Count; i++)
        {
            CareerSeriesDriversAndScore.Add(driverPositions[i], 0);
        }
    }

    /// <summary>
    /// Both this and DeserializeFromJson pass a new FSGSerializerStrategy, so save and load use the
    /// same kind of strategy.
    /// </summary>
    public static string SerializeToJson(CareerStageData careerStageData)
    {
        return JsonWrapper.SerializeObject(careerStageData, new FSGSerializerStrategy());
    }

    public static CareerStageData DeserializeFromJson(string jsonString)
    {
        return JsonWrapper.DeserializeObject<CareerStageData>(jsonString, new FSGSerializerStrategy());
    }

    public override string ToString()
    {
        string dataString = string.Format("Series Id: {0}\n", SeriesId);

        // Needs the table to exist, as it does after InitSeries, UpdateResults, ResetScoreData or
        // loading data that holds it.
        foreach(var kp in CareerSeriesDriversAndScore)
        {
            dataString += string.Format("\n Driver: {0} - Score: {1}.", kp.Key, kp.Value);
        }

        return dataString;
    }

    /// <summary>
    /// Maps a zero-based finishing index to points: 10 for first, then 8 down to 1 for ninth, and 0
    /// for tenth or lower, or any negative index.
    /// </summary>
    private int GetPointsForPosition(int position)
    {
        int points = 0;
        switch(position)
        {
            case 0:
                points = 10;
                break;
            case 1:
                points = 8;
                break;
            case 2:
                points = 7;
                break;
            case 3:
                points = 6;
                break;
            case 4:
                points = 5;
                break;
            case 5:
                points = 4;
                break;
            case 6:
                points = 3;
                break;
            case 7:
                points = 2;
                break;
            case 8:
                points = 1;
                break;
            // otherwise return 0
        }

        return points;
    }

    /// <summary>
    /// Picks the driver list for each of the nine car type and difficulty pairs.
    /// </summary>
    private GameConstants.Driver[] GetDriversForSeries(GameConstants.CareerSeries seriesId)
    {
        switch (seriesId)
        {
            case GameConstants.CareerSeries.MidgetCarEasy:
                return GameConstants.MidgetEasyDrivers;
            case GameConstants.CareerSeries.MidgetCarMedium:
                return GameConstants.MidgetMediumDrivers;
            case GameConstants.CareerSeries.MidgetCarHard:
                return GameConstants.MidgetHardDrivers;

            case GameConstants.CareerSeries.NonWingedCarEasy:
                return GameConstants.NonWingedEasyDrivers;
            case GameConstants.CareerSeries.NonWingedCarMedium:
                return GameConstants.NonWingedMediumDrivers;
            case GameConstants.CareerSeries.NonWingedCarHard:
                return GameConstants.NonWingedHardDrivers;

            case GameConstants.CareerSeries.WingedCarEasy:
                return GameConstants.WingedEasyDrivers;
            case GameConstants.CareerSeries.WingedCarMedium:
                return GameConstants.WingedMediumDrivers;
            case GameConstants.CareerSeries.WingedCarHard:
                return GameConstants.WingedHardDrivers;
            default:
                // if it's not got a valid series Id then return back the easy drivers
                FSGDebug.LogError(string.Format("Failed getting drivers for series {0}", seriesId));
                return GameConstants.MidgetEasyDrivers;
        }
    }
}
