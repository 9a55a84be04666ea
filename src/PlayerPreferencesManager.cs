/*
 * Keeps the one PlayerPreferences object in memory, loads it from a JSON file under the persistent
 * data path at start, and writes it back once changes settle. Awake creates a default object and
 * the file path. Start then loads the file over that object, pushes each saved skin to the car
 * render texture, and sets a random name if none is stored. Each setter updates Prefs, often
 * pushes the value to another system such as the race loader or audio, and calls
 * SavePlayerPrefChanges, which restarts a two-second countdown. The file is written when that
 * countdown ends, or on destroy while a save is pending.
 */
using System.Collections.Generic;
using Facebook.Unity;
using TORBENIA.Log;
using PlayFab;
using UnityEngine;
using PlayFab.Json;
using System.IO;
using MovementEffects;

public class PlayerPreferencesManager : TORBENIASingleton<PlayerPreferencesManager>
{
    public PlayerPreferences Prefs;

    private string _path;
    private float _saveTimer = 0;
    private CoroutineHandle _savingInProgressCoroutine;
    private const float MAX_SAVE_WAIT_TIME = 2;
    private const string RESOURCES_PATH = "/{0}.json";
    private const string JSON_FILE_NAME = "PlayerPrefs";

    protected override void Awake()
    {
        base.Awake();
        // Gives persistentDataPath followed by "/PlayerPrefs.json".
        _path = string.Format("{0}{1}", Application.persistentDataPath, string.Format(RESOURCES_PATH, JSON_FILE_NAME));
        // A default object exists from Awake, so setters called before Start's load still work.
        Prefs = new PlayerPreferences();
    }

    void Start()
    {
        LoadPlayerPrefs();
        SetDefaultName();
    }

    void OnDestroy()
    {
        // A non-null handle means the countdown is still running, so pending changes are written
        // at once instead of being lost.
        if (_savingInProgressCoroutine != null)
        {
            SaveToDisk();
        }
    }

    public void SetDefaultName()
    {
        if (string.IsNullOrEmpty(Prefs.Settings.PlayerName))
        {
            // Unity's int Random.Range excludes the upper bound, so the suffix always has nine
            // digits, e.g. "Player123456789".
            string playerName = $"Player{Random.Range(100000000, 999999999)}" ;

            Prefs.Settings.PlayerName = playerName;
            SavePlayerPrefChanges();
            TORBENIADebug.LogWarningFormat("Player has no name so setting temp name {0}.", playerName);
        }
    }

    public void SetCameraLocation(GameConstants.CarCameraTypes cameraEnum)
    {
        Prefs.Cars.CameraLocation = cameraEnum;
        SavePlayerPrefChanges();
    }

    public void SetPreferredInputMode(GameConstants.ControlMode preferredControlMode)
    {
        Prefs.Settings.PreferedControlMode = preferredControlMode;
        SavePlayerPrefChanges();
    }

    public void SetTiltSensitivity(float tiltValue)
    {
        // Index 2 is the entry built for ControlMode value 2, since the list is filled in enum
        // order; the arrows and wheel setters use 0 and 1 the same way.
        Prefs.Settings.ControlsSensitivity[2].Sensitivity = tiltValue;
        SavePlayerPrefChanges();
    }

    public void SetVirtualWheel(float steeringValue)
    {
        Prefs.Settings.ControlsSensitivity[1].Sensitivity = steeringValue;
        SavePlayerPrefChanges();
    }


    public void SetArrowsSensitivity(float arrowsValue)
    {
        Prefs.Settings.ControlsSensitivity[0].Sensitivity = arrowsValue;
        SavePlayerPrefChanges();
    }

	public void SetPreferredCar(GameConstants.CarTypes car)
    {
        // The race loader is given the car's enum name as a string.
        TORBENIASingleton<ApplicationManager>.Instance.IRDSLoader.selectedCar = car.ToString();
        Prefs.Cars.LastPlayedCarType = car;
        SavePlayerPrefChanges();
    }

    public void SetNumberOfLaps(int lapCount)
    {
        TORBENIASingleton<ApplicationManager>.Instance.IRDSLoader.laps = lapCount;
        Prefs.Settings.LastLapsCount = lapCount;
        SavePlayerPrefChanges();
    }

    public void SetAIQuantity(int quantity)
    {
        Prefs.Tracks.AIQuantity = quantity;
        SavePlayerPrefChanges();
    }

    public void SetRaceMode(GameConstants.RaceType raceType)
    {
        Prefs.Settings.LastRaceMode = raceType;
        SavePlayerPrefChanges();
    }

    public void SetAIDifficulty(GameConstants.AIDifficulty chosenAIDifficulty)
    {
        Prefs.Tracks.AIDifficultyLevel = chosenAIDifficulty;
        SavePlayerPrefChanges();
    }

    public void SetLastPlayedTrack(GameConstants.Tracks track)
    {
        // The loader's track name combines the track with the current day/night value.
        TORBENIASingleton<ApplicationManager>.Instance.IRDSLoader.trackToRace = $"{track}{Prefs.Tracks.LastPlayedTrackDayNight}";
        Prefs.Tracks.LastPlayedTrack = track;
        SavePlayerPrefChanges();
    }

    public void SetTimeTrack(GameConstants.DayNight time)
    {
        // Mirrors SetLastPlayedTrack: the new time is joined to the stored track, so the loader's
        // name stays in step whichever setter runs last.
        TORBENIASingleton<ApplicationManager>.Instance.IRDSLoader.trackToRace = $"{Prefs.Tracks.LastPlayedTrack}{time}";
        Prefs.Tracks.LastPlayedTrackDayNight = time;
        SavePlayerPrefChanges();
    }

