/*
 * Signs the local user in to Game Center at startup and uses the outcome to set the preferred
 * login mode, then starts the game's login once internet is verified. Either the authentication
 * callback or a 10-second timeout raises _canResumeiOSLogin. Update polls that flag and calls
 * LoginWithPreferedMethod, clearing the flag first. The class also submits level completion times
 * to per-level leaderboards.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;

public class GameCenterManager : MonoBehaviour
{

    #region Private Members
    /// <summary>
    /// Raised by ProcessAuthentication or by the timeout, and consumed by Update.
    /// </summary>
    bool _canResumeiOSLogin = false;
    /// <summary>
    /// Set when Game Center answers, whatever the answer.
    /// </summary>
    bool _gotGCCallback = false;
    const float TIME_TO_WAIT_GC_AUTH = 10.0f;
    #endregion

    #region Singleton
    /// <summary>
    /// Assigned in Awake, so it is null before then; if several instances exist, the one that woke
    /// last is kept.
    /// </summary>
    static GameCenterManager _instance = null;
    public static GameCenterManager Instance
    {
        get
        {
            return _instance;
        }
    }
    #endregion

    #region Unity Callbacks
    void Awake()
    {

        _instance = this;

    }

    void Start()
    {
        Social.localUser.Authenticate(ProcessAuthentication);
        StartCoroutine(CheckForGCCallback());
    }

    void Update()
    {
        // Without verified internet the flag stays raised, and the login runs on the first frame
        // after the network check passes.
        if(InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
            if (_canResumeiOSLogin)
            {
                _canResumeiOSLogin = false;
                LoginManager.Instance.LoginWithPreferedMethod();
            }
    }

    IEnumerator CheckForGCCallback()
    {
        // If Game Center gives no answer within 10 seconds, login falls back to guest so startup
        // is not blocked. An answer that came in time keeps the login it chose.
        yield return new WaitForSeconds(TIME_TO_WAIT_GC_AUTH);
        if (!_gotGCCallback)
        {
            FSG.Log.FSGDebug.LogWarningFormat("Waited {0} and got no callback from GC. Will login as guest.", TIME_TO_WAIT_GC_AUTH);
            PlayerPreferencesManager.Instance.SetPreferredLoginMode(GameConstants.LogInMode.Guest);
            _canResumeiOSLogin = true;
        }
    }
    #endregion



    /// <summary>
    /// A saved Facebook preference is kept in both cases. Otherwise success selects GameCenter and
    /// failure selects Guest.
    /// </summary>
    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            if (PlayerPreferencesManager.Instance.Prefs.Settings.LoginPreference != GameConstants.LogInMode.Facebook)
            {
                PlayerPreferencesManager.Instance.SetPreferredLoginMode(GameConstants.LogInMode.GameCenter);
            }
            FSG.Log.FSGDebug.LogFormat("Authenticated to GC. Preferred Login is now {0}.", PlayerPreferencesManager.Instance.Prefs.Settings.LoginPreference);

        }
        else
        {
            if (PlayerPreferencesManager.Instance.Prefs.Settings.LoginPreference != GameConstants.LogInMode.Facebook)
            {
                PlayerPreferencesManager.Instance.SetPreferredLoginMode(GameConstants.LogInMode.Guest);
            }
            FSG.Log.FSGDebug.LogWarningFormat("Failed to authenticate to GC. Preferred Login is now {0}.", PlayerPreferencesManager.Instance.Prefs.Settings.LoginPreference);
        }
        _gotGCCallback = true;
        _canResumeiOSLogin = true;
               
    }

    /// <summary>
    /// The leaderboard takes whole numbers, so the time is floored; for example, 83.9 seconds is
    /// reported as 83.
    /// </summary>
    public void SubmitLeaderboardTime(float timeTakenToFinishLevel, int currentLevel)
    {
        
        //Leader board doest support floats 
        long timeToFinish = Mathf.FloorToInt(timeTakenToFinishLevel);
        Debug.LogFormat("Converting time to long from {0} to {1}", timeTakenToFinishLevel, timeToFinish);
        Social.ReportScore(timeToFinish, GetLeaderboardIdForLevel(currentLevel),OnReportLeaderboardScore);
    }

    void OnReportLeaderboardScore(bool success)
    {
        if (success)
        {
            FSG.Log.FSGDebug.Log("Score submission to GC successful.");
        }
        else
        {
            FSG.Log.FSGDebug.Log("Score submission to GC failed.");
        }
    }

    string GetLeaderboardIdForLevel(int currentLevel)
    {
        // For example, level 3 maps to "Level3CompleteTime".
        string leaderBoardId = string.Format("Level{0}CompleteTime", currentLevel);
        Debug.LogFormat("Leaderboard id for level {0} is {1}", currentLevel, leaderBoardId);
        return leaderBoardId;
    }
}
