using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Frame around the multiplayer screens; its top title image shows which multiplayer screen is
/// current. Each multiplayer screen sets its own title sprite when shown.
/// </summary>
public class MultiplayerUI : UIScreen
{
    public Image TopTitleImage;

    [Header("Title Sprites")]
    public Sprite TitleLobbySprite;
    public Sprite TitleCreateRaceSprite;
    public Sprite TitleFiltersSprite;
    public Sprite TitleWaitingRoomSprite;

    void Awake()
    {
        this.CheckReferenceSet(TopTitleImage);
        this.CheckReferenceSet(TitleLobbySprite);
        this.CheckReferenceSet(TitleCreateRaceSprite);
        this.CheckReferenceSet(TitleFiltersSprite);
        this.CheckReferenceSet(TitleWaitingRoomSprite);
    }

    public void Show(bool state)
    {
        if (IsShowing == state)
        {
            return;
        }

        IsShowing = state;
        MainBackgroundButton.gameObject.SetActive(state);
    }
}
