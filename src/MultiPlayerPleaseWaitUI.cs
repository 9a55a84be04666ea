using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown while a room is being created or joined. PhotonManager leaves it for the lobby or the
/// create screen on failure; the waiting room replaces it once the room is joined.
/// </summary>
public class MultiPlayerPleaseWaitUI : UIScreen
{
    public Text PleaseWaitText;

    private const string PLEASE_WAIT_TEXT = "Please wait";

    void Awake()
    {
        this.CheckReferenceSet(PleaseWaitText);
    }

    void Update()
    {
        if (IsShowing)
        {
            PleaseWaitText.text = PLEASE_WAIT_TEXT + FSGSingleton<ApplicationManager>.Instance.GetEllipse();
        }
    }

    public void Show(bool state)
    {
        if (IsShowing == state)
        {
            return;
        }

        IsShowing = state;
        MainBackgroundButton.gameObject.SetActive(state);
        PleaseWaitText.text = PLEASE_WAIT_TEXT;
    }
}
