/*
 * Shows a version error screen: Show toggles the background button and plays an error sound, and
 * the download button opens a store page.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// simple version error ui
/// </summary>
public class VersionErrorUI : UIScreen
{
    public Button DownloadButton = null;

    void Awake()
    {
        this.CheckReferenceSet(DownloadButton);

        DownloadButton.onClick.AddListener(OnDownloadClicked);
    }

    public void Show( bool state )
    {
        // Repeat calls with the same state do nothing, so the error sound plays once per show.
        if (IsShowing == state)
            return;

        IsShowing = state;

        MainBackgroundButton.gameObject.SetActive(state);

        if (state)
            AudioManager.Instance.PlaySound(SoundNames.error);
    }

    private void OnDownloadClicked()
    {
        AudioManager.Instance.PlaySound(SoundNames.click);
        Application.OpenURL("market://details?id=com.example.racinggame");
    }
}
