/*
 * Sends analytics events through Unity Analytics and logs each attempt. SendCustomEvent is the
 * path every event takes: it forwards the event only on Android and iOS players, logs the
 * key/value pairs on success, and warns with the returned result on failure. On any other platform
 * it only logs what would have been sent. Awake, Start and SendEndOfRaceEvent build their data
 * from the app, other singletons and the saved player preferences. ClampToRange turns a raw
 * sensitivity into a range label, so reports group values into buckets.
 */
using System.Collections.Generic;
using System.Linq;
using TORBENIA.Log;
using UnityEngine;
using UnityEngine.Analytics;
using RuntimePlatform = UnityEngine.RuntimePlatform;

public class AnalyticsManager : TORBENIASingleton<AnalyticsManager>
{
    public bool TestingMode = false;

    protected override void Awake()
    {
        // Sent from Awake, so it goes out before the Start events.
        SendCustomEvent(AnalyticsConstants.DefaultLanguageOnStartup, new Dictionary<string, object>()
        {
            { AnalyticsConstants.CurrentLanguage, Application.systemLanguage.ToString() }
        });
    }

    private void Start()
    {
        // Sent on every start whatever the platform; SendCustomEvent decides whether it reaches
        // analytics.
        SendCustomEvent(AnalyticsConstants.AppStartedAndroid, new Dictionary<string, object>()
        {
            { AnalyticsConstants.AppVersion, Application.version }
        });

        SendCustomEvent(AnalyticsConstants.AppStartedSource, new Dictionary<string, object>()
        {
            { AnalyticsConstants.InstallerName, Application.installerName }, // Install source
            { AnalyticsConstants.InstallMode, Application.installMode }
        });

        SendCustomEvent(AnalyticsConstants.PlayerStats, new Dictionary<string, object>()
        {
            { AnalyticsConstants.XPLevel, TORBENIASingleton<ExperienceManager>.Instance.GetPlayerLevel() + 1 },
            { AnalyticsConstants.HoursPlayed, Mathf.FloorToInt(TORBENIASingleton<PlayerStatisticsManager>.Instance.GetTimePlayedInMinutes() / 60)}
        });
    }

    public void SendCustomEvent(string eventName, IDictionary<string, object> data = null)
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            AnalyticsResult result = Analytics.CustomEvent(eventName, data);
            
            if(result == AnalyticsResult.Ok)
            {
                if (data != null)
                {
                    // Joins every pair as "key - value" on its own line for the success log.
                    string kvpString = data.Aggregate(string.Empty, (current, dictElement) => current + $"{dictElement.Key} - {dictElement.Value} \n");
                    AnalyticLog($"Success sending event: {eventName} - Data: {kvpString}");
                }
                else
                {
                    AnalyticLog($"Success sending {eventName}.");
                }

            }
            else
            {
                TORBENIADebug.LogWarningFormat("Failed sending event: {0} - {1}.",eventName, result);
            }
        }
        else
        {
            if (data != null)
            {
                // Wraps each pair in a rich-text color tag so the data stands out in the Unity
                // console.
                string kvpString = data.Aggregate(string.Empty,(current, dictElement) => current + string.Format("\n<color=#00FF41FF>{0}: {1}</color>", dictElement.Key, dictElement.Value));
                TORBENIADebug.LogFormat("Not sending event: {0} - \nData: {1} \n as you are on platform {2}.",eventName, kvpString, Application.platform);
            }
            else
            {
                TORBENIADebug.LogFormat("Not sending event: {0} as you are on platform {1}.", eventName, Application.platform);
            }
        }
    }

    public void SendEndOfRaceEvent()
    {
        SendCustomEvent(AnalyticsConstants.OnRaceComplete,new Dictionary<string, object>(){
            { AnalyticsConstants.SelectedCameraView       , TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.CameraLocation.ToString()},
            { AnalyticsConstants.SelectedControls         , TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PreferedControlMode.ToString()},
            { AnalyticsConstants.ControlsSensitivity      , ClampToRange(TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.ControlsSensitivity[(int)TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PreferedControlMode].Sensitivity, GameConstants.MIN_SENSITIVITY, GameConstants.MAX_SENSITIVITY)}, // More user friendly sensitivity
            { AnalyticsConstants.IsSFXOn                  , TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.SFXVolume > 0f},
            { AnalyticsConstants.IsMusicOn                , TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.MusicVolume > 0f},
        });
    }

    private void AnalyticLog(string logString)
    {
        TORBENIADebug.LogFormat(logString);
    }

    /// <summary>
    /// Example with value 0.53, min 0 and max 1: the step is 0.05, the loop climbs from just under
    /// 0 until it passes 0.53, stopping near 0.55, and the label is about "0.5-0.55" (float sums
    /// can add small digits). A value above maxValue gives a label past maxValue.
    /// </summary>
    public static string ClampToRange(float value, float minValue, float maxValue, int splits = 20)
    {
        float stepSize = (maxValue - minValue) / splits;
        float steppedValue = minValue - float.Epsilon;
        while (steppedValue <= value)
            steppedValue += stepSize;
        
        return $"{steppedValue-stepSize}-{steppedValue}";
    }
}
