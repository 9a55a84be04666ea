/*
 * Draws one multiplayer result row. SetValues picks the local-player style or the default style by
 * comparing the row's name with the player name in preferences, using the colors and sprites of
 * the EndOfGameUI instance held by UIManager. SetElementValues then writes the background, name,
 * lap time, opacity and position. RefreshStateIcon chooses the status icon by looking the name up
 * among the current Photon players.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

public class MultiPlayerResultElement : MonoBehaviour
{
    public Image BgImage;
    public Image StatusIcon;
    public Text DriverNameText;
    /// <summary>
    /// Stored before RefreshStateIcon runs, because that method builds the row label from it.
    /// </summary>
    public string DriverName { get; private set; }

    public Text BestLapTimeText;
    public Text FinishPositionText;

    public Outline DriverNameTextOutline;
    public CanvasGroup CanvasGroupInstance;

    /// <summary>
    /// InRace rows are drawn at half opacity with an "in race" label and no icon. DidNotFinish rows
    /// show "DNF" in place of a position. Finished and FinishedButLeft rows are drawn the same way
    /// in this class.
    /// </summary>
    public enum CurrentPlayerStatus
    {
        InRace = 0,
        Finished = 1,
        DidNotFinish = 2,
        FinishedButLeft = 3
    };

    public Sprite IdleIcon;
    public Sprite RestartingIcon;
    public Sprite DisconnectedIcon;

    void Awake()
    {
        this.CheckReferenceSet(BgImage);
        this.CheckReferenceSet(StatusIcon);
        this.CheckReferenceSet(DriverNameText);
        this.CheckReferenceSet(BestLapTimeText);
        this.CheckReferenceSet(FinishPositionText);
        this.CheckReferenceSet(CanvasGroupInstance);
        this.CheckReferenceSet(DriverNameTextOutline);
    }

    public void SetValues(int currentPosition, string playerName,
        MPEndOfRacePlayerStatus currentPlayerStatus)
    {
        // The local row is found by name alone, so any other row with the same nickname would get
        // the local style too.
        bool currentPlayerIsLocal = playerName == FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;

        Color driverNameColor = currentPlayerIsLocal ?
            FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.MPPlayerNameColor :
            FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.MPDefaultNameColor;

        Sprite bgSprite = currentPlayerIsLocal ? FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.MPPlayerRaceResultBg :
                    FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.MPDefaultRaceResultBg;

        Color driverNameOutlineColor = currentPlayerIsLocal ? FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.MPPlayerNameOutlineColor :
                    FSGSingleton<UIManager>.Instance.EndOfGameUIInstance.MPDefaultNameOutlineColor;

            SetElementValues(currentPosition, bgSprite, driverNameColor, driverNameOutlineColor,
            playerName, currentPlayerStatus);
    }

    void SetElementValues(int position, Sprite sprite, Color driverNameColor, Color driverOutlineColor,
        string driverName, MPEndOfRacePlayerStatus currentPlayerStatus)
    {
        BgImage.sprite = sprite;

        DriverName = driverName;

        DriverNameText.color = driverNameColor;

        // A time is shown only when it is above zero; zero or a negative value shows " - ".
        if (currentPlayerStatus.FastestLapTime > 0f)
        {
            BestLapTimeText.text = RaceHelpers.FormatTime(currentPlayerStatus.FastestLapTime);
        }
        else
        {
            BestLapTimeText.text = " - ";
        }

        CanvasGroupInstance.alpha = currentPlayerStatus.CurrentPlayerStatus == CurrentPlayerStatus.InRace ?
            0.5f : 1f;

        if (currentPlayerStatus.CurrentPlayerStatus == CurrentPlayerStatus.DidNotFinish)
        {
            FinishPositionText.text = "DNF";
        }
        else
        {
            FinishPositionText.text = position.ToString();
        }

        DriverNameTextOutline.effectColor = driverOutlineColor;

        RefreshStateIcon(currentPlayerStatus.CurrentPlayerStatus);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// For a row that is not racing, the icon is chosen like this: a player still in the room with
    /// "WTR" set to true gets the restarting icon. A player still in the room without it gets the
    /// idle icon. A name not found in the room gets the disconnected icon, as happens for a
    /// finished player who has left.
    /// </summary>
    void RefreshStateIcon(CurrentPlayerStatus currentPlayerStatus)
    {
        if (currentPlayerStatus == CurrentPlayerStatus.InRace)
        {
            DriverNameText.text = string.Format("{0} in race{1}", DriverName,
                FSGSingleton<ApplicationManager>.Instance.GetEllipse());

            StatusIcon.enabled = false;
        }
        else
        {
            DriverNameText.text = DriverName;

            foreach (var player in PhotonNetwork.playerList)
            {
                // The label text is compared here, and just above it was set to DriverName.
                if (player.NickName == DriverNameText.text)
                {
                    // The "WTR" property must exist and must hold a bool value of true.
                    if (player.AllProperties.ContainsKey("WTR")
                        && ((bool)player.AllProperties["WTR"])
                        )
                    {
                        StatusIcon.sprite = RestartingIcon;
                        StatusIcon.enabled = true;
                        return;
                    }
                    else
                    {
                        StatusIcon.sprite = IdleIcon;
                        StatusIcon.enabled = true;
                        return;
                    }
                }
            }

            StatusIcon.sprite = DisconnectedIcon;
            StatusIcon.enabled = true;
        }
    }
}
