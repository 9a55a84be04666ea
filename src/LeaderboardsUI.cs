/*
 * Shows leaderboards per track and car. Show opens on a track list whose buttons are built on the
 * first show, and ShowLeaderboard reads the car from the active toggle, switches to the display
 * panel and sends two leaderboard requests. The first fills rows from a pool that is reused
 * through each row's IsAvailable flag. The second fetches one entry for PlayerStaticEntry, which
 * is shown only when that position is not already in the list; the two callbacks check each
 * other's results, so they may complete in either order.
 */
using System.Collections.Generic;
using System.Linq;
using FSG.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LeaderboardsUI : UIScreen
{
    public Button CloseButtonMainScreen;
    public Button CloseButtonContentScreen;

    [HeaderAttribute("Track")]
    public GameObject ScrollViewContent;
    public GameObject TrackSelectionGameObject;
    public GameConstants.Tracks[] TracksWithLeaderboards;
    public LeaderboardTrackSelectionButton TrackItemButton;
    public ToggleGroup CarToggleGroup;

    [HeaderAttribute("Leaderboard Display")]
    public GameObject LeaderboardDisplayGameObject;
    public Text CarText;
    public Image TrackImage;
    public LeaderboardEntryUI LeaderboardEntryTemplate;
    public GameObject LeaderboardContent;
    public GameObject LoadingText;
    public GameObject NoLeaderboardText;
    public LeaderboardEntryUI PlayerStaticEntry;

    /// <summary>
    /// Two layouts for the scroll view, chosen by ShowPlayerStaticEntry: the retracted size (220
    /// high at y -10 by default) while PlayerStaticEntry is visible, and the extended size (250 at
    /// y -25) while it is hidden.
    /// </summary>
    public RectTransform LeaderboardScrollView;
    public float RetractedHeight = 220;
    public float RetractedYPosition = -10;

    public float ExtendedHeight = 250;
    public float ExtendedYPosition = -25;

    private static int LEADERBORD_ENTRIES_TO_SHOW = 25;

    // Private
    private bool _isInit;
    /// <summary>
    /// Pool of spawned rows; this class only adds to it and never destroys rows, and IsAvailable
    /// marks which rows may be filled again.
    /// </summary>
    private List<LeaderboardEntryUI> _entriesSpawned = new List<LeaderboardEntryUI>();

    //------------------------------------------------------------------------//

    #region unity callbacks

    private void Awake()
    {
        this.CheckReferenceSet(this.CloseButtonContentScreen);
        this.CheckReferenceSet(this.CloseButtonMainScreen);
        this.CheckReferenceSet(this.TrackSelectionGameObject);
        this.CheckReferenceSet(this.TrackItemButton);
        this.CheckReferenceSet(this.ScrollViewContent);
        this.CheckReferenceSet(this.CarToggleGroup);
        this.CheckReferenceSet(this.LeaderboardDisplayGameObject);
        this.CheckReferenceSet(this.CarText);
        this.CheckReferenceSet(this.TrackImage);
        this.CheckReferenceSet(this.LeaderboardEntryTemplate);
        this.CheckReferenceSet(this.LeaderboardContent);
        this.CheckReferenceSet(this.LoadingText);
        this.CheckReferenceSet(this.NoLeaderboardText);
        this.CheckReferenceSet(this.PlayerStaticEntry);
    }

    private void OnEnable()
    {
        this.CloseButtonContentScreen.onClick.AddListener(this.OnCloseButtonClick);
        this.CloseButtonMainScreen.onClick.AddListener(this.OnCloseButtonClick);
        this.MainBackgroundButton.onClick.AddListener(this.OnCloseButtonClick);
    }

    private void OnDisable()
    {
        this.CloseButtonContentScreen.onClick.RemoveListener(this.OnCloseButtonClick);
        this.CloseButtonMainScreen.onClick.RemoveListener(this.OnCloseButtonClick);
        this.MainBackgroundButton.onClick.RemoveListener(this.OnCloseButtonClick);
    }

    #endregion

    //------------------------------------------------------------------------//

    #region public functions

    public void Show(bool state)
    {
        // Repeated calls with the same state do nothing, so the panels are not reset.
        if (this.IsShowing == state)
        {
            return;
        }

        this.IsShowing = state;

        // _isInit keeps later shows from building the track buttons again.
        if (this.IsShowing && !this._isInit)
        {
            this.Init();
        }

        this.MainBackgroundButton.gameObject.SetActive(state);
        this.TrackSelectionGameObject.SetActive(this.IsShowing);
        this.LeaderboardDisplayGameObject.SetActive(false);
    }

    public void ShowTrackSelection()
    {
        this.TrackSelectionGameObject.SetActive(true);
        this.LeaderboardDisplayGameObject.SetActive(false);
    }

    /// <summary>
    /// Needs at least one active toggle in CarToggleGroup that carries a CarTag. The first active
    /// toggle's car and the given track key both requests and the analytics event.
    /// </summary>
    public void ShowLeaderboard(GameConstants.Tracks selectedTrack)
    {
        // get selected car type
        GameConstants.CarTypes selectedCar = this.CarToggleGroup.ActiveToggles().ToList()[0].GetComponent<CarTag>().Car;

        this.LoadingText.SetActive(true);
        this.NoLeaderboardText.SetActive(false);

        // The player row starts hidden with the scroll view extended; only the second callback can
        // show it again.
        this.ShowPlayerStaticEntry(false);
        // Makes all spawned entries as available again
        for (int i = 0; i < this._entriesSpawned.Count; i++)
        {
            // Every pooled row is released for reuse; the main callback marks the rows it fills as
            // taken again.
            this._entriesSpawned[i].IsAvailable = true;
        }

        // Displays regular entries
        FSGSingleton<LeaderboardManager>.Instance.GetLeaderboardsData(selectedCar,
                                                                      selectedTrack,
                                                                      result =>
        {
            // An empty result shows the no-leaderboard text; the loop below then fills nothing and
            // the loading text is hidden.
            if (result.Count == 0)
            {
                this.NoLeaderboardText.SetActive(true);
            }

            // Returns at least result.Count rows; row i is filled from result[i], and any extra
            // rows returned are left untouched.
            List<LeaderboardEntryUI> availableEntries = this.GetAvailableEntries(result.Count);

            for (int i = 0; i < result.Count; i++)
            {
                LeaderboardManager.LeaderboardBestLapTimeData data = result[i];

                // If the player callback arrived first and its position appears in this list, the
                // player row is hidden so the entry is not shown twice.
                if (this.PlayerStaticEntry.isActiveAndEnabled && data.Position == this.PlayerStaticEntry.Position)
                {
                    this.ShowPlayerStaticEntry(false);
                }

                // Marking the row taken lets the player callback see that this position is already
                // listed.
                availableEntries[i].IsAvailable = false;
                string playerName = data.PlayerName;
                if (string.IsNullOrEmpty(playerName))
                {
                    playerName = " - ";
                }
                availableEntries[i].Setup(data.Position, playerName, RaceHelpers.FormatTime(data.BestLapTime));
            }

            this.LoadingText.SetActive(false);
        },
                                                                      false,
                                                                      LEADERBORD_ENTRIES_TO_SHOW);

        // Display player static entry.
        FSGSingleton<LeaderboardManager>.Instance.GetLeaderboardsData(selectedCar,
                                                                      selectedTrack,
                                                                      result =>
        {
            // The player row is used only when this request returns exactly one entry; otherwise
            // it stays hidden.
            if (result.Count != 1)
            {
                return;
            }

            // If the main callback has already filled a taken row at this position, the player row
            // stays hidden. Together with the check in the main loop, this covers both orders of
            // arrival.
            bool isEntryAlreadyAntiLaggedLoaded = this._entriesSpawned.Exists(entry => !entry.IsAvailable && entry.Position == result[0].Position);
            if (isEntryAlreadyAntiLaggedLoaded)
            {
                return;
            }

            this.PlayerStaticEntry.Setup(result[0].Position, result[0].PlayerName, RaceHelpers.FormatTime(result[0].BestLapTime));
            this.ShowPlayerStaticEntry(true);
        },
                                                                      true,
                                                                      1);

        this.CarText.text = string.Format("{0}", selectedCar.Description());
        this.TrackImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForTrack(selectedTrack, UIManager.TrackIconType.Transparent);

        this.TrackSelectionGameObject.SetActive(false);
        this.LeaderboardDisplayGameObject.SetActive(true);

        FSGSingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.AccessLeaderboards, new Dictionary<string, object>
        {
            { AnalyticsConstants.SelectedCarType, selectedCar.Description() },
            { AnalyticsConstants.SelectedTrack, selectedTrack.Description() }
        });
    }

    #endregion

    //------------------------------------------------------------------------//

    #region private functions

    private void OnCloseButtonClick()
    {
        // Close from the track list goes to the home screen; from the leaderboard display it goes
        // back to the track list. The close sound plays in both cases.
        if (this.TrackSelectionGameObject.gameObject.activeInHierarchy)
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.HomeScreen);
        }
        else
        {
            this.ShowTrackSelection();
        }

        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
    }

    /// <summary>
    /// Resizes the scroll view vertically with its current anchors and moves only its anchored y,
    /// keeping x, then shows or hides PlayerStaticEntry.
    /// </summary>
    private void ShowPlayerStaticEntry(bool state)
    {
        if (state)
        {
            this.LeaderboardScrollView.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.RetractedHeight);

            Vector2 pos = this.LeaderboardScrollView.anchoredPosition;
            pos.y = this.RetractedYPosition;
            this.LeaderboardScrollView.anchoredPosition = pos;

            this.PlayerStaticEntry.gameObject.SetActive(true);
        }
        else
        {
            this.LeaderboardScrollView.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.ExtendedHeight);

            Vector2 pos = this.LeaderboardScrollView.anchoredPosition;
            pos.y = this.ExtendedYPosition;
            this.LeaderboardScrollView.anchoredPosition = pos;

            this.PlayerStaticEntry.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Spawns one selection button per entry of TracksWithLeaderboards under ScrollViewContent and
    /// sets it up with that track.
    /// </summary>
    private void Init()
    {
        for (int i = 0; i < this.TracksWithLeaderboards.Length; i++)
        {
            GameConstants.Tracks trackName = this.TracksWithLeaderboards[i];
            LeaderboardTrackSelectionButton item = Instantiate(this.TrackItemButton, this.ScrollViewContent.transform);
            item.SetUp(trackName);
        }

        this._isInit = true;
    }

    /// <summary>
    /// Collects the rows still marked available, in pool order. If there are too few, it
    /// instantiates the shortfall, marks the new rows available and adds them to the pool. For
    /// example, with 3 free rows and 5 needed it creates 2 and returns 5.
    /// </summary>
    private List<LeaderboardEntryUI> GetAvailableEntries(int amountNeeded)
    {
        List<LeaderboardEntryUI> availableEntries = new List<LeaderboardEntryUI>();
        // look for available entry
        for (int i = 0; i < this._entriesSpawned.Count; i++)
        {
            LeaderboardEntryUI entry = this._entriesSpawned[i];
            if (entry.IsAvailable)
            {
                availableEntries.Add(entry);
            }
        }

        if (amountNeeded > availableEntries.Count)
        {
            // The free count is read once because availableEntries grows inside the loop; using
            // its live Count would shorten the loop and create too few rows.
            int availableCount = availableEntries.Count;
            // build new entries that is missing
            for (int i = 0; i < amountNeeded - availableCount; i++)
            {
                LeaderboardEntryUI item = Instantiate(this.LeaderboardEntryTemplate, this.LeaderboardContent.transform);
                item.IsAvailable = true;

                this._entriesSpawned.Add(item);
                availableEntries.Add(item);
            }
        }

        return availableEntries;
    }

    #endregion
}
