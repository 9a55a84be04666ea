/*
 * Extension methods that turn PlayerStatistics into JSON, either whole or as four separate
 * key-to-JSON entries, read it back, and reconcile a local copy with a server copy. Merge walks
 * the local lists and looks for each entry's server counterpart, first at the same index and then
 * by a full scan. It keeps the larger value of every counter and the best recorded time. Entries
 * that exist only on the server are never added, because only local entries are visited. Every
 * JSON call goes through JsonWrapper with a fresh FSGSerializerStrategy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using PlayFab.Json;
using UnityEngine;
using FSG.Log;

public static class PlayerStatisticsExtension
{
    /// <summary>
    /// Produces one JSON string per field under the PlayFab keys that MergeDataWithJson reads back,
    /// so each field is stored and restored on its own.
    /// </summary>
    public static Dictionary<string, string> SerializeToDictionary(this PlayerStatistics stats)
    {
        Dictionary<string, string> serializedData = new Dictionary<string, string>
        {
            { PlayerStatisticsManager.PLAYER_STATISTICS_PLAYED_GAMES_PLAYFAB_KEY, JsonWrapper.SerializeObject(stats.PlayedGames, new FSGSerializerStrategy()) },
            { PlayerStatisticsManager.PLAYER_STATISTICS_DRIVERS_USED_PLAYFAB_KEY, JsonWrapper.SerializeObject(stats.DriversUsed, new FSGSerializerStrategy()) },
            { PlayerStatisticsManager.PLAYER_STATISTICS_MINUTES_PLAYED_PLAYFAB_KEY, JsonWrapper.SerializeObject(stats.MinutesPlayed, new FSGSerializerStrategy()) },
            { PlayerStatisticsManager.PLAYER_STATISTICS_CURRENT_XP_PLAYFAB_KEY, JsonWrapper.SerializeObject(stats.CurrentPlayerExp, new FSGSerializerStrategy()) }
        };

        return serializedData;
    }
    public static string Serialize(this PlayerStatistics stats)
    {
        return JsonWrapper.SerializeObject(stats, new FSGSerializerStrategy());
    }
    /// <summary>
    /// Copies the four fields onto the existing instance instead of replacing it, so any code
    /// holding a reference to stats sees the loaded values.
    /// </summary>
    public static void Deserialize(this PlayerStatistics stats, string json)
    {
        PlayerStatistics loadedData = JsonWrapper.DeserializeObject<PlayerStatistics>(json, new FSGSerializerStrategy());

        stats.PlayedGames = loadedData.PlayedGames;
        stats.DriversUsed = loadedData.DriversUsed;
        stats.MinutesPlayed = loadedData.MinutesPlayed;
        stats.CurrentPlayerExp = loadedData.CurrentPlayerExp;
    }

    /// <summary>
    /// The loop index is passed as a hint, so server lists kept in the same order match without a
    /// scan.
    /// </summary>
    public static void Merge(this PlayerStatistics localCopy, PlayerStatistics serverCopy)
    {
        for (int i = 0; i < localCopy.PlayedGames.Count; i++)
        {
            PlayerStatistics.TrackCarPlayedData localTrackData = localCopy.PlayedGames[i];
            PlayerStatistics.TrackCarPlayedData serverTrackData = localTrackData.GetMatchingData(i, serverCopy.PlayedGames);

            // When there is no server counterpart, the miss is logged and the local entry is kept
            // unchanged.
            if (serverTrackData == null)
            {
                FSGDebug.LogWarningFormat("Server data for {0} - {1} was not found.", localTrackData.Track, localTrackData.CarType);
                continue;
            }

            localTrackData.Merge(serverTrackData);
        }

        for (int i = 0; i < localCopy.DriversUsed.Count; i++)
        {
            PlayerStatistics.DriversPlayedCountData serverDriverData = localCopy.DriversUsed[i].GetMatchingData(i, serverCopy.DriversUsed);
            if (serverDriverData != null)
            {
                localCopy.DriversUsed[i].Merge(serverDriverData);
            }
        }

        // Totals are merged by maximum rather than by sum, so play recorded on both copies is not
        // counted twice; for example, local 40 and server 55 give 55.
        localCopy.MinutesPlayed = Mathf.Max(localCopy.MinutesPlayed, serverCopy.MinutesPlayed);
        localCopy.CurrentPlayerExp = Mathf.Max(localCopy.CurrentPlayerExp, serverCopy.CurrentPlayerExp);
    }

    /// <summary>
    /// Each placement bucket is merged on its own by maximum.
    /// </summary>
    static void Merge(this PlayerStatistics.TrackCarPlayedData.PlacementChunk localData, PlayerStatistics.TrackCarPlayedData.PlacementChunk serverData)
    {
        localData.FirstPlacements = Mathf.Max(localData.FirstPlacements, serverData.FirstPlacements);
        localData.SecondPlacements = Mathf.Max(localData.SecondPlacements, serverData.SecondPlacements);
        localData.ThirdPlacements = Mathf.Max(localData.ThirdPlacements, serverData.ThirdPlacements);
        localData.OtherPlacements = Mathf.Max(localData.OtherPlacements, serverData.OtherPlacements);
    }
    /// <summary>
    /// A best time of 0 means no time was recorded: a server 0 never replaces a real local time,
    /// and a real server time replaces a local 0. Otherwise the lower, faster time wins.
    /// </summary>
    static void Merge(this PlayerStatistics.TrackCarPlayedData localData, PlayerStatistics.TrackCarPlayedData serverData)
    {
        // For example, local 0 and server 62.5 give 62.5, while local 58 and server 62.5 keep 58.
        if (serverData.BestTime != 0 && (localData.BestTime == 0 || localData.BestTime > serverData.BestTime))
        {
            localData.BestTime = serverData.BestTime;
        }

        localData.SoloGamesPlayed = Mathf.Max(localData.SoloGamesPlayed, serverData.SoloGamesPlayed);
        localData.AIGamesPlayed = Mathf.Max(localData.AIGamesPlayed, serverData.AIGamesPlayed);
        localData.MpGamesPlayed = Mathf.Max(localData.MpGamesPlayed, serverData.MpGamesPlayed);
        localData.LapsCompleted = Mathf.Max(localData.LapsCompleted, serverData.LapsCompleted);

        // The single-player and multiplayer placement chunks are reconciled separately with the
        // PlacementChunk overload.
        Merge(localData.SinglePlayer, serverData.SinglePlayer);
        Merge(localData.MultiPlayer, serverData.MultiPlayer);
    }

    static void Merge(this PlayerStatistics.DriversPlayedCountData localData, PlayerStatistics.DriversPlayedCountData serverData)
    {
        localData.TimesPlayed = Mathf.Max(localData.TimesPlayed, serverData.TimesPlayed);
    }

    /// <summary>
    /// An entry matches on the pair CarType and Track. The same index is tried first, and the scan
    /// then skips that index because it has already been checked. Returns the first match, or null.
    /// For example, if local index 2 has no match at server index 2 but the pair sits at index 5,
    /// the scan returns index 5.
    /// </summary>
    static PlayerStatistics.TrackCarPlayedData GetMatchingData(this PlayerStatistics.TrackCarPlayedData localData, int localDataIndex, List<PlayerStatistics.TrackCarPlayedData> serverTrackData)
    {
        if (serverTrackData.Count > localDataIndex && localData.CarType == serverTrackData[localDataIndex].CarType && localData.Track == serverTrackData[localDataIndex].Track)
        {
            return serverTrackData[localDataIndex];
        }

        // Fall back to looking through all our data...
        for (int i = 0; i < serverTrackData.Count; i++)
        {
            if (i == localDataIndex)
                continue;

            if (localData.CarType == serverTrackData[i].CarType &&
                localData.Track == serverTrackData[i].Track)
            {
                return serverTrackData[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Same lookup as for track entries, with Driver as the only key.
    /// </summary>
    static PlayerStatistics.DriversPlayedCountData GetMatchingData(this PlayerStatistics.DriversPlayedCountData localData, int localDataIndex, List<PlayerStatistics.DriversPlayedCountData> serverDriverData)
    {
        if (serverDriverData.Count > localDataIndex && localData.Driver == serverDriverData[localDataIndex].Driver)
        {
            return serverDriverData[localDataIndex];
        }

        // Fall back to looking through all our data...
        for (int i = 0; i < serverDriverData.Count; i++)
        {
            if (i == localDataIndex)
                continue;

            if (localData.Driver == serverDriverData[i].Driver)
            {
                return serverDriverData[i];
            }
        }

        return null;
    }
}
