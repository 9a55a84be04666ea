using UnityEngine;

/// <summary>
/// Lobby filters for car, track and private races. The filter rows load their saved state each
/// time the screen opens; the lobby reads the same preferences when it lists rooms.
/// </summary>
public class MultiPlayerFiltersUI : UIScreen
{
    public void Show(bool state)
    {
        if (IsShowing == state)
        {
            return;
        }

        IsShowing = state;
        MainBackgroundButton.gameObject.SetActive(state);

        if (state)
        {
            MultiplayerUI frame = FSGSingleton<UIManager>.Instance.MultiplayerUIInstance;
            frame.TopTitleImage.sprite = frame.TitleFiltersSprite;

            // Rows are looked up on show, inactive ones included, so rows added later are found.
            foreach (FilterElementHandler filter in GetComponentsInChildren<FilterElementHandler>(true))
            {
                filter.Init();
            }
        }
    }
}
