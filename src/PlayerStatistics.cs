/*
 * Serializable player statistics whose JSON uses the short names given by JsonProperty, such as
 * "PlayTime" and "Exp". The constructor builds one record for every track and car type pair,
 * grouped by track, and one play counter per driver, so a new object already holds a zeroed entry
 * for each combination. Each pair record counts games by mode, laps and best time, and keeps
 * separate placement tallies for single-player and multiplayer races.
 */
using PlayFab.Json;
using System;
using System.Collections.Generic;

[Serializable]
public class PlayerStatistics {
    [JsonProperty(PropertyName = "PlayTime")]
    public int MinutesPlayed;

    [JsonProperty(PropertyName = "Exp")]
    public int CurrentPlayerExp;

    /// <summary>
    /// The entry for track t and car c sits at index t times the car count plus c; with three car
    /// types, track 2 and car 1 is index 7.
    /// </summary>
    [JsonProperty(PropertyName = "Past")]
    public List<TrackCarPlayedData> PlayedGames = new List<TrackCarPlayedData>();

    [JsonProperty(PropertyName = "Drivers")]
    public List<DriversPlayedCountData> DriversUsed = new List<DriversPlayedCountData>();

    /// <summary>
    /// Constructor is used to setup the Lists. The number of Cars and Tracks does not change based off people playing the game.
    /// </summary>
    public PlayerStatistics() {
        // Counts come from Enum.GetValues, and the casts below assume members numbered from 0 with
        // no gaps.
        int carsCount = Enum.GetValues(typeof(GameConstants.CarTypes)).Length;
        int tracksCount = Enum.GetValues(typeof(GameConstants.Tracks)).Length;

        for (int track = 0; track < tracksCount; track++) {
            for (int carType = 0; carType < carsCount; carType++) {
                PlayedGames.Add(new TrackCarPlayedData() {
                    Track   = (GameConstants.Tracks)track,
                    CarType = (GameConstants.CarTypes)carType
                });
            }
        }

        int driverCount = Enum.GetValues(typeof(GameConstants.Driver)).Length;
        for (int i = 0; i < driverCount; i++) {
            DriversUsed.Add(new DriversPlayedCountData() {
                Driver = (GameConstants.Driver)i
            });
        }
    }

    [Serializable]
    public class TrackCarPlayedData {
        [JsonProperty(PropertyName = "Trk")]
        public GameConstants.Tracks Track;

        [JsonProperty(PropertyName = "Car")]
        public GameConstants.CarTypes CarType;

        [JsonProperty(PropertyName = "BestTime")]
        public float BestTime;

        [JsonProperty(PropertyName = "SoloGames")]
        public int    SoloGamesPlayed;

        [JsonProperty(PropertyName = "AIGames")]
        public int    AIGamesPlayed;

        [JsonProperty(PropertyName = "MPGames")]
        public int    MpGamesPlayed;

        [JsonProperty(PropertyName = "Laps")]
        public int    LapsCompleted;

        [JsonProperty(PropertyName = "SP")]
        public PlacementChunk SinglePlayer = new PlacementChunk();

        [JsonProperty(PropertyName = "MP")]
        public PlacementChunk MultiPlayer = new PlacementChunk();

        [Serializable]
        public class PlacementChunk {
            [JsonProperty(PropertyName = "P1")]
            public int FirstPlacements;
            [JsonProperty(PropertyName = "P2")]
            public int SecondPlacements;
            [JsonProperty(PropertyName = "P3")]
            public int ThirdPlacements;
            /// <summary>
            /// Counts every finish from fourth place down.
            /// </summary>
            [JsonProperty(PropertyName = "P4+")]
            public int OtherPlacements;
        }
    }

    [Serializable]
    public class DriversPlayedCountData {
        [JsonProperty(PropertyName = "Drv")]
        public GameConstants.Driver Driver;
        /// <summary>
        /// Serialized under the key "#".
        /// </summary>
        [JsonProperty(PropertyName = "#")]
        public int                  TimesPlayed;
    }
}
