using System.Collections.Generic;
using FSG.Log;
using FSG.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Prompt shown when a Facebook account is already linked to another PlayFab account. It offers to
/// force the link or to sign in to the old account.
/// </summary>
public class LinkErrorUI : UIScreen
{
    public Button ForceLinkButton;
    public Button LoginWithOldAccountButton;

    private void Awake()
    {
        this.CheckReferenceSet(this.LoginWithOldAccountButton);
        this.CheckReferenceSet(this.ForceLinkButton);

        this.ForceLinkButton.onClick.AddListener(this.OnForceLinkClicked);
        this.LoginWithOldAccountButton.onClick.AddListener(this.LoginWithOldFacebookAccount);
    }

    public void Show(bool state)
    {
        if (this.IsShowing == state)
        {
            return;
        }

        this.IsShowing = state;

        this.MainBackgroundButton.gameObject.SetActive(state);
    }

    private void OnForceLinkClicked()
    {
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnLinkFacebook, new Dictionary<string, object>
        {
            { AnalyticsConstants.State, AnalyticsConstants.FacebookLinkAnalyticsStates.ForceLink.ToString() }
        });

        FSGSingleton<PlayFabManager>.Instance.ForceLinkWithFacebook(() =>
        {
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.success);
        });

        // The screen switches right away. The force link finishes later, and only its success
        // plays a sound.
        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.HomeScreen);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
    }

    private void LoginWithOldFacebookAccount()
    {
        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.OnLinkFacebook, new Dictionary<string, object>
        {
            { AnalyticsConstants.State, AnalyticsConstants.FacebookLinkAnalyticsStates.LoginPreviousAccount.ToString() }
        });

        // Local statistics are reset before the old account loads, so the current guest's stats do
        // not carry over. They are kept to be put back if the player stays on this account.
        PlayerStatistics currentStatistics = FSGSingleton<PlayerStatisticsManager>.Instance.Statistics;
        FSGSingleton<PlayerStatisticsManager>.Instance.Statistics = new PlayerStatistics();

        FSGSingleton<FacebookManager>.Instance.LoginToPFbWithFB(error =>
        {
            FSGDebug.LogFormat("Error : {0}", error.Description());

            // With no internet the player stays as they are, with their statistics. For any other
            // error login falls back to a guest account.
            if (error == FSGErrorCode.IRV_NoInternet)
            {
                FSGSingleton<PlayerStatisticsManager>.Instance.Statistics = currentStatistics;
                return;
            }

            FSGSingleton<PlayFabManager>.Instance.LoginAsGuest();
        });

        FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.HomeScreen);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
    }
}
