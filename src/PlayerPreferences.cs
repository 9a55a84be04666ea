/*
 * A serializable tree of player preferences, split into car, track and settings sections, that
 * PlayerPreferencesManager saves as JSON and loads back. Constructors fill in defaults: volumes of
 * 100, five laps, five AI opponents, one filter per track and per car type, one sensitivity per
 * control mode, and a skin entry for three car types. Several lists are filled in enum order, so
 * code can index them by an enum's number, as AnalyticsManager does with the control mode. CarData
 * finds and updates driver skins by scanning its list for a car type.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PlayerPreferences
{
    /// <summary>
    /// Field initializers create each section, so a fresh object is usable before anything is
    /// loaded.
    /// </summary>
    public CarData Cars = new CarData();
    public TrackData Tracks = new TrackData();
    public SettingsData Settings = new SettingsData();

    [Serializable]
    public class SettingsData
    {
        /// <summary>
        /// Defaults to 100; AnalyticsManager reports SFX as on for any value above 0.
        /// </summary>
        public float SFXVolume;
        public float MusicVolume;
        public string PlayerName;
        public bool IsRecordingOn;
        public int LastLapsCount;
        public string PlayFabId;
        public string PlayFabSessionToken;
        public GameConstants.RaceType LastRaceMode;
        /// <summary>
        /// Entry i belongs to ControlMode value i; the PlayerPreferencesManager setters write
        /// indices 0, 1 and 2 directly.
        /// </summary>
        public List<ControlSensitivity> ControlsSensitivity;
        public GameConstants.ControlMode PreferedControlMode;
        public GameConstants.LogInMode LoginPreference;
        /// <summary>
        /// JSON of the Facebook access token fields, written by
        /// PlayerPreferencesManager.SetFBAccessToken.
        /// </summary>
        public string FacebookSessionJson;
        public List<TrackFilter> TrackFilters;
        public List<CarFilter> CarFilters;
        public bool PrivateRaceFilterState;
        public string LatestVersionInstalled;

        public SettingsData()
        {
            SFXVolume = 100;
            MusicVolume = 100;
            LastLapsCount = 5;
            IsRecordingOn = true;
            PlayerName = string.Empty;
            LoginPreference = GameConstants.LogInMode.None;
            PrivateRaceFilterState = false;
            LatestVersionInstalled = string.Empty;

            // Init track array to false filter states
            TrackFilters = new List<TrackFilter>();
            // Entry i is built for Tracks value i, which assumes the enum members are numbered
            // from 0 upward with no gaps; every filter starts off.
            for (int i = 0; i < GameConstants.TRACKS_LENGTH; i++)
            {
                TrackFilters.Add(new TrackFilter((GameConstants.Tracks)i));
            }

            // Init car array to false filter states
            CarFilters = new List<CarFilter>();
            for (int i = 0; i < GameConstants.CARTYPES_LENGTH; i++)
            {
                CarFilters.Add(new CarFilter((GameConstants.CarTypes)i));
            }

            // Init array of control sensitivity
            ControlsSensitivity = new List<ControlSensitivity>();
            // Builds one entry per control mode in enum order, each starting at sensitivity 1.
            for (int i = 0; i < GameConstants.CONTROLMODE_LENGTH; i++)
            {
                ControlsSensitivity.Add(new ControlSensitivity((GameConstants.ControlMode)i));
            }
        }

        [Serializable]
        public class ControlSensitivity
        {
            public GameConstants.ControlMode ControlMode;
            public float Sensitivity;

            /// <summary>
            /// Built without a mode, ControlMode holds the enum's zero value while Sensitivity
            /// still starts at 1.
            /// </summary>
            public ControlSensitivity()
            {
                Sensitivity = 1;
            }

            public ControlSensitivity(GameConstants.ControlMode controlMode)
            {
                Sensitivity = 1;
                ControlMode = controlMode;
            }
        }

        /// <summary>
        /// An on/off filter flag for one track, off by default.
        /// </summary>
        [Serializable]
        public class TrackFilter
        {
            public GameConstants.Tracks Track;
            public bool State;

            public TrackFilter()
            {
                State = false;
            }

            public TrackFilter(GameConstants.Tracks track)
            {
                State = false;
                Track = track;
            }
            
        }

        /// <summary>
        /// An on/off filter flag for one car type, off by default.
        /// </summary>
        [Serializable]
        public class CarFilter
        {
            public GameConstants.CarTypes CarType;
            public bool State;

            public CarFilter()
            {
                State = false;
            }

            public CarFilter(GameConstants.CarTypes car)
            {
                State = false;
                CarType = car;
            }
        }

    }

    /// <summary>
    /// AIQuantity defaults to 5 and the last track to DownUnderSpeedway; the difficulty and
    /// day/night fields start at their enum's zero value.
    /// </summary>
    [Serializable]
    public class TrackData
    {
        public int AIQuantity = 5;

        public GameConstants.AIDifficulty AIDifficultyLevel;
        public GameConstants.Tracks LastPlayedTrack = GameConstants.Tracks.DownUnderSpeedway;
        public GameConstants.DayNight LastPlayedTrackDayNight;
    }

    [Serializable]
    public class CarData
    {
        public GameConstants.CarTypes LastPlayedCarType;
        public GameConstants.CarCameraTypes CameraLocation;
        public List<SkinData> CarTypeSkin;

        /// <summary>
        /// Starts with one entry for each of three car types, all using the Dirt_Trackin driver.
        /// </summary>
        public CarData()
        {
            CarTypeSkin = new List<SkinData>()
            {
                new SkinData()
                {
                    CarType = GameConstants.CarTypes.MidgetCar,
                    Driver = GameConstants.Driver.Dirt_Trackin
                },
                new SkinData()
                {
                    CarType = GameConstants.CarTypes.WingedCar,
                    Driver = GameConstants.Driver.Dirt_Trackin
                },
                new SkinData()
                {
                    CarType = GameConstants.CarTypes.NonWingedCar,
                    Driver = GameConstants.Driver.Dirt_Trackin
                }
            };
        }

        /// <summary>
        /// Returns the driver of the first entry whose car type matches; with no match it logs an
        /// error and falls back to Dirt_Trackin rather than failing.
        /// </summary>
        public GameConstants.Driver GetDriverForCarType(GameConstants.CarTypes type)
        {
            foreach (SkinData skin in CarTypeSkin)
            {
                if (skin.CarType == type)
                {
                    return skin.Driver;
                }
            }
            TORBENIA.Log.TORBENIADebug.LogErrorFormat("No driver data found for type: {0}.", type);
            return GameConstants.Driver.Dirt_Trackin;
        }

        /// <summary>
        /// Updates every matching entry; a car type with no entry is silently left unchanged.
        /// </summary>
        public void SetSkin(GameConstants.CarTypes type, GameConstants.Driver driver)
        {
            foreach (SkinData skin in CarTypeSkin)
            {
                if (skin.CarType == type)
                {
                    skin.Driver = driver;
                }
            }
        }

        [Serializable]
        public class SkinData
        {
            public GameConstants.CarTypes CarType;
            public GameConstants.Driver Driver;
        }
    }
}
