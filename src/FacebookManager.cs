/*
 * Runs Facebook sign-in as a small state machine and hands the resulting token to PlayFab. Public
 * entry points store the callbacks and a target state in _finalState, then call SetState. SetState
 * checks internet reachability first. When the SDK is not ready, it detours through Init or Login,
 * and the callbacks from those steps re-enter _finalState. Once connected, the GetData step
 * requests the player's first name and picture URL. The picture is then downloaded in a coroutine,
 * which returns State to Idle. Entry points do nothing unless State is Idle, so only one flow runs
 * at a time.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;
using System.Collections.Generic;
using PlayFab.Json;
using FSG.Log;
using System;
using PlayFab;
using FSG.Util;
using MovementEffects;

public class FacebookManager : FSGSingleton<FacebookManager>
{
    public enum FBState
    {
        Idle,
        Init,
        Login,
        GetData,
        ContinueConnectionFlow,
        LinkPFWithFB,
    }

    #region Properties
    private FBState _state = FBState.Idle;
    public FBState State
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
        }
    }
    #endregion


    #region Private Members
    /// <summary>
    /// The state the flow is heading for. OnFbInitialised and a successful login call SetState with
    /// this value, so a detour through Init or Login resumes the original request.
    /// </summary>
    private FBState _finalState = FBState.Idle;
    /// <summary>
    /// Set by a successful login, or restored from the stored session by TryGetTokenFromLocalPrefs;
    /// it is passed to PlayFab in the connection flow.
    /// </summary>
    private AccessToken _facebookAccessToken = null;
    public AccessToken AccessToken
    {
        get
        {
            return _facebookAccessToken;
        }
    }
    private Sprite _profilePicture = null;

    private Action _onSuccess = null;
    private Action<FSGErrorCode> _onFailed = null;
    #endregion

    #region State Change
    void SetState(FBState newState)
    {
        FSGDebug.LogFormat("New state is {0}", newState.ToString());
        // Every transition is checked, including the nested ones. Without verified internet the
        // flow stops at Idle and the failure callback receives IRV_NoInternet.
        if (InternetReachabilityVerifier.Instance.status != InternetReachabilityVerifier.Status.NetVerified)
        {
            State = FBState.Idle;
            _onFailed(FSGErrorCode.IRV_NoInternet);
        }
        else
        {
            switch (newState)
            {
                case FBState.Init:
                    // OnFbInitialised resumes _finalState when the SDK is ready; the second
                    // delegate only logs whether the game is shown.
                    FB.Init(OnFbInitialised, (isGameShown) => { FSGDebug.LogFormat("{0}.", isGameShown); });
                    break;
                case FBState.Login:
                    // Login before init goes through Init first, and after init the flow continues
                    // at _finalState rather than at Login.
                    if (!FB.IsInitialized) { SetState(FBState.Init); return; }
                    // The result goes to OnFacebookLoginCallback, which stores the token and
                    // re-enters _finalState.
                    FB.LogInWithReadPermissions(null, OnFacebookLoginCallback);
                    break;
                case FBState.GetData:
                    if (!FB.IsInitialized) { SetState(FBState.Init); return; };
                    if (!FB.IsLoggedIn) { SetState(FBState.Login); return; };
                    // Asks the Graph API for first_name and the URL of a large picture;
                    // OnFacebookDataRecieved parses the reply.
                    FB.API("me?fields=first_name,picture.type(large).fields(url)", HttpMethod.GET, OnFacebookDataRecieved);
                    break;
                case FBState.ContinueConnectionFlow:
                    if (!FB.IsInitialized) { SetState(FBState.Init); return; }
                    if (!FB.IsLoggedIn) { SetState(FBState.Login); return; }
                    // The SDK can report a login while this object holds no token. The stored
                    // session is tried first; if it yields nothing, logging out forces a fresh
                    // login that returns a token.
                    if (_facebookAccessToken == null)
                    {
                        TryGetTokenFromLocalPrefs();
                        if (_facebookAccessToken == null)
                        {
                            FB.LogOut();
                            SetState(FBState.Login);
                            return;
                        }
                    }
                    if (PhotonNetwork.connected)
                    {
                        PhotonManager.Instance.DisconnectFromPhoton();
                    }
                    PlayerPreferencesManager.Instance.SetPreferredLoginMode(GameConstants.LogInMode.Facebook);
                    PlayFabManager.Instance.ConnectUsingFacebook(_facebookAccessToken);
                    // From here on, any Init or Login detour resumes at GetData instead of
                    // repeating the PlayFab connection.
                    _finalState = FBState.GetData;
                    SetState(FBState.GetData);
                    break;
                case FBState.LinkPFWithFB:
                    // Linking needs an existing PlayFab session; without one the flow returns to
                    // Idle without calling either callback.
                    if (!PlayFabClientAPI.IsClientLoggedIn())
                    {
                        FSGDebug.LogFormat("Not already connected to Services. PF: {0} returning", PlayFabClientAPI.IsClientLoggedIn());
                        SetState(FBState.Idle);
                        return;

                    }
                    if (!FB.IsInitialized) { SetState(FBState.Init); return; }
                    if (!FB.IsLoggedIn) { SetState(FBState.Login); return; }
                    if (_facebookAccessToken == null)
                    {
                        FSGDebug.Log("Access token is null but logged in");
                        TryGetTokenFromLocalPrefs();
                        if (_facebookAccessToken == null)
                        {
                            FSGDebug.Log("Access token is still null from device");
                            FB.LogOut();
                            SetState(FBState.Login);
                            return;
                        }
                    }
 
                    // On success the profile data is fetched, the caller is notified, and Facebook
                    // becomes the preferred login. On failure the error is reported, but the
                    // profile data is still fetched.
                    PlayFabManager.Instance.LinkExsistingUserWithFacebook(() =>
                    {
                        _finalState = FBState.GetData;
                        SetState(FBState.GetData);
                        _onSuccess();
    
                        PlayerPreferencesManager.Instance.SetPreferredLoginMode(GameConstants.LogInMode.Facebook);
                    },(FSGErrorCode error)=>
                    {
                        _onFailed(error);
                        SetState(FBState.GetData);
                    });
                    break;
                default:
                    break;
            }
            // Set after the switch, so when a case calls SetState without returning, this
            // assignment replaces the State the inner call recorded.
            State = newState;
        }

    }
    #endregion
    #region login/logout
    /// <summary>
    /// Starts the Facebook-to-PlayFab connection flow. Only the failure callback is stored here.
    /// </summary>
    public void LoginToPFbWithFB(Action<FSGErrorCode> OnFailed)
    {
        if (State != FBState.Idle)
        {
            FSGDebug.LogFormat("FB Manager is busy. State {0}", State);
            return;
        }
        _onFailed = OnFailed;
        _finalState = FBState.ContinueConnectionFlow;
        SetState(FBState.ContinueConnectionFlow);
    }

    public void LinkPFWithFB(Action OnSuccess, Action<FSGErrorCode> OnFailed)
    {
        if (State != FBState.Idle)
        {
            FSGDebug.LogFormat("FB Manager is busy. State {0}", State);
            return;
        }
        _onSuccess = OnSuccess;
        _onFailed = OnFailed;
        _finalState = FBState.LinkPFWithFB;
        SetState(FBState.LinkPFWithFB);
    }

    /// <summary>
    /// Only the SDK session is ended; the stored token, _facebookAccessToken and State are left as
    /// they are.
    /// </summary>
    public void Logout()
    {
        FB.LogOut();
    }
    #endregion

    #region Callbacks

    private void OnFbInitialised()
    {
        Debug.LogFormat("FBLogin FB is init - Am I logged in? {0}", FB.IsLoggedIn);
        SetState(_finalState);
    }

    /// <summary>
    /// On success the token is saved to preferences, where TryGetTokenFromLocalPrefs can restore it
    /// later, and the flow resumes at _finalState. On failure the home screen shows the error,
    /// FB_FailedLogin is reported, and the flow goes to Idle.
    /// </summary>
    private void OnFacebookLoginCallback(ILoginResult result)
    {
        FSGDebug.LogFormat("Text: {0}. Error: {1}", result.ToString(), result.Error);
        if (FB.IsLoggedIn)
        {
            FSGDebug.LogFormat("Successfully authenticated to Facebook {0}", result.AccessToken.UserId);
            PlayerPreferencesManager.Instance.SetFBAccessToken(result.AccessToken);
            _facebookAccessToken = result.AccessToken;
            SetState(_finalState);
        }
        else
        {
            FSGDebug.Log("Authentication to Facebook failed - show login buttons.");
            UIManager.Instance.HomeScreenUIInstance.LoginInText.text = string.Format("Login failed. Error: {0}", FSG.Util.EnumHelpers.Description(FSGErrorCode.FB_FailedLogin));
            _onFailed(FSGErrorCode.FB_FailedLogin);
            SetState(FBState.Idle);
        }
    }

    /// <summary>
    /// A Graph error, or a session that ended meanwhile, reports a failure and sets Idle. Otherwise
    /// State stays as it is until GetProfilePic finishes.
    /// </summary>
    private void OnFacebookDataRecieved(IGraphResult result)
    {
        if (result.Error != null)
        {
            FSGDebug.LogErrorFormat("FBLogin Error Response:\n {0}.", result.Error);
            UIManager.Instance.HomeScreenUIInstance.LoginInText.text = string.Format("Failed getting player name. Error: {0}", FSG.Util.EnumHelpers.Description(FSGErrorCode.FB_FailedGettingFBData));
            _onFailed(FSGErrorCode.FB_FailedGettingFBData);
            State = FBState.Idle;
        }
        else if (!FB.IsLoggedIn)
        {
            FSGDebug.LogErrorFormat("Login cancelled by Player\n {0}", result.Error);
            UIManager.Instance.HomeScreenUIInstance.LoginInText.text = string.Format("Failed getting player name. Error: {0}", FSG.Util.EnumHelpers.Description(FSGErrorCode.FB_FailedGettingFacebookNameNotLoggedIn));
            _onFailed(FSGErrorCode.FB_FailedGettingFacebookNameNotLoggedIn);
            State = FBState.Idle;
        }
        else
        {
            // The reply is nested as first_name plus picture.data.url, which matches the fields
            // requested in GetData.
            IDictionary resultDict = Facebook.MiniJSON.Json.Deserialize(result.RawResult) as IDictionary;
            IDictionary pictureDataField = resultDict["picture"] as IDictionary;
            IDictionary dataField = pictureDataField["data"] as IDictionary;
            string profilePicURL = dataField["url"].ToString();
            Timing.RunCoroutine(GetProfilePic(profilePicURL));
            // The Facebook first name replaces the display name only while the player still has
            // the default name.
            if (ApplicationManager.Instance.IsDefaultName())
            {
                PlayFabManager.Instance.SetPlayerDisplayName(resultDict["first_name"].ToString());
            }
        }
    }

    IEnumerator<float> GetProfilePic(string profilePicURL)
    {
        var www = new WWW(profilePicURL);
        // Yields once per frame until the download completes.
        while (!www.isDone) { yield return 0; }
        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D texture = www.texture;
            // The rect covers the whole texture, for example Rect(0,0,200,200) for a 200×200
            // image, and the pivot is the centre.
            _profilePicture = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
            UIManager.Instance.HomeScreenUIInstance.UpdateProfilePicture(_profilePicture);
            State = FBState.Idle;
        }
        else
        {
            _onFailed(FSGErrorCode.FB_ProfilePictureFailed);
            State = FBState.Idle;
        }
    }
    #endregion


    #region PlayFab Login
    /// <summary>
    /// Rebuilds an AccessToken from the session JSON saved in preferences. The token is only
    /// accepted while its expiration is later than DateTime.Now; otherwise _facebookAccessToken is
    /// left unchanged.
    /// </summary>
    void TryGetTokenFromLocalPrefs()
    {
        FSGDebug.LogFormat("Stored Facebook session present: {0}", !string.IsNullOrEmpty(PlayerPreferencesManager.Instance.Prefs.Settings.FacebookSessionJson));
        if (!string.IsNullOrEmpty(PlayerPreferencesManager.Instance.Prefs.Settings.FacebookSessionJson))
        {
            var dataDictionary = PlayFab.Json.JsonWrapper.DeserializeObject<Dictionary<string, object>>(PlayerPreferencesManager.Instance.Prefs.Settings.FacebookSessionJson, new FSGSerializerStrategy());
            // walk the dictionary and populate our structure
            var tokenString = dataDictionary[LoginResult.AccessTokenKey] as string;
            // DateTime.Parse reads the stored timestamp using the current culture.
            var expiration = DateTime.Parse(dataDictionary[LoginResult.ExpirationTimestampKey] as string);
            var userId = dataDictionary[LoginResult.UserIdKey] as string;
            // The permissions value holds its own JSON array, so it is deserialized a second time
            // to get a string[].
            var permissions = PlayFab.Json.JsonWrapper.DeserializeObject<string[]>(dataDictionary[LoginResult.PermissionsKey].ToString(), new FSGSerializerStrategy());
            FSGDebug.LogFormat("Expiration token {0}, now {1}, {2}", expiration, DateTime.Now, expiration > DateTime.Now);
            if (expiration > DateTime.Now)
            {
                // The restored token's last-refresh time is set to now.
                _facebookAccessToken = new AccessToken(tokenString, userId, expiration, permissions, DateTime.Now);
            }
        }
    }
    #endregion
}
