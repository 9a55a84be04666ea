using UnityEngine;
using Prime31;
using System;
using FSG.Log;

public class RateAppManager : FSGSingleton<RateAppManager>
{
    #region Private Fields

    bool _showRateMessageWhenPossible = false;
    bool _forceRateMessage = false;
    /// <summary>
    /// Seconds accumulated since the last retry; compared against TIME_TO_CHECK_RATE_APP.
    /// </summary>
    float _elapsedTimeSinceLastRateAppCheck = 0f;
    const float TIME_TO_CHECK_RATE_APP = 5f;

    #endregion

    #region Constants

    const string ITUNES_APP_ID = "YOUR_ITUNES_APP_ID"; //Find this out by going to iTunes Connect -> App Name -> Additional Information -> Apple ID 
    const string REVIEW_TITLE = "Like the game?";
    const string REVIEW_MESSAGE = "It looks like you're enjoying this game.  Can you take a minute and rate us on the store please?";


    #endregion


    /// <summary>
    /// Runs on every start; the review state is reset only when the stored version differs from
    /// Application.version, and the new version is saved straight away so the reset is not
    /// repeated.
    /// </summary>
    void Start()
    {
        // Note: Can't use Start or Awake from PlayerPrefsManager because execution order can't be guaranteed.
        // If this is a new install version, reset review state. This makes sure we review every release
        if (!string.Equals(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LatestVersionInstalled, Application.version))
        {
            FSGDebug.LogWarningFormat(
                "New app version. So resetting review state. Last known version: {0}. New version: {1}.",
                FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LatestVersionInstalled,
                Application.version);

            // Android only. iOS never resets state -- we want iOS to follow a counter
            EtceteraAndroid.resetAskForReview();

            // Record new version
            FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LatestVersionInstalled = Application.version;
            FSGSingleton<PlayerPreferencesManager>.Instance.SavePlayerPrefChanges();
        }
    }

    private void Update()
    {
        if (_showRateMessageWhenPossible == true)
        {
            // Time accumulates only while a prompt is pending; the counter restarts from zero
            // after each retry.
            _elapsedTimeSinceLastRateAppCheck += Time.deltaTime;
            if (_elapsedTimeSinceLastRateAppCheck > TIME_TO_CHECK_RATE_APP)
            {
                _elapsedTimeSinceLastRateAppCheck = 0f;
                ShowRateApp(_forceRateMessage);
            }
        }
    }

    public void ShowRateApp(
        bool force = false)
    {
        // A count of zero also passes the modulo test, so the prompt can be requested before any
        // race is completed; otherwise every third completed race qualifies.
        if (force ||
            FSGSingleton<PlayerStatisticsManager>.Instance.GetRacesComplete(true, true, true, false, GameConstants.CarTypes.MidgetCar, false, GameConstants.Tracks.AtomicSpeedway) % 3 == 0)
        {
            //Because we want to be on the HomeScreen before a Review message appears
            _showRateMessageWhenPossible = true;
            _forceRateMessage = force;

            // The flag is set before this check so that, away from the home screen, Update keeps
            // retrying every five seconds until the home screen is reached.
            if (FSGSingleton<UIManager>.Instance.CurrentUIScreen != UIManager.UIScreen.HomeScreen)
            {
                // come back
                return;
            }
            else
            {
                // Cleared only once on the home screen, so the prompt is requested once per
                // qualifying call rather than on every later retry.
                _showRateMessageWhenPossible = false;
            }

            FSGDebug.LogWarningFormat("Showing review on Android");
            EtceteraAndroid.askForReviewNow(REVIEW_TITLE, REVIEW_MESSAGE, false); // last param: deferred versus direct
        }
        else
        {
            _showRateMessageWhenPossible = false;
            FSGDebug.LogFormat(
                "Not showing review as races completed count is {0} and force is {1}.",
                FSGSingleton<PlayerStatisticsManager>.Instance.GetRacesComplete(true, true, true, false, GameConstants.CarTypes.MidgetCar, false, GameConstants.Tracks.AtomicSpeedway),
                force);
        }
    }
}
