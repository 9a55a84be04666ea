/*
 * Drives the career screen shown between races. Show toggles visibility: on show it stops earlier
 * routines, caches the ranking row slots once, and starts AnimateCareerResults. That routine waits
 * for stage data, then picks a branch by career status and chains UpdateCareerRankingPoints,
 * SortCareerRankings and, in races, BlendFlagAndTrackImages, with waits sized from the driver
 * count. The four coroutine handles are kept so KillAnimationRoutines can stop every routine
 * before a refresh or on hide. SetFocus makes this screen the active input handler, and button
 * listeners are attached in OnEnable and removed in OnDisable.
 */
using System.Collections.Generic;
using System.Linq;
using TORBENIA.Log;
using TORBENIA.Util;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

public class CareerUI : UIScreen,
    InputManager.IInputHandler
{
    #region Fields
    
    // General Controls related
    bool _isOnFocus;
    /// <summary>
    /// Backing field for CurrentlySelectedObject; assign through the property so keyboard selection
    /// is applied too.
    /// </summary>
    private Button _currentlySelectedObject;
    
    // Career Rankings
    private List<Vector2> _rankingPositions;
    /// <summary>
    /// Handles for the four running routines. KillAnimationRoutines stops them so two refreshes
    /// never drive the same rows, flags or dots at once.
    /// </summary>
    private CoroutineHandle _blendFlagImagesCoroutine;
    /// <summary>
    /// Per-row step delay. Each ranking phase in AnimateCareerResults waits (count + 1) * 0.5 s, so
    /// 8 drivers means 4.5 s per phase.
    /// </summary>
    private const float TIME_BETWEEN_RANKING_RESULTS = 0.5f;
    /// <summary>
    /// Delay before the menu is restored and the race is exited, used only when results are
    /// animated.
    /// </summary>
    private const float TIME_BEFORE_SHOWING_RESULTS = 3f;
    private CoroutineHandle _animateCareerResultsRoutine;
    private CoroutineHandle _updateCareerRankingsCoroutine;
    private CoroutineHandle _sortCareerRankingsCoroutine;
    
    #endregion

    #region Inspector variables

    public Text RaceNameText;
    public Text RaceStatusText;
    public GameObject TopAreaGo;
    public Image RaceTrackImage;
    public Image DotsFillImage;
    public Mask CareerRankingsMask;
    public Button NextCareerRaceButton;
    public Text TimesCompletedCareerText;
    /// <summary>
    /// Ranking rows. The text each row shows as a driver name is used as the key into the score
    /// dictionaries. The player row uses CareerModeManager.PlayerTag in their place.
    /// </summary>
    public CareerRankingUIElement[] CareerPositionElements;
    public VerticalLayoutGroup CareerRankingsVerticalLayoutGroup;
    
    [Header("No Career Data")]
    public Image TimerBgImage;
    public Image TimerFgImage;
    
    [Header("Career Series")]
    public GameObject FireworksParentGo;
    public CanvasGroup USAFlagCanvasGroup;
    public CanvasGroup AustraliaFlagCanvasGroup;
    public CanvasGroup RaceTrackImageCanvasGroup;
    public Button CompletedCareerCloseButton;
    public GameObject CompletedCareerSeriesGo; // when the career has been completed we'll disable the buttons on the screen. 
    
    [Header("Career Trackers")]
    public CareerMapRaceElement[] CareerMapRaceElements;
    
    #endregion

    #region Properties

    /// <summary>
    /// The setter calls Select only when keyboard controls are on; otherwise it just stores the
    /// button. In this class it is only ever given NextCareerRaceButton.
    /// </summary>
    Button CurrentlySelectedObject
    {
        set
        {
            _currentlySelectedObject = value;
            if (TORBENIASingleton<InputManager>.Instance.KeyboardControls)
            {
                TORBENIADebug.Log("Keyboard Controls are On so we show select");
                _currentlySelectedObject.Select();
            }
            
        }
        get { return _currentlySelectedObject; }
    }
    #endregion

    #region Unity Methods

    /// <summary>
    /// Validates inspector references in Awake, so an unset one is reported before Start, OnEnable
    /// or any coroutine uses it.
    /// </summary>
    private void Awake()
    {
        this.CheckReferenceSet(TimerBgImage);
        this.CheckReferenceSet(TimerFgImage);
        
        this.CheckReferenceSet(RaceNameText);
        this.CheckReferenceSet(RaceTrackImage);
        this.CheckReferenceSet(DotsFillImage);
        this.CheckReferenceSet(FireworksParentGo);
        this.CheckReferenceSet(CareerRankingsMask);
        this.CheckReferenceSet(NextCareerRaceButton);
        this.CheckReferenceSet(TimesCompletedCareerText);
        this.CheckArrayReferenceSet(CareerPositionElements);
        this.CheckReferenceSet(CareerRankingsVerticalLayoutGroup);
        this.CheckReferenceSet(CompletedCareerSeriesGo);
        this.CheckReferenceSet(CompletedCareerCloseButton);

        this.CheckArrayReferenceSet(CareerMapRaceElements);
    }
    #endregion

    private void Start()
    {
        // Places the screen under the main background button. The fireworks are moved under the
        // career manager's parent, so their placement no longer follows this screen's transform.
        transform.SetParent(TORBENIASingleton<UIManager>.Instance.ScrollableMainMenuInstance.MainBackgroundButton.transform);
        FireworksParentGo.transform.SetParent(CareerModeManager.Instance.transform.parent);
    }
    
    private void OnEnable()
    {
        // Paired with OnDisable so repeated enable and disable cycles never stack duplicate click
        // listeners.
        NextCareerRaceButton.onClick.AddListener(StartNextRace);
        CompletedCareerCloseButton.onClick.AddListener(OnCompletedCareerCloseButtonClick);
    }

    private void OnDisable()
    {
        NextCareerRaceButton.onClick.RemoveListener(StartNextRace);
        CompletedCareerCloseButton.onClick.RemoveListener(OnCompletedCareerCloseButtonClick);
    }

    #region Custom Methods
    
    /// <summary>
    /// Calling with the current state is a no-op. With animateResults the screen is treated as the
    /// end of a race: vehicle sounds fade and an end-of-race analytics event is sent before the
    /// visuals refresh.
    /// </summary>
    public void Show(bool state, bool animateResults)
    {
        // we don't do it if we are trying to re-enable the same state
        if (IsShowing == state) 
            return;
        
        IsShowing = state;
        
        if (IsShowing)
        {
            if (animateResults)
            {
                TORBENIASingleton<AudioManager>.Instance.FadeVehicleSounds(true);
                TORBENIASingleton<AnalyticsManager>.Instance.SendEndOfRaceEvent();
            }
            
            RefreshVisuals(animateResults);
        }
        else
        {
            // Hiding drops focus and stops all routines before the celebration objects are turned
            // off, so a running routine cannot turn them back on.
            SetFocus(false);
            KillAnimationRoutines();
            
            FireworksParentGo.SetActive(false);
            CompletedCareerSeriesGo.gameObject.SetActive(false);
            // Resets a finished series or game-over status to InRaces, but a fully completed
            // career keeps its status.
            if(CareerModeManager.Instance.CurrentCareerStatus != CareerModeManager.CareerStatus.CompletedFullCareer)
                CareerModeManager.Instance.CurrentCareerStatus = CareerModeManager.CareerStatus.InRaces;
        }
    }
    
    /// <summary>
    /// Gaining focus routes input here and selects the next race button. Losing focus clears the
    /// EventSystem selection without changing the handler.
    /// </summary>
    public void SetFocus(bool state)
    {
        if (state)
        {
            TORBENIASingleton<InputManager>.Instance.CurrentActiveInputHandler = this;
            CurrentlySelectedObject = NextCareerRaceButton;
        }
        else
        {
            // when we don't have focus we disable the current object.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
        
    }

    public void OnInputCommand(InputManager.Command command)
    {
        if (!TORBENIASingleton<InputManager>.Instance.KeyboardControls)
            return;
    }

    /// <summary>
    /// Returns null when nothing has been selected yet.
    /// </summary>
    public GameObject GetSelectedGameObject()
    {
        return CurrentlySelectedObject == null ? null : CurrentlySelectedObject.gameObject;
    }
    
    #endregion

    /// <summary>
    /// Stops any earlier run first, because the routines share the same rows, mask and layout
    /// group. Slot positions are cached once, from wherever the rows sit on the first refresh.
    /// </summary>
    void RefreshVisuals(bool animateResults)
    {
        KillAnimationRoutines();

        if (_rankingPositions == null)
            CacheRankingPositions();
        
        _animateCareerResultsRoutine = Timing.RunCoroutine(AnimateCareerResults(animateResults));
    }

    /// <summary>
    /// Needs CareerStagesDataInstance. It polls until that data exists and then reads the stage for
    /// the player's SeriesId. Each status branch launches the child routines and waits itself
    /// instead of awaiting them, so the waits set the pacing.
    /// </summary>
    IEnumerator<float> AnimateCareerResults(bool animateResults)
    {
        if (animateResults)
        {
            // After 3 s the parallax and main menu screens are shown and the race is exited. This
            // happens only on the animated path.
            yield return Timing.WaitForSeconds(TIME_BEFORE_SHOWING_RESULTS);
            TORBENIASingleton<UIManager>.Instance.ParallaxUIInstance.Show(true);
            TORBENIASingleton<UIManager>.Instance.ScrollableMainMenuInstance.Show(true);
            TORBENIASingleton<ApplicationManager>.Instance.ExitRace(false,false,false);
        }
        TopAreaGo.SetActive(false);
        NextCareerRaceButton.gameObject.SetActive(false);

        // Spinner loop: while data is missing it ticks every 0.1 s and turns the timer by -2
        // degrees, about 20 degrees per second.
        while (CareerModeManager.Instance.CareerStagesDataInstance == null)
        {
            TimerBgImage.gameObject.SetActive(true);
            TimerFgImage.transform.Rotate(Vector3.forward, -2f);
            yield return Timing.WaitForSeconds(0.1f);
        }
        
        TimerBgImage.gameObject.SetActive(false);

        CareerStageData currentStageData =
            CareerModeManager.Instance.CareerStagesDataInstance[
                CareerModeManager.Instance.PlayerCareerStatusDataInstance.SeriesId];
        
        // Picks the singular only for exactly 1. For example, 0 gives "Career completed 0 times."
        // and 1 gives "Career completed 1 time.".
        TimesCompletedCareerText.text = string.Format(
            "Career completed {0} {1}.",
            CareerModeManager.Instance.TimesCompletedCareerMode,
            CareerModeManager.Instance.TimesCompletedCareerMode == 1 ? "time" : "times");
        
        
        // we animate the derby UI to update the race results
        float waitTimeBetweenAnimations = animateResults ? 1f : 0f;
        
        
        // Give everything time to be properly set.
        yield return Timing.WaitForSeconds(waitTimeBetweenAnimations);
        
        // we update the positions with the new ones.
        if (CareerModeManager.Instance.CurrentCareerStatus == CareerModeManager.CareerStatus.InRaces)
        {
            // In-race order is points, then sort, then flag and track blend. Each step's wait
            // comes from the dictionary count, not the row count, and is 0 when not animating.
            _updateCareerRankingsCoroutine = Timing.RunCoroutine(
                UpdateCareerRankingPoints(currentStageData.CareerSeriesDriversAndScore, animateResults));
            yield return Timing.WaitForSeconds(animateResults?
                (currentStageData.CareerSeriesDriversAndScore.Count + 1) * TIME_BETWEEN_RANKING_RESULTS : 0f);
            
            _sortCareerRankingsCoroutine = Timing.RunCoroutine(
                SortCareerRankings(currentStageData.CareerSeriesDriversAndScore, animateResults));

            yield return Timing.WaitForSeconds(animateResults?
                (currentStageData.CareerSeriesDriversAndScore.Count + 1) * TIME_BETWEEN_RANKING_RESULTS : 0f);
            
            _blendFlagImagesCoroutine = Timing.RunCoroutine(
                BlendFlagAndTrackImages(currentStageData, animateResults));
            
            yield return Timing.WaitForSeconds(TIME_BETWEEN_RANKING_RESULTS);
            
            yield return Timing.WaitForSeconds(waitTimeBetweenAnimations);
            
            // Finally time to show the race button again.
            NextCareerRaceButton.gameObject.SetActive(true);
            
            yield return Timing.WaitForSeconds(waitTimeBetweenAnimations);
            // Once the race button is back, the career screen is asked for through UIManager.
            TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.CareerScreen);
        }
        else if (CareerModeManager.Instance.CurrentCareerStatus == CareerModeManager.CareerStatus.CompletedFullCareer)
        {
            // we animate points
            if (animateResults)
            {
                // Celebration path, only when animating: points, sort, then fireworks and the
                // completed panel. The close button stays hidden for 3 s so it cannot be dismissed
                // at once.
                _updateCareerRankingsCoroutine = Timing.RunCoroutine(
                    UpdateCareerRankingPoints(currentStageData.CareerSeriesDriversAndScore, animateResults));
                yield return Timing.WaitForSeconds(animateResults?
                    (currentStageData.CareerSeriesDriversAndScore.Count + 1) * TIME_BETWEEN_RANKING_RESULTS : 0f);
            
                _sortCareerRankingsCoroutine = Timing.RunCoroutine(
                    SortCareerRankings(currentStageData.CareerSeriesDriversAndScore, animateResults));

                yield return Timing.WaitForSeconds(animateResults?
                    (currentStageData.CareerSeriesDriversAndScore.Count + 1) * TIME_BETWEEN_RANKING_RESULTS : 0f);

                FireworksParentGo.gameObject.SetActive(true);
                CompletedCareerSeriesGo.gameObject.SetActive(true);
                CompletedCareerCloseButton.gameObject.SetActive(false);

                yield return Timing.WaitForSeconds(3f);
                CompletedCareerCloseButton.gameObject.SetActive(true);
            }
            // The end state is shown on both paths: map trackers off, top area on, race button
            // hidden, completed text set.
            DisableTrackMapElements();
            
            TopAreaGo.gameObject.SetActive(true);
            NextCareerRaceButton.gameObject.SetActive(false);
            RaceStatusText.text = "You've completed career mode!";

            // With animateResults false UpdateCareerRankingPoints does nothing, so the rows are
            // laid out by the non-animated SortCareerRankings that follows.
            _updateCareerRankingsCoroutine = Timing.RunCoroutine(UpdateCareerRankingPoints(currentStageData.CareerSeriesDriversAndScore, false));
            yield return Timing.WaitForSeconds(animateResults?
                (currentStageData.CareerSeriesDriversAndScore.Count + 1) * TIME_BETWEEN_RANKING_RESULTS : 0f);
            
            // we sort 
            _sortCareerRankingsCoroutine = Timing.RunCoroutine(
                SortCareerRankings(currentStageData.CareerSeriesDriversAndScore, false));

        }
        else // is gameover
        {
            // Any other status uses CachedSeriesData instead of the current stage's scores.
            _updateCareerRankingsCoroutine = Timing.RunCoroutine(UpdateCareerRankingPoints(CareerModeManager.Instance.CachedSeriesData, animateResults));
            yield return Timing.WaitForSeconds(animateResults? 
                (CareerModeManager.Instance.CachedSeriesData.Count + 1) * TIME_BETWEEN_RANKING_RESULTS : 0f);
            
            
            _sortCareerRankingsCoroutine = Timing.RunCoroutine(
                SortCareerRankings(CareerModeManager.Instance.CachedSeriesData, animateResults));
            
            yield return Timing.WaitForSeconds(animateResults? 
                (CareerModeManager.Instance.CachedSeriesData.Count + 1) * TIME_BETWEEN_RANKING_RESULTS : 0f);

            // A failed series opens the warning screen. Any other status reaching here gets the
            // same fireworks and delayed close button as a completed career.
            if (CareerModeManager.Instance.CurrentCareerStatus == CareerModeManager.CareerStatus.FailedSeries)
            {
                yield return Timing.WaitForSeconds(waitTimeBetweenAnimations);
                TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.FailedCareerSeriesWarningScreen);
            }
            else
            {
                yield return Timing.WaitForSeconds(waitTimeBetweenAnimations);
                
                FireworksParentGo.gameObject.SetActive(true);
                CompletedCareerSeriesGo.gameObject.SetActive(true);
                CompletedCareerCloseButton.gameObject.SetActive(false);
                
                yield return Timing.WaitForSeconds(3f);
                CompletedCareerCloseButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Only animates. Each active row looks up its new total by the name it shows, with the player
    /// row mapped to PlayerTag. A name missing from the dictionary makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    IEnumerator<float> UpdateCareerRankingPoints(Dictionary<string, int> currentStageResults, bool animateResults)
    {
        if (animateResults)
        {
            string myPlayerName = TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;
            for (int i = 0; i < CareerPositionElements.Length; i++)
            {
                CareerRankingUIElement currentPositionElement = CareerPositionElements[i];
                if (currentPositionElement.gameObject.activeSelf)
                {
                    string driverName = currentPositionElement.DriverNameText.text;
                    bool isPlayer = string.Equals(driverName, myPlayerName);

                    if(isPlayer)
                        currentPositionElement.AnimatePoints(currentStageResults[CareerModeManager.PlayerTag]);
                    else
                        currentPositionElement.AnimatePoints(currentStageResults[driverName]);
                }
                
                // The step wait runs for every row, inactive ones too, so this routine lasts
                // Length * 0.5 s.
                yield return Timing.WaitForSeconds(TIME_BETWEEN_RANKING_RESULTS);
            }
        }
    }
    
    /// <summary>
    /// The ordering is a deferred LINQ query, so each ElementAt call enumerates and sorts again.
    /// OrderByDescending is stable, so tied scores keep the dictionary's enumeration order.
    /// </summary>
    IEnumerator<float> SortCareerRankings(Dictionary<string, int> currentStageResults, bool animateResults)
    {
        // Sort positions
        var sortedRanking = currentStageResults.OrderByDescending(entry => entry.Value); // Descending is what works for us.
        
        // Animated path: with the mask and layout off, rows can be moved by hand and drawn outside
        // the list while they travel.
        if (animateResults)
        {
            // we disable the rankings mask so we can animate things
            CareerRankingsMask.enabled = false;
            
            // We disable vertical layout component so the movement is done by us.
            CareerRankingsVerticalLayoutGroup.enabled = false;
            
            // we update the current position for all of them.
            for (int i = 0; i < CareerPositionElements.Length; i++)
            {
                // Defaults to the row's own index, so a driver not found in the results stays
                // where it is.
                int targetPosition = i;
                string currentDriver = CareerPositionElements[i].DriverNameText.text;
                // Results key the player by PlayerTag rather than by the shown name.
                if (currentDriver == TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName) currentDriver = CareerModeManager.PlayerTag;
                for (int a = 0; a < currentStageResults.Count; a++)
                {
                    if (string.Equals(currentDriver, sortedRanking.ElementAt(a).Key))
                    {
                        targetPosition = a;
                        break;
                    }
                }
                
                CareerPositionElements[i].ResetPointsDeltaText();
                
                // IF the target position is different than the current position.
                if (targetPosition != i && targetPosition != CareerPositionElements[i].transform.GetSiblingIndex())
                {
                    // Ranks shown are 1-based, so index 0 becomes position 1.
                    CareerPositionElements[i].UpdateRankingPosition(targetPosition + 1);
                    TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.tabChange);
                    // We animate the position change
                    CareerPositionElements[i].AnimatePosition(_rankingPositions[targetPosition]);
                    
                    // we set the current driver to the end. Show it will be rendered at the end after the position is set.
                    CareerPositionElements[i].transform.SetSiblingIndex(CareerPositionElements.Length);
                    
                    // and we avoid time to animate
                    yield return Timing.WaitForSeconds(TIME_BETWEEN_RANKING_RESULTS+0.1f);
                    // we then set its position
                    CareerPositionElements[i].transform.SetSiblingIndex(targetPosition);
                    
                    // Enable the vertical layout 
                    CareerRankingsVerticalLayoutGroup.enabled = true;
                    
                    // we wait a moment so it can be rendered
                    yield return Timing.WaitForSeconds(0.1f);
                    
                    // we then disable it again
                    CareerRankingsVerticalLayoutGroup.enabled = false;
                    // For example, i = 3 and targetPosition = 1 logs "improved." and "from 4 to
                    // 2".
                    TORBENIADebug.LogWarningFormat("Player {0} {1} Position changed from {2} to {3}",
                        CareerPositionElements[i].DriverNameText.text,
                        targetPosition < i ? "improved." : "did worse.",
                        i + 1,
                        targetPosition + 1);
                }
                
                // We update the position
                CareerPositionElements[i].UpdateRankingPosition(targetPosition + 1);
                
                
            }
            
            // Waits one frame before restoring the mask and layout, so the last move settles
            // first.
            yield return 0f;

            CareerRankingsMask.enabled = true;
            CareerRankingsVerticalLayoutGroup.enabled = true;
        }
        else
        {
            // Non-animated path: row i receives the i-th highest entry. For example, {A:10, B:30,
            // C:20} fills rows as B, C, A. It needs at least as many rows as results.
            for (int i = 0; i < currentStageResults.Count; i++)
            {
                CareerPositionElements[i].transform.SetSiblingIndex(i);
                
                // if we don't want animation we just move things around
                var entry = sortedRanking.ElementAt(i);
                CareerPositionElements[i].SetValues(entry.Key, entry.Value);
            }
        }
    }

    /// <summary>
    /// raceIndex is the stored zero-based string index plus one: "3" shows as race 4. int.Parse
    /// throws if the stored value is not numeric. Only DownUnderSpeedway counts as Australia.
    /// </summary>
    IEnumerator<float> BlendFlagAndTrackImages(CareerStageData currentStageData, bool animateResults)
    {
        string seriesName = currentStageData.SeriesId.Description();
        GameConstants.Tracks currentCareerTrack = CareerModeManager.Instance.GetCurrentRaceTrack();
        float targetDotsFill = GetDotsFillValueForTrack(currentCareerTrack);
        bool isInAustralia = currentCareerTrack == GameConstants.Tracks.DownUnderSpeedway;
        string country = isInAustralia ? "Australia" : "USA";
        int raceIndex = int.Parse(CareerModeManager.Instance.PlayerCareerStatusDataInstance.RaceSeriesIndex) + 1;
        if (animateResults)
        {
            float elapsedTimeInAnimation = 0f;
            
            // We only animate the flag if we are going from one country to the other.
            if ((Mathf.Approximately(USAFlagCanvasGroup.alpha, 1f) && isInAustralia) ||  // if the USA flag is active (in usa) and Aus is our new country
                (Mathf.Approximately(AustraliaFlagCanvasGroup.alpha, 1f) && !isInAustralia)) // if the Aus flag is active (in Aus) and USA is our new country.
            {
                // now we animate the flag in the set of 0.5
                TORBENIADebug.LogFormat("Animating flag change. USA alpha: {0}. Aus Alpha: {1}. Is in Aus: {2}",
                    USAFlagCanvasGroup.alpha, AustraliaFlagCanvasGroup.alpha, isInAustralia);
                TORBENIASingleton<AudioManager>.Instance.PlaySound(isInAustralia? SoundNames.flagaus : SoundNames.flagusa);
                // Cross-fades the two flags over about 0.5 s in 0.1 s steps, with delta rising
                // toward 1.
                while (elapsedTimeInAnimation < 0.5f)
                {
                    elapsedTimeInAnimation += 0.1f;
                    float delta = elapsedTimeInAnimation / 0.5f;
                
                    USAFlagCanvasGroup.alpha = isInAustralia ? 1f - delta : delta;
                    AustraliaFlagCanvasGroup.alpha = isInAustralia ? delta : 1f - delta;
                    yield return Timing.WaitForSeconds(0.1f);
                }
            }
            else
            {
                TORBENIADebug.LogWarningFormat("NOT Animating flag change. USA alpha: {0}. Aus Alpha: {1}. Is in Aus: {2}",
                    USAFlagCanvasGroup.alpha, AustraliaFlagCanvasGroup.alpha, isInAustralia);
            }
            
            elapsedTimeInAnimation = 0f;
            
            // now we set the race track image in the ui and fade it in the same 0.5 sec
            
            RaceTrackImageCanvasGroup.alpha = 0f;
            // The sprite is swapped while the image is invisible, so the old track never fades
            // into the new one.
            RaceTrackImage.sprite = TORBENIASingleton<UIManager>.Instance.GetSpriteForTrack(currentCareerTrack,UIManager.TrackIconType.Small);
            
            TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.seriesname);
            
            while (elapsedTimeInAnimation < 0.5f)
            {
                elapsedTimeInAnimation += 0.1f;
                
                yield return Timing.WaitForSeconds(0.1f);

                // Alpha is raised after each wait, so the first visible step comes 0.1 s after the
                // fade starts.
                RaceTrackImageCanvasGroup.alpha = elapsedTimeInAnimation / 0.5f;
                
            }

            // next is sliding the dots, now over 1 sec, 
            // first we reset in case it was off in some way
            elapsedTimeInAnimation = 0f;
            while (elapsedTimeInAnimation < 1f)
            {
                elapsedTimeInAnimation += 0.1f;
                
                yield return Timing.WaitForSeconds(0.1f);
                // Lerps from the current fill with a rising t. Early steps move only a small share
                // of the gap, and t reaches about 1 on the last step.
                DotsFillImage.fillAmount = Mathf.Lerp(DotsFillImage.fillAmount, targetDotsFill,
                    elapsedTimeInAnimation / 1f);
            }

            yield return Timing.WaitForSeconds(0.5f);
            
            SetCurrentTrackMapElement(currentCareerTrack);
            
            yield return Timing.WaitForSeconds(0.5f); 
            // lastly the text won't animate but it will change in between the track change. we could animate it with a fade it but probably unnecessary.
            RaceStatusText.text = string.Format("{0} - <color=#FFFFFF>{1}</color>     RACE <size=18><color=#FFFFFF>{2}</color> / <color=#FFFFFF>12</color></size>",
                country, seriesName, raceIndex);

            yield return Timing.WaitForSeconds(1f); // we wait a bit of time for the majority of the UI to update, before updating the series information, so nothing looks wrong.
        }
        
        // no animate
        yield return 0f; // we need to yield once to ensure the animated version is complete
        
        SetCurrentTrackMapElement(currentCareerTrack);
        
        DotsFillImage.fillAmount = targetDotsFill;
        USAFlagCanvasGroup.alpha = isInAustralia ? 0 : 1;
        AustraliaFlagCanvasGroup.alpha = isInAustralia ? 1 : 0;
        RaceTrackImage.sprite = TORBENIASingleton<UIManager>.Instance.GetSpriteForTrack(currentCareerTrack,UIManager.TrackIconType.Small);
        
        // This overwrites the animated text, so the final race label uses size 16 in both modes.
        RaceStatusText.text = string.Format("{0} - <color=#FFFFFF>{1}</color>     RACE <size=16><color=#FFFFFF>{2}</color> / <color=#FFFFFF>12</color></size>",
            country, seriesName, raceIndex);
        
        RaceNameText.text = seriesName;
        TopAreaGo.SetActive(true);
    }
    
    /// <summary>
    /// Stops each of the four stored routines. It is called at the start of RefreshVisuals and when
    /// the screen is hidden.
    /// </summary>
    private void KillAnimationRoutines()
    {
        if(_animateCareerResultsRoutine != null)
            Timing.KillCoroutines(_animateCareerResultsRoutine);
        
        if (_updateCareerRankingsCoroutine != null)
            Timing.KillCoroutines(_updateCareerRankingsCoroutine);
            
        if (_sortCareerRankingsCoroutine != null)
            Timing.KillCoroutines(_sortCareerRankingsCoroutine);

        if (_blendFlagImagesCoroutine != null)
            Timing.KillCoroutines(_blendFlagImagesCoroutine);
    }

    private void StartNextRace()
    {
        TORBENIASingleton<ApplicationManager>.Instance.LoadNextCareerTrackScene();
    }

    /// <summary>
    /// Applies the same status rule as hiding: anything but a fully completed career goes back to
    /// InRaces. Then it reopens the career screen.
    /// </summary>
    private void OnCompletedCareerCloseButtonClick()
    {
        if (CareerModeManager.Instance.CurrentCareerStatus != CareerModeManager.CareerStatus.CompletedFullCareer)
            CareerModeManager.Instance.CurrentCareerStatus = CareerModeManager.CareerStatus.InRaces;
        TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.CareerScreen);
    }

    /// <summary>
    /// Records each row's local position by index. SortCareerRankings later sends a row to slot n,
    /// so this assumes the rows sit in rank order when first cached.
    /// </summary>
    private void CacheRankingPositions()
    {
        _rankingPositions = new List<Vector2>();
        
        for (int i = 0; i < CareerPositionElements.Length; i++)
        {
            _rankingPositions.Add(CareerPositionElements[i].transform.localPosition);
        }
    }

    /// <summary>
    /// Returns the progress bar's fill for a track, from 0 at the first track to 1 at
    /// DownUnderSpeedway. An unknown track logs a warning and falls back to 0.
    /// </summary>
    private float GetDotsFillValueForTrack(GameConstants.Tracks track)
    {
        switch (track)
        {
            case GameConstants.Tracks.CushinPushin:
                return 0f;
            case GameConstants.Tracks.ElbowsUp:
                return 0.43f;
            case GameConstants.Tracks.Floodplains:
                return 0.535f;
            case GameConstants.Tracks.TheClip:
                return 0.615f;
            case GameConstants.Tracks.DTM:
                return 0.745f;
            case GameConstants.Tracks.DownUnderSpeedway:
                return 1f;
            default:
                TORBENIADebug.LogWarningFormat("Track {0} is not supported in career.", track);
                return 0f;
        }
    }

    /// <summary>
    /// Only the current track glows. The unlocked image is toggled, and its animation played, only
    /// when its state changes, so unchanged trackers do not replay.
    /// </summary>
    private void SetCurrentTrackMapElement(GameConstants.Tracks currentCareerTrack)
    {
        foreach (CareerMapRaceElement careerRace in CareerMapRaceElements)
        {
            bool shouldBeOn = careerRace.CareerTrack == currentCareerTrack;
            careerRace.GlowImage.gameObject.SetActive(shouldBeOn);
            
            bool isOn = careerRace.TrackerUnlockedImage.gameObject.activeSelf;

            if (isOn != shouldBeOn)
            {
                careerRace.TrackerUnlockedImage.gameObject.SetActive(shouldBeOn);
                careerRace.PlayAnimation();
            }
        }
    }

    /// <summary>
    /// Turns off both images on every tracker, as used for a completed career.
    /// </summary>
    private void DisableTrackMapElements()
    {
        foreach (CareerMapRaceElement careerRace in CareerMapRaceElements)
        {
            careerRace.GlowImage.gameObject.SetActive(false);
            careerRace.TrackerUnlockedImage.gameObject.SetActive(false);
        }
    }
}