    public void SetSFXVolume(float volume)
    {
        TORBENIASingleton<AudioManager>.Instance.SetSFXVolume(volume);
        Prefs.Settings.SFXVolume = volume;
        SavePlayerPrefChanges();
    }

    public void SetMusicVolume(float volume)
    {
        TORBENIASingleton<AudioManager>.Instance.SetMusicVolume(volume);
        Prefs.Settings.MusicVolume = volume;
        SavePlayerPrefChanges();
    }

    public void SetPlayerName(string newDriverName)
    {
        Prefs.Settings.PlayerName = newDriverName;
        // Refreshes the home screen before saving, so UIManager and its home screen instance must
        // exist when this is called.
        TORBENIASingleton<UIManager>.Instance.HomeScreenUIInstance.RefreshMainMenuUI();
        SavePlayerPrefChanges();
    }

    public void SetPreferredLoginMode(GameConstants.LogInMode loginMode)
    {
        Prefs.Settings.LoginPreference = loginMode;
        TORBENIADebug.LogFormat("Setting preferred login mode to {0}", loginMode);
        SavePlayerPrefChanges();
    }

    public void SetPlayFabId(string playFabId)
    {
        Prefs.Settings.PlayFabId = playFabId;
        SavePlayerPrefChanges();
    }

    public void SetSessionToken(string sessionToken)
    {
        Prefs.Settings.PlayFabSessionToken = sessionToken;
        SavePlayerPrefChanges();
    }

    public void ChangeSkin(GameConstants.Driver driver)
    {
        // Applies the skin to the last played car type, so SetPreferredCar must run first to
        // change a different car's skin.
        Prefs.Cars.SetSkin(Prefs.Cars.LastPlayedCarType, driver);
        TORBENIASingleton<CarRenderTexture>.Instance.SetCarTexture(driver, Prefs.Cars.LastPlayedCarType);
        SavePlayerPrefChanges();
    }

    public void SetFBAccessToken(AccessToken accessToken)
    {
        // Keys come from the Facebook SDK's LoginResult constants; the expiration time is stored
        // as text.
        Dictionary<string, object> loginDict = new Dictionary<string, object>()
            {
                { LoginResult.AccessTokenKey, accessToken.TokenString },
                { LoginResult.ExpirationTimestampKey, accessToken.ExpirationTime.ToString() },
                { LoginResult.UserIdKey, accessToken.UserId },
                { LoginResult.PermissionsKey, accessToken.Permissions }
            };
        Prefs.Settings.FacebookSessionJson = JsonWrapper.SerializeObject(loginDict, new TORBENIASerializerStrategy());
        SavePlayerPrefChanges();
    }

    public void LoadPlayerPrefs()
    {
        LoadFromDisk();

        // Pushes every saved skin to the render texture after the load, whether or not a file was
        // found.
        foreach (PlayerPreferences.CarData.SkinData skin in Prefs.Cars.CarTypeSkin)
        {
            TORBENIASingleton<CarRenderTexture>.Instance.SetCarTexture(skin.Driver, skin.CarType);
        }
    }

    /// <summary>
    /// This function is the place to save the prefs timer.
    /// </summary>
    public void SavePlayerPrefChanges()
    {
        // Each call resets the countdown, so three changes one second apart lead to a single write
        // two seconds after the last one.
        _saveTimer = MAX_SAVE_WAIT_TIME;
        if (_savingInProgressCoroutine == null)
        {
            // Only one countdown coroutine runs at a time; later calls just extend it.
            _savingInProgressCoroutine = Timing.RunCoroutine(SavePlayerPrefs_Coroutine());
        }
    }

    public void DeletePlayerSettingsFile()
    {
        // If a save countdown is running, it later writes the fresh defaults back to the deleted
        // path.
        Prefs = new PlayerPreferences();
        if (File.Exists(_path))
        {
            File.Delete(_path);
        }
    }

    #region Disk

    IEnumerator<float> SavePlayerPrefs_Coroutine()
    {
        // Uses scaled frame time, so while Time.timeScale is 0 the countdown does not advance.
        while (_saveTimer > 0)
        {
            _saveTimer -= Time.deltaTime;
            yield return 0f;
        }

        SaveToDisk();
        // Clearing the handle lets the next change start a new countdown.
        _savingInProgressCoroutine = null;
    }

    void LoadFromDisk()
    {
        // With no file, the defaults from Awake stay in place.
        if (!File.Exists(_path))
        {
            return;
        }

        FileAttributes att = File.GetAttributes(_path);
        // Clears only the Hidden attribute before reading the file, keeping any other attributes.
        if ((att & FileAttributes.Hidden) == FileAttributes.Hidden)
        {
            att &= ~FileAttributes.Hidden;
            File.SetAttributes(_path, att);
        }

        string json = string.Empty;
        using (FileStream fs = new FileStream(_path, FileMode.Open))
        {
            using (StreamReader reader = new StreamReader(fs))
            {
                json = reader.ReadToEnd();
            }
        }
        PlayerPreferencesExtension.Deserialize(Prefs, json);
    }

    void SaveToDisk()
    {
        string json = PlayerPreferencesExtension.Serialize(Prefs);
        // FileMode.Create overwrites any existing file, so each save replaces the whole JSON.
        using (FileStream fs = new FileStream(_path, FileMode.Create))
        {
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.Write(json);
            }
        }
        TORBENIADebug.Log("Save to file complete");
    }
    #endregion Disk
}
