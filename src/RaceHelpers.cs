using System;
using System.Collections.Generic;
using FSG.Log;

namespace FSG.Util
{
    /// <summary>
    /// Lap-time text and grid and standings helpers for the race HUD and results. Positions are
    /// zero-based; IRDSStatistics lists the drivers in race order.
    /// </summary>
    public static class RaceHelpers
    {
        /// <summary>
        /// With more drivers than cards, this many leaders are always shown, as at the start grid.
        /// </summary>
        const int LEADER_CARDS = 3;

        /// <summary>
        /// Lap-time text "m:ss.fff", e.g. 75.5 gives "1:15.500".
        /// </summary>
        public static string FormatTime(float seconds)
        {
            long ms = (long)Math.Round(Math.Abs(seconds) * 1000.0);
            return string.Format("{0}{1}:{2:00}.{3:000}", seconds < 0 ? "-" : "", ms / 60000, ms / 1000 % 60, ms % 1000);
        }

        /// <summary>
        /// The shown name of the driver starting at a zero-based grid slot: the player's name for
        /// the player's car, the real name for a known driver, "-" for an empty slot.
        /// </summary>
        public static string GetDriverOnGridPos(int gridPosition)
        {
            if (IRDSStatistics.instance == null)
            {
                return InGameScreenUI.EMPTY_DRIVER_NAME;
            }
            foreach (IRDSCarControllerAI car in IRDSStatistics.instance.GetAllDriversList())
            {
                if (car.myGridPosition != gridPosition)
                {
                    continue;
                }
                if (car.GetComponent<PlayerAPI>() != null)
                {
                    return FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;
                }
                FSGDriver driver = GameConstants.GetDriverData(car.GetDriverName());
                return driver != null ? driver.RealName : car.GetDriverName();
            }
            return InGameScreenUI.EMPTY_DRIVER_NAME;
        }

        /// <summary>
        /// Up to max drivers keyed by race position: everyone when they fit, otherwise the leaders
        /// and then a run of positions around the player, so the player always has a card.
        /// </summary>
        public static List<KeyValuePair<int, IRDSCarControllerAI>> GetSubsetOfDriversToDisplay(int max)
        {
            var subset = new List<KeyValuePair<int, IRDSCarControllerAI>>();
            if (IRDSStatistics.instance == null)
            {
                return subset;
            }
            List<IRDSCarControllerAI> drivers = IRDSStatistics.instance.GetAllDriversList();
            int leaders = Math.Min(LEADER_CARDS, max);
            int around = max - leaders;
            int aroundStart = drivers.Count <= max
                ? leaders
                : Math.Max(leaders, Math.Min(GetPlayerFinishPosition(drivers) - around / 2, drivers.Count - around));

            for (int i = 0; i < drivers.Count && subset.Count < max; i++)
            {
                if (i < leaders || i >= aroundStart)
                {
                    subset.Add(new KeyValuePair<int, IRDSCarControllerAI>(i, drivers[i]));
                }
            }
            return subset;
        }

        /// <summary>
        /// The index of the first driver with a PlayerAPI component; if none, the last index (-1
        /// for an empty list).
        /// </summary>
        public static int GetPlayerFinishPosition(List<IRDSCarControllerAI> raceDrivers)
        {
            for (int i = 0; i < raceDrivers.Count; i++)
            {
                if (raceDrivers[i].GetComponent<PlayerAPI>() != null)
                {
                    return i;
                }
            }
            FSGDebug.LogError("Player not found in list.");
            return raceDrivers.Count - 1;
        }
    }
}
