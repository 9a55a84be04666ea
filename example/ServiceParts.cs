using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefab layout of the customer-support panel and the debug overlay: which part sits inside
/// which panel, the dropdown choices and the panels' fixed labels.
/// </summary>
public static class ServiceParts
{
    public static void Register()
    {
        Inspector.Add<AppSettingsUI>(s =>
        {
            // The backdrop holds the form, the result panels and its close button; the form holds its fields.
            Into(s.CustomerSupportSendLogsScreen, s.CustomerSupportReasonDropdown, s.CustomerSupportFeatureDropdown, s.CustomerSupportEmailField,
                s.CustomerSupportCommentsField, s.CustomerSupportSubmitButton, s.CustomerSupportQuitButton, s.SendingLogsText);
            Into(s.CustomerSupportOnSuccessBackground, s.SuccessSendCloseButton, Label("SuccessText", "Thank you! Your logs were sent to our support team."));
            Into(s.CustomerSupportOnErrorBackground, s.FailedSendCloseButton, Label("ErrorText", "Sending failed. Please try again later."));
            Into(s.CustomerSupportBackgroundScreen, s.CustomerSupportSendLogsScreen.transform, s.CustomerSupportOnSuccessBackground.transform,
                s.CustomerSupportOnErrorBackground.transform, s.CloseCSBackgroundButton);
            s.SendingLogsText.text = "Sending...";
            s.CustomerSupportReasonDropdown.options = new[] { "Bug", "Question", "Feedback" }.Select(o => new Dropdown.OptionData(o)).ToList();
            s.CustomerSupportFeatureDropdown.options = new[] { "Career", "Single Player", "Hot Laps", "Multiplayer", "Other" }.Select(o => new Dropdown.OptionData(o)).ToList();
        });
        // The overlay (the blocker) holds the status text, its close button and the tools.
        Inspector.Add<DebugUIManager>(d => Into(d.DebugUI_Blocker, d.DebugUI_Close, d.PhotonDebugText, d.DeletePlayerDataButotn, d.SendLogsButton,
            d.PlayerPrefsLoad, d.PlayerPrefsSave, d.PlayerStatsLoad, d.PlayerStatsSave, d.Add100ExpButton, d.AddMinutesPlayedButton, d.StoreRatingButton));
    }

    static void Into(GameObject panel, params Component[] parts)
    {
        foreach (var part in parts) part.transform.SetParent(panel.transform);
    }

    static Text Label(string name, string text)
    {
        var label = new GameObject(name).AddComponent<Text>();
        label.text = text;
        return label;
    }
}
