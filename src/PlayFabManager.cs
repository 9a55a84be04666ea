using System;
using System.Collections.Generic;
using FSG.Log;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// PlayFab sign-in (guest, Game Center, Facebook), Facebook linking and the display name. After
/// every login it stores the account locally, loads the player's data and the LED news, and
/// connects to Photon with a PlayFab-issued token.
/// </summary>
public class PlayFabManager : FSGSingleton<PlayFabManager>
{
    /// <summary>
    /// PlayFab id of the signed-in account; empty until the first login succeeds.
    /// </summary>
    public string PFID { get; private set; }

    /// <summary>
    /// '|'-separated news lines for the home screen LED board, from title data.
    /// </summary>
    public string LEDNews { get; private set; }

    public const string LED_NEWS_TITLE_DATA_KEY = "LEDNews";
    private const string DEFAULT_LED_NEWS = "WELCOME TO THE TRACK|RACE ONLINE AGAINST OTHER DRIVERS|CLIMB THE LEADERBOARDS";
    private const string PHOTON_APPLICATION_ID = "b3e1c6a2-7f4d-4c1e-9a58-2d0f6e8b1c47";
    /// <summary>
    /// Account the Photon connection was last made for.
    /// </summary>
    private string _photonAccount;

    public const string DISPLAY_NAME_SUCCESS = "Success";
    /// <summary>
    /// Display name sent and not yet answered.
    /// </summary>
    private string _pendingDisplayName;
    private const string DISPLAY_NAME_TAKEN = "Name not available";

    protected override void Awake()
    {
        base.Awake();
        if (Instance != this)
        {
            return;
        }

        PFID = string.Empty;
        LEDNews = DEFAULT_LED_NEWS;
        DontDestroyOnLoad(gameObject);
    }

