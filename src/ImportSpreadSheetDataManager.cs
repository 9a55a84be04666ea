/*
 * Loads AI driver tuning from a CSV export of an online spreadsheet. If the download fails, it
 * falls back to the last saved copy, or to a bundled resource when no copy exists. Awake allocates
 * one DriversSettings for each combination of track, car type and AI difficulty, and starts the
 * download coroutine. That coroutine fills the settings through reflection once the data arrives,
 * so reads before then return defaults. Each CSV row names a field in its first column, followed
 * by one value per settings slot. The getters map a track, car type and difficulty onto the flat
 * array.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Text;
using System.Reflection;

[RequireComponent(typeof(IRDSLevelLoadVariables))]
public class ImportSpreadSheetDataManager : FSGSingleton<ImportSpreadSheetDataManager>
{
    #region Private Members

    private IRDSLevelLoadVariables _irdsVariables;
    /// <summary>
    /// Flat array in track-major order: index = track*CARTYPES_LENGTH*AIDIFFICULTY_LENGTH +
    /// carType*AIDIFFICULTY_LENGTH + difficulty. For example, if those lengths were 3 and 4, track
    /// 1, car 2 and difficulty 3 would give 12 + 8 + 3 = 23.
    /// </summary>
    private DriversSettings[] _cachedDriverSettings;

    const string DRIVER_SETTINGS_FALLBACK_FILE = "DriverSettings_Fallback";
    const string TEMPLATE_PATH_FORMAT = "{0}/DriverSettingsTemplate.csv";
    const string LATEST_DATA_PATH_FORMAT = "{0}/DriverSettingsLatest.csv";
    /// <summary>
    /// Format of the timestamp written to SHEET_DATA_LAST_CACHED after a successful download.
    /// </summary>
    const string DATE_TIME_FORMAT = "dd/MM/yy hh:mm:ss";

    const string SPREADSHEET_REVISION_TIME_LINK = "https://docs.google.com/spreadsheets/d/SPREADSHEET_ID/export?format=csv&id=SPREADSHEET_ID&gid=711657089";
    const string SPREADSHEET_DATA_LINK = "https://docs.google.com/spreadsheets/d/SPREADSHEET_ID/export?format=csv&id=SPREADSHEET_ID&gid=2010577252";

    #endregion

    #region Properties
    string TemplateDataPath { get { return string.Format(TEMPLATE_PATH_FORMAT, Application.persistentDataPath); } }
    string LatestDataPath { get { return string.Format(LATEST_DATA_PATH_FORMAT, Application.persistentDataPath); } }
    #endregion

    #region Unity Callbacks

    protected override void Awake()
    {
        _irdsVariables = GetComponent<IRDSLevelLoadVariables>();        
        StartCoroutine(GetDataCoroutine());

        int numDrivers = GameConstants.TRACKS_LENGTH * GameConstants.CARTYPES_LENGTH * GameConstants.AIDIFFICULTY_LENGTH;
        _cachedDriverSettings = new DriversSettings[numDrivers];
        for (int i = 0; i < numDrivers; i++)
        {
            _cachedDriverSettings[i] = new DriversSettings();
        }
    }

    #endregion

    #region Public Methods
    public DriversSettings GetPreferredDriverSettings()
    {
        // Same index formula as GetDriverSettings, using the last played track, car type and
        // difficulty from preferences.
        int index = (int)PlayerPreferencesManager.Instance.Prefs.Tracks.LastPlayedTrack * GameConstants.CARTYPES_LENGTH * GameConstants.AIDIFFICULTY_LENGTH +
            (int)PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType * GameConstants.AIDIFFICULTY_LENGTH +
            (int)PlayerPreferencesManager.Instance.Prefs.Tracks.AIDifficultyLevel;
        DriversSettings settings = _cachedDriverSettings[index];
        return settings;
    }



    public DriversSettings GetDriverSettings(GameConstants.Tracks track, GameConstants.CarTypes carType, GameConstants.AIDifficulty aiLevel)
    {
        int index = (int)track * GameConstants.CARTYPES_LENGTH * GameConstants.AIDIFFICULTY_LENGTH +
                    (int)carType * GameConstants.AIDIFFICULTY_LENGTH +
                    (int)aiLevel;
        DriversSettings settings = _cachedDriverSettings[index];
        FSG.Log.FSGDebug.LogFormat("Loading AI Settings at index {0} \n collisionSideFactorMin: {1}  \n CorneringSpeedFactorMin: {2} \n driftingThrotleFactorMin: {3} \n LOOKAHEAD_FACTORMin: {4} ", index,
            settings.collisionSideFactorMin, settings.CorneringSpeedFactorMin, settings.driftingThrotleFactorMin, settings.LOOKAHEAD_FACTORMin);
        return settings;
    }
    #endregion

    #region Private Methods
    private IEnumerator GetDataCoroutine()
    {
        string csv = string.Empty;
        bool needsNewData = true;
        if (needsNewData)
        {
            WWW www = new WWW(SPREADSHEET_DATA_LINK);
            while (!www.isDone)
            {
                yield return 0.0f;
            }
            if (string.IsNullOrEmpty(www.error))
            {
                PlayerPrefs.SetString("SHEET_DATA_LAST_CACHED", DateTime.UtcNow.ToString(DATE_TIME_FORMAT));
                csv = Encoding.UTF8.GetString(www.bytes);
                // The file title is the text between the first '=' and ".csv"; for example,
                // "attachment; filename=Sheet.csv" gives "Sheet". It is used only for logging.
                if (www.responseHeaders.ContainsKey("CONTENT-DISPOSITION"))
                {
                    string disposition = www.responseHeaders["CONTENT-DISPOSITION"];
                    int start = disposition.IndexOf("=");
                    int end = disposition.IndexOf(".csv");
                    string title = disposition.Substring(start + 1, end - start - 1);
                    FSG.Log.FSGDebug.LogFormat("<color=#FF00FFFF>Loading AI Data from {0}</color>", title);
                }
                // A successful download replaces the saved copy, which later runs use when
                // offline.
                SaveToDisk(LatestDataPath, csv);
            }
            else
            {
                // LoadFromDisk returns the bundled fallback when no saved copy exists.
                csv = LoadFromDisk(LatestDataPath);
                FSG.Log.FSGDebug.Log("Using Cached Data");
            }
        }


        // The text is split on each character of Environment.NewLine. Where that is "\r\n", each
        // CRLF break leaves an empty row, which matches no field and is skipped.
        string[] dataDocumentInRows = csv.Split(Environment.NewLine.ToCharArray());

        // Row 0 is the header and is skipped.
        for (int rowIterator = 1; rowIterator < dataDocumentInRows.Length; rowIterator++)
        {
            string[] dataSet = dataDocumentInRows[rowIterator].Split(new char[] { ',' });

            // Value column c goes to settings slot c-1, so the sheet's columns must follow the
            // flat index order; column 1 fills slot 0.
            for (int columnIterator = 1; columnIterator < dataSet.Length; columnIterator++)
            {
                // The first cell must exactly match a public instance field of DriversSettings;
                // rows with unknown names are ignored.
                FieldInfo fieldInfo = typeof(DriversSettings).GetField(dataSet[0], BindingFlags.Public | BindingFlags.Instance);
                if (fieldInfo != null)
                {
                    Convert(dataSet, columnIterator, columnIterator - 1, fieldInfo, ref _cachedDriverSettings);
                }
            }
        }
    }

    /// <summary>
    /// Only float fields and SubTrackChooseModes fields are written; fields of any other type keep
    /// their defaults.
    /// </summary>
    private void Convert(string[] dataSet, int settingsColumn, int arrayIndex, FieldInfo fieldInfo, ref DriversSettings[] driverSettingsArray)
    {
        if (fieldInfo.FieldType == typeof(float))
        {
            float val = 0.0f;
            // The sheet always uses decimal points, whatever the device locale. A value that does
            // not parse is written as 0.
            float.TryParse(dataSet[settingsColumn], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val);
            fieldInfo.SetValue(driverSettingsArray[arrayIndex], val);
        }
        else if (fieldInfo.FieldType == typeof(IRDSCarControllerAI.SubTrackChooseModes))
        {
            fieldInfo.SetValue(driverSettingsArray[arrayIndex], ParseEnum<IRDSCarControllerAI.SubTrackChooseModes>(dataSet[settingsColumn]));
        }
    }

    private static T ParseEnum<T>(string value)
    {
        // Matching ignores case; an unknown name throws.
        return (T)System.Enum.Parse(typeof(T), value, true);
    }


    string LoadFromDisk(string path)
    {

        if (!File.Exists(path))
        {
            TextAsset data = Resources.Load<TextAsset>(DRIVER_SETTINGS_FALLBACK_FILE);
           return data.text;
        }


        FileAttributes attributes = File.GetAttributes(path);

        // A read-only flag is cleared first because FileMode.OpenOrCreate opens the file for read
        // and write access.
        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
            attributes = attributes & ~FileAttributes.ReadOnly;
            File.SetAttributes(path, attributes);
        }

        string fileData = string.Empty;
        using (FileStream file = new FileStream(path, FileMode.OpenOrCreate))
        {
            using (StreamReader stream = new StreamReader(file))
            {
                fileData = stream.ReadToEnd();
            }
        }
        FSG.Log.FSGDebug.Log("Load from file complete");
        return fileData;
    }
    void SaveToDisk(string path, string data)
    {
        // FileMode.Create creates the file or truncates an existing one, so the previous copy is
        // fully replaced.
        using (FileStream file = new FileStream(path, FileMode.Create))
        {
            using (StreamWriter stream = new StreamWriter(file))
            {
                stream.Write(data);
            }
        }
        FSG.Log.FSGDebug.Log("Save to file complete");
    }
    #endregion

}
