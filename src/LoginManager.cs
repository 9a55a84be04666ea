/*
 * Logs the player in each time the internet reachability verifier reports a verified connection,
 * using the login method saved in player settings. Guest, GameCenter and Facebook logins go
 * through the PlayFab and Facebook managers, and a Facebook error falls back to guest login unless
 * it is a no-internet error.
 */
using UnityEngine;
using FSG.Log;
using FSG.Util;


public class LoginManager : FSGSingleton<LoginManager> {


    void Start()
    {
        // Subscribes in Start, so any status change after this point, including later
        // reconnections, triggers a new login.
        InternetReachabilityVerifier.Instance.statusChangedDelegate += OnIRVStatusChange;
    }

    void OnIRVStatusChange(InternetReachabilityVerifier.Status newStatus)
    {
        if (newStatus == InternetReachabilityVerifier.Status.NetVerified)
        {
            LoginWithPreferedMethod();
        }
    }


    public void LoginWithPreferedMethod()
    {
        FSGDebug.LogFormat("Logging in with {0}.", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LoginPreference);
        switch (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LoginPreference)
        {
            // No saved preference is treated the same as Guest.
            case GameConstants.LogInMode.None:
                FSGSingleton<PlayFabManager>.Instance.LoginAsGuest();
                break;

            case GameConstants.LogInMode.GameCenter:
                FSGSingleton<PlayFabManager>.Instance.LoginWithGameCenter();
                break;

            case GameConstants.LogInMode.Guest:
                FSGSingleton<PlayFabManager>.Instance.LoginAsGuest();
                break;

            case GameConstants.LogInMode.Facebook:
                // The callback logs the error's description; on a no-internet error it stops,
                // because the next NetVerified status will retry, and any other error falls back
                // to guest login.
                FSGSingleton<FacebookManager>.Instance.LoginToPFbWithFB((error) =>
                    {
                        FSGDebug.LogFormat("Error : {0}", error.Description());
                        if (error == FSGErrorCode.IRV_NoInternet)
                        {
                            return;
                        }
                        else
                        {
                            FSGSingleton<PlayFabManager>.Instance.LoginAsGuest();
                        }
                    });
                break;
            default:
                FSGDebug.LogWarningFormat("Login Preference {0} is not supported yet.", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LoginPreference);
                break;
        }
    }

}