    #region Login
    /// <summary>
    /// Guest accounts are keyed by an id that stays the same for this device, so a restart signs
    /// in to the same account.
    /// </summary>
    public void LoginAsGuest()
    {
        SetLoginText("Logging in...");
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier, CreateAccount = true }, result => OnLoginSuccess(result, false), OnLoginFailed);
    }

    /// <summary>
    /// Does nothing while Game Center has no authenticated player: GameCenterManager resumes the
    /// preferred login once Game Center answers or its wait runs out.
    /// </summary>
    public void LoginWithGameCenter()
    {
        if (!Social.localUser.authenticated || string.IsNullOrEmpty(Social.localUser.id))
        {
            FSGDebug.LogWarning("Game Center player not authenticated yet - waiting for Game Center.");
            return;
        }

        SetLoginText("Logging in...");
        PlayFabClientAPI.LoginWithGameCenter(new LoginWithGameCenterRequest { PlayerId = Social.localUser.id, CreateAccount = true }, result => OnLoginSuccess(result, false), OnLoginFailed);
    }

    public void ConnectUsingFacebook(Facebook.Unity.AccessToken accessToken)
    {
        SetLoginText("Logging in...");
        // FacebookManager drops the Photon connection before this login, so it is always made
        // again afterwards.
        PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = accessToken.TokenString, CreateAccount = true },
            result => OnLoginSuccess(result, true), OnLoginFailed);
    }
    #endregion

    #region Facebook link
    /// <summary>
    /// Links the signed-in account with the Facebook token FacebookManager holds. A Facebook
    /// account that belongs to another player fails with PF_FBAccountAlreadyClaimed.
    /// </summary>
    public void LinkExsistingUserWithFacebook(Action onSuccess, Action<FSGErrorCode> onFailed)
    {
        LinkFacebook(false, onSuccess, error =>
        {
            onFailed(error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed ? FSGErrorCode.PF_FBAccountAlreadyClaimed : FSGErrorCode.PF_LinkFailed);
        });
    }

    /// <summary>
    /// Moves the Facebook link from the other account to this one; later launches sign in here with
    /// Facebook.
    /// </summary>
    public void ForceLinkWithFacebook(Action onSuccess)
    {
        LinkFacebook(true, () =>
        {
            FSGSingleton<PlayerPreferencesManager>.Instance.SetPreferredLoginMode(GameConstants.LogInMode.Facebook);
            onSuccess();
        }, error => FSGDebug.LogWarningFormat("Force link with Facebook failed: {0}", error.GenerateErrorReport()));
    }

    private void LinkFacebook(bool forceLink, Action onSuccess, Action<PlayFabError> onFailed)
    {
        Facebook.Unity.AccessToken accessToken = FSGSingleton<FacebookManager>.Instance.AccessToken;
        if (accessToken == null)
        {
            onFailed(new PlayFabError { Error = PlayFabErrorCode.InvalidFacebookToken, ErrorMessage = "No Facebook access token" });
            return;
        }

        PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest { AccessToken = accessToken.TokenString, ForceLink = forceLink },
            result => onSuccess(), onFailed);
    }
    #endregion

    #region Display name
    /// <summary>
    /// Sets the account's display name and, on success, the local player name. The callback gets
    /// "Success", or an error text that contains "not available" when another player has the name.
    /// </summary>
    public void SetPlayerDisplayName(string playerName, Action<string> onResult = null)
    {
        _pendingDisplayName = playerName;
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = playerName },
            result =>
            {
                _pendingDisplayName = null;
                FSGSingleton<PlayerPreferencesManager>.Instance.SetPlayerName(result.DisplayName);
                if (onResult != null)
                {
                    onResult(DISPLAY_NAME_SUCCESS);
                }
            },
            error =>
            {
                _pendingDisplayName = null;
                FSGDebug.LogWarningFormat("Setting display name {0} failed: {1}", playerName, error.GenerateErrorReport());
                if (onResult != null)
                {
                    onResult(error.Error == PlayFabErrorCode.NameNotAvailable ? DISPLAY_NAME_TAKEN : error.GenerateErrorReport());
                }
            });
    }

    /// <summary>
    /// The name on the server wins. An account without one takes the name already on its way (the
    /// Facebook first name) or else the local name; if another player already has that name, a new
    /// temporary name is made and used instead.
    /// </summary>
    private void SyncDisplayName(GetAccountInfoResult result)
    {
        string serverName = result.AccountInfo.TitleInfo == null ? null : result.AccountInfo.TitleInfo.DisplayName;
        PlayerPreferencesManager prefsManager = FSGSingleton<PlayerPreferencesManager>.Instance;
        if (!string.IsNullOrEmpty(serverName))
        {
            prefsManager.SetPlayerName(serverName);
            return;
        }
        if (_pendingDisplayName != null)
        {
            return;
        }

        prefsManager.SetDefaultName();
        SetPlayerDisplayName(prefsManager.Prefs.Settings.PlayerName, message =>
        {
            if (message == DISPLAY_NAME_TAKEN)
            {
                prefsManager.Prefs.Settings.PlayerName = string.Empty;
                prefsManager.SetDefaultName();
                SetPlayerDisplayName(prefsManager.Prefs.Settings.PlayerName);
            }
        });
    }
    #endregion

    #region After login
    private void OnLoginSuccess(LoginResult result, bool reconnectPhoton)
    {
        FSGDebug.LogFormat("Logged in to PlayFab as {0} (new account: {1}).", result.PlayFabId, result.NewlyCreated);
        PFID = result.PlayFabId;

        PlayerPreferencesManager prefsManager = FSGSingleton<PlayerPreferencesManager>.Instance;
        prefsManager.SetPlayFabId(result.PlayFabId);
        prefsManager.SetSessionToken(result.SessionTicket);
        SetLoginText(string.Empty);

        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.LoginSuccess, new Dictionary<string, object>
        {
            { AnalyticsConstants.LoginPreference, prefsManager.Prefs.Settings.LoginPreference.ToString() }
        });

        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), SyncDisplayName, OnRequestFailed);
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), OnUserDataReceived, OnRequestFailed);
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest { Keys = new List<string> { LED_NEWS_TITLE_DATA_KEY } }, OnTitleDataReceived, OnRequestFailed);

        // A repeated login to the same account keeps its Photon connection; PhotonManager
        // reconnects by itself after a drop.
        if (reconnectPhoton || _photonAccount != PFID)
        {
            PlayFabClientAPI.GetPhotonAuthenticationToken(new GetPhotonAuthenticationTokenRequest { PhotonApplicationId = PHOTON_APPLICATION_ID },
                OnPhotonTokenReceived, OnRequestFailed);
        }
    }

    private void OnLoginFailed(PlayFabError error)
    {
        FSGDebug.LogErrorFormat("PlayFab login failed: {0}", error.GenerateErrorReport());
        SetLoginText(string.Format("Login failed. Error: {0}", error.ErrorMessage));
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.LoginFailed, new Dictionary<string, object>
        {
            { AnalyticsConstants.LoginFailErrorCode, error.Error.ToString() }
        });
    }

    /// <summary>
    /// Career progress is rebuilt from the server records; statistics are merged with the local
    /// ones, keeping the higher values.
    /// </summary>
    private void OnUserDataReceived(GetUserDataResult result)
    {
        if (CareerModeManager.Instance != null)
        {
            CareerModeManager.Instance.ParseCareerPlayerData(result.Data);
        }
        FSGSingleton<PlayerStatisticsManager>.Instance.MergeDataWithJson(result.Data);
        RefreshHomeScreen();
    }

    private void OnTitleDataReceived(GetTitleDataResult result)
    {
        string news;
        if (result.Data.TryGetValue(LED_NEWS_TITLE_DATA_KEY, out news) && !string.IsNullOrEmpty(news))
        {
            LEDNews = news;
            RefreshHomeScreen();
        }
    }

    private void OnPhotonTokenReceived(GetPhotonAuthenticationTokenResult result)
    {
        if (PhotonManager.Instance != null)
        {
            _photonAccount = PFID;
            // A connection made for another account is dropped first, so it is made again with
            // this account's token.
            if (PhotonNetwork.connected)
            {
                PhotonManager.Instance.DisconnectFromPhoton();
            }
            PhotonManager.Instance.ConnectToPhoton(result);
        }
    }

    private void OnRequestFailed(PlayFabError error)
    {
        FSGDebug.LogWarningFormat("PlayFab request failed: {0}", error.GenerateErrorReport());
    }
    #endregion

    #region Helpers
    private void SetLoginText(string text)
    {
        UIManager uiManager = FSGSingleton<UIManager>.Instance;
        if (uiManager != null && uiManager.HomeScreenUIInstance != null)
        {
            uiManager.HomeScreenUIInstance.LoginInText.text = text;
        }
    }

    private void RefreshHomeScreen()
    {
        UIManager uiManager = FSGSingleton<UIManager>.Instance;
        if (uiManager != null && uiManager.HomeScreenUIInstance != null && uiManager.HomeScreenUIInstance.IsShowing)
        {
            uiManager.HomeScreenUIInstance.RefreshMainMenuUI();
        }
    }
    #endregion
}
