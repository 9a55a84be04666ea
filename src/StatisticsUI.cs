/*
 * Fills a statistics screen with the player's favourite track, favourite driver, name, play time,
 * XP, races, laps and placing counts, counting each figure up from zero. Show(true) records played
 * minutes and starts RefreshStatisticsData. That coroutine fills the fixed fields at once and then
 * launches four count-up coroutines one after another, 1.15 seconds apart. Each count-up coroutine
 * advances its own elapsed-time field and stops once it reaches 0.4 seconds, so those fields must
 * be zeroed before the next showing. Show(false) does this after killing every stored coroutine
 * handle, blanking the texts to dashes and returning the car preview to the last played car and
 * driver.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using FSG.Log;
using FSG.Util;
using MovementEffects;

public class StatisticsUI : UIScreen
{
    [Header("Controls")]
	public Button CloseButton;

    [Header("Favourites")]
    public Image FavouriteTrackImage;
    public Text FavouriteDriverText;

    [Header("Stats")]
    public Text XPCountText;
    public Text XPLevelText;
    public Text PlayTimeText;

    public Text PlayerNameText;
    public Text RaceCompletedText;
    public Text TotalLapsCompletedText;

    [Header("GameWins")]
    public Text FirstPlaceWinsText;
    public Text SecondPlaceWinsText;
    public Text ThirdPlaceWinsText;
    public Text OthersPlaceWinsText;

    public Image FirstPlaceSlider;
    public Image SecondPlaceSlider;
    public Image ThirdPlaceSlider;
    public Image OthersPlaceSlider;

    /// <summary>
    /// Progress of each count-up animation in seconds. The coroutines never reset these; only
    /// Show(false) does, and a field left at 0.4 or more makes its coroutine exit at once without
    /// updating its text.
    /// </summary>
    private float _elapsedTimeAnimatingXp = 0.0f;
    private float _elapsedTimeAnimatingWinSliders = 0.0f;
    private float _elapsedTimeAnimatingPlayTime = 0.0f;
    private float _elapsedTimeAnimatingRaceAndLapsCompleted = 0.0f;

    /// <summary>
    /// Each animation step adds TIME_STEP and then waits that long, so an element takes about five
    /// steps (elapsed 0.08, 0.16, 0.24, 0.32, 0.40) with delta 0.2, 0.4, 0.6, 0.8 and 1.
    /// MIN_WIN_SLIDER_VALUE is the smallest fill a placing bar shows.
    /// </summary>
    private const float TIME_STEP = 0.08f;
    private const float MIN_WIN_SLIDER_VALUE = 0.02f;
    private const float TIME_TO_ANIMATE_ELEMENT = 0.4f;
    private const float WAIT_TIME_BETWEEN_ANIMATIONS = 0.75f;

    /// <summary>
    /// Handles are kept so Show(false) can stop any animation still running, including the refresh
    /// sequence before it reaches its later stages.
    /// </summary>
    private MovementEffects.CoroutineHandle _setXPStatsCoroutineHandle = new MovementEffects.CoroutineHandle();
    private MovementEffects.CoroutineHandle _SetWinsSlidersCoroutineHandle = new MovementEffects.CoroutineHandle();
    private MovementEffects.CoroutineHandle _setPlayTimeTextCoroutineHandle = new MovementEffects.CoroutineHandle();
    private MovementEffects.CoroutineHandle _refreshStatisticsDataCoroutineHandle = new MovementEffects.CoroutineHandle();
    private MovementEffects.CoroutineHandle _setRaceAndLapsCompletedCoroutineHandle = new MovementEffects.CoroutineHandle();

    private void Awake()
    {
        MonobehaviourHelpers.CheckReferenceSet(this, XPCountText);
        MonobehaviourHelpers.CheckReferenceSet(this, XPLevelText);
        MonobehaviourHelpers.CheckReferenceSet(this, CloseButton);
        MonobehaviourHelpers.CheckReferenceSet(this, PlayTimeText);

        MonobehaviourHelpers.CheckReferenceSet(this, PlayerNameText);
        MonobehaviourHelpers.CheckReferenceSet(this, RaceCompletedText);
        MonobehaviourHelpers.CheckReferenceSet(this, FavouriteTrackImage);
        MonobehaviourHelpers.CheckReferenceSet(this, FavouriteDriverText);
        MonobehaviourHelpers.CheckReferenceSet(this, TotalLapsCompletedText);

        MonobehaviourHelpers.CheckReferenceSet(this, FirstPlaceWinsText);
        MonobehaviourHelpers.CheckReferenceSet(this, SecondPlaceWinsText);
        MonobehaviourHelpers.CheckReferenceSet(this, ThirdPlaceWinsText);
        MonobehaviourHelpers.CheckReferenceSet(this, OthersPlaceWinsText);

        MonobehaviourHelpers.CheckReferenceSet(this, FirstPlaceSlider);
        MonobehaviourHelpers.CheckReferenceSet(this, SecondPlaceSlider);
        MonobehaviourHelpers.CheckReferenceSet(this, ThirdPlaceSlider);
        MonobehaviourHelpers.CheckReferenceSet(this, OthersPlaceSlider);
    }

    /// <summary>
    /// Listeners added here are removed in OnDisable, so enabling the screen again does not
    /// register OnCloseButtonClicked twice. The inherited MainBackgroundButton closes the screen
    /// the same way CloseButton does.
    /// </summary>
    void OnEnable()
    {
        CloseButton.onClick.AddListener(OnCloseButtonClicked);
        MainBackgroundButton.onClick.AddListener(OnCloseButtonClicked);
    }

    void OnDisable()
    {
        CloseButton.onClick.RemoveListener(OnCloseButtonClicked);
        MainBackgroundButton.onClick.RemoveListener(OnCloseButtonClicked);
    }

    /// <summary>
    /// Returns to whichever screen UIManager holds as the previous one, rather than to a fixed
    /// screen.
    /// </summary>
    private void OnCloseButtonClicked()
    {
        FSGSingleton<UIManager>.Instance.ShowPreviousScreen();
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.close);
    }

    public void Show(bool state)
    {
        // A repeated call with the current state does nothing. This keeps minutes from being added
        // twice and stops a second set of coroutines from starting over the first.
        if (IsShowing == state) return;

        IsShowing = state;

        if (IsShowing)
        {
	        // Runs before RefreshStatisticsData starts, so whatever minutes it records are in
	        // place when SetPlayTimeText reads the play time.
	        FSGSingleton<PlayerStatisticsManager>.Instance.AddMinutesPlayed();
	        _refreshStatisticsDataCoroutineHandle = Timing.RunCoroutine(RefreshStatisticsData());
        }
        else
        {
            // Killing the refresh coroutine as well stops it from launching any stage it has not
            // reached yet.
            Timing.KillCoroutines(_setXPStatsCoroutineHandle);
            Timing.KillCoroutines(_SetWinsSlidersCoroutineHandle);
            Timing.KillCoroutines(_setPlayTimeTextCoroutineHandle);
	        Timing.KillCoroutines(_refreshStatisticsDataCoroutineHandle);
	        Timing.KillCoroutines(_setRaceAndLapsCompletedCoroutineHandle);

            PlayTimeText.text = "-";

            XPCountText.text = "-";
            XPLevelText.text = "-";

            RaceCompletedText.text = "-";
            TotalLapsCompletedText.text = "-";

            FirstPlaceWinsText.text = "-";
            SecondPlaceWinsText.text = "-";
            ThirdPlaceWinsText.text = "-";
            OthersPlaceWinsText.text = "-";

            FirstPlaceSlider.fillAmount = 0.0f;
            SecondPlaceSlider.fillAmount = 0.0f;
            ThirdPlaceSlider.fillAmount = 0.0f;
            OthersPlaceSlider.fillAmount = 0.0f;

            // Zeroing these lets each count-up run its full set of steps again on the next
            // showing.
            _elapsedTimeAnimatingXp = 0.0f;
            _elapsedTimeAnimatingPlayTime = 0.0f;
            _elapsedTimeAnimatingWinSliders = 0.0f;
            _elapsedTimeAnimatingRaceAndLapsCompleted = 0.0f;

            // SetFavouriteDriver swapped the shared car preview to the favourite car; this puts
            // the last played car and its driver back.
            GameConstants.CarTypes lastPlayedCarType = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType;
            FSGSingleton<CarRenderTexture>.Instance.SetCarTexture(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.GetDriverForCarType(lastPlayedCarType), lastPlayedCarType);
        }

        MainBackgroundButton.gameObject.SetActive(state);
    }

    /// <summary>
    /// Favourite track, favourite driver and player name are set at once. The counted figures then
    /// start in this order: play time, XP, races and laps, then placings. Each wait of 0.75 + 0.4 =
    /// 1.15 seconds covers one 0.4-second animation plus a 0.75-second pause before the next one
    /// starts.
    /// </summary>
    private IEnumerator<float> RefreshStatisticsData()
    {
	    SetFavouriteTrack();
	    SetFavouriteDriver();

	    PlayerNameText.text = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;

		_setPlayTimeTextCoroutineHandle = Timing.RunCoroutine(SetPlayTimeText());

		yield return Timing.WaitForSeconds(WAIT_TIME_BETWEEN_ANIMATIONS + TIME_TO_ANIMATE_ELEMENT);

		_setXPStatsCoroutineHandle = Timing.RunCoroutine(SetXPStats());

		yield return Timing.WaitForSeconds(WAIT_TIME_BETWEEN_ANIMATIONS + TIME_TO_ANIMATE_ELEMENT);

		_setRaceAndLapsCompletedCoroutineHandle = Timing.RunCoroutine(SetRaceAndLapsCompleted());

		yield return Timing.WaitForSeconds(WAIT_TIME_BETWEEN_ANIMATIONS + TIME_TO_ANIMATE_ELEMENT);

		_SetWinsSlidersCoroutineHandle = Timing.RunCoroutine(SetWinsSliders());
	}

    private IEnumerator<float> SetXPStats()
    {
	    // The loop runs while elapsed is below 0.4, so its last pass always has elapsed of at
	    // least 0.4 and delta clamped to exactly 1. The final values therefore show even if float
	    // rounding adds a sixth step.
	    while (_elapsedTimeAnimatingXp < TIME_TO_ANIMATE_ELEMENT)
	    {
		    _elapsedTimeAnimatingXp += TIME_STEP;

		    float delta = Mathf.Clamp01(_elapsedTimeAnimatingXp / TIME_TO_ANIMATE_ELEMENT);

		    // {0:0} rounds the scaled value to a whole number. The level shown is one more than
		    // GetPlayerLevel returns; for a returned level of 4 the label reads 1, 2, 3, 4 and
		    // then 5.
		    XPCountText.text = string.Format("XP: {0:0}", FSGSingleton<ExperienceManager>.Instance.CurrentExp * delta);
		    XPLevelText.text = string.Format("XP Level: {0:0}", (FSGSingleton<ExperienceManager>.Instance.GetPlayerLevel() + 1) * delta);

		    // A tick sound plays on every step of each count-up, not once per element.
		    FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.pointsupdate);

		    yield return Timing.WaitForSeconds(TIME_STEP);
	    }
	}

	private IEnumerator<float> SetWinsSliders()
	{
		// Uses the same GetRacesComplete arguments as SetRaceAndLapsCompleted, so the placing
		// counts are shares of the races-completed total shown there.
		int totalRacesCompleted = FSGSingleton<PlayerStatisticsManager>.Instance.GetRacesComplete(false, true, true);
		// Components map to placings as w first, x second, y third and z others. Each count is the
		// total times that share; for example, 20 races with w of 0.25 ends at 5 first-place wins.
		Vector4 winSliders = FSGSingleton<PlayerStatisticsManager>.Instance.GetNormalizedWinPercentage();

		while (_elapsedTimeAnimatingWinSliders < TIME_TO_ANIMATE_ELEMENT)
		{
			_elapsedTimeAnimatingWinSliders += TIME_STEP;

			float delta = Mathf.Clamp01(_elapsedTimeAnimatingWinSliders / TIME_TO_ANIMATE_ELEMENT);
			FirstPlaceWinsText.text = string.Format("{0:0}", totalRacesCompleted * winSliders.w * delta);
			SecondPlaceWinsText.text = string.Format("{0:0}", totalRacesCompleted * winSliders.x * delta);
			ThirdPlaceWinsText.text = string.Format("{0:0}", totalRacesCompleted * winSliders.y * delta);
			OthersPlaceWinsText.text = string.Format("{0:0}", totalRacesCompleted * winSliders.z * delta);

			// Bars are floored at 0.02 so a placing with no wins still shows a sliver, while its
			// text still counts to 0.
			Vector4 winSlidersMinValues = new Vector4
			{
				w = Mathf.Max(MIN_WIN_SLIDER_VALUE, winSliders.w),
				x = Mathf.Max(MIN_WIN_SLIDER_VALUE, winSliders.x),
				y = Mathf.Max(MIN_WIN_SLIDER_VALUE, winSliders.y),
				z = Mathf.Max(MIN_WIN_SLIDER_VALUE, winSliders.z)
			};

			FirstPlaceSlider.fillAmount = winSlidersMinValues.w * delta;
			SecondPlaceSlider.fillAmount = winSlidersMinValues.x * delta;
			ThirdPlaceSlider.fillAmount = winSlidersMinValues.y * delta;
			OthersPlaceSlider.fillAmount = winSlidersMinValues.z * delta;

			FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.pointsupdate);

			yield return Timing.WaitForSeconds(TIME_STEP);
		}
	}

	private IEnumerator<float> SetPlayTimeText()
	{
		while (_elapsedTimeAnimatingPlayTime < TIME_TO_ANIMATE_ELEMENT)
		{
			_elapsedTimeAnimatingPlayTime += TIME_STEP;
			float delta = Mathf.Clamp01(_elapsedTimeAnimatingPlayTime / TIME_TO_ANIMATE_ELEMENT);

			// Read again on every step and clamped, so a negative result shows as 0.
			int playTime = Mathf.Max(0, FSGSingleton<PlayerStatisticsManager>.Instance.GetTimePlayedInMinutes());

			// Below 120 minutes the value is shown in minutes; for example, 90 counts 18, 36, 54,
			// 72, 90.
			if (playTime < 120)
			{
				PlayTimeText.text =  string.Format("{0:0} minutes played", playTime * delta);
			}
			else
			{
				// playTime / 60 is integer division, so only whole hours are kept before the float
				// conversion: 150 minutes gives 2 hours, not 2.5. RoundToInt then keeps each step
				// of the count whole.
				float hours = playTime / 60;
				PlayTimeText.text = string.Format("{0:0} hours played", Mathf.RoundToInt(hours * delta));
			}

			FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.pointsupdate);

			yield return Timing.WaitForSeconds(TIME_STEP);
		}
	}

	private IEnumerator<float> SetRaceAndLapsCompleted()
	{
		while (_elapsedTimeAnimatingRaceAndLapsCompleted < TIME_TO_ANIMATE_ELEMENT)
		{
			_elapsedTimeAnimatingRaceAndLapsCompleted += TIME_STEP;
			float delta = Mathf.Clamp01(_elapsedTimeAnimatingRaceAndLapsCompleted / TIME_TO_ANIMATE_ELEMENT);

			// Both totals are read again on every step, so the final pass shows the values current
			// at that moment.
			RaceCompletedText.text = string.Format("{0:0} races completed", FSGSingleton<PlayerStatisticsManager>.Instance.GetRacesComplete(false, true, true) * delta);
			TotalLapsCompletedText.text = string.Format("{0:0} laps completed", FSGSingleton<PlayerStatisticsManager>.Instance.GetTotalLapsDone(false) * delta);

			FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.pointsupdate);

			yield return Timing.WaitForSeconds(TIME_STEP);
		}
	}

	/// <summary>
	/// Puts the most played driver's name in the text and shows that driver in the shared car
	/// preview. When the most played car type differs from the driver's own car type, the driver's
	/// car type is used instead and a warning is logged. As a result, the preview always pairs the
	/// driver with the driver's own car.
	/// </summary>
	private void SetFavouriteDriver()
    {
        //Favourite Driver on Favourite Car

        GameConstants.Driver favDriver = FSGSingleton<PlayerStatisticsManager>.Instance.GetMostPlayedDriver();
        GameConstants.CarTypes favCar = FSGSingleton<PlayerStatisticsManager>.Instance.GetMostPlayedCarType();
        string driverName = GameConstants.GetDriverData(favDriver).RealName;

        FavouriteDriverText.text = driverName;

		GameConstants.CarTypes favCarForFavouriteDriver = GameConstants.GetCarTypeForDriver(favDriver);

		if (favCarForFavouriteDriver != favCar)
        {
            FSG.Log.FSGDebug.LogWarningFormat("Fav car type and driver do not match. Fav Driver is {0}. Fav car is: {1} but it should be {2}", favDriver, favCar, favCarForFavouriteDriver);
            favCar = favCarForFavouriteDriver;
        }
        FSGSingleton<CarRenderTexture>.Instance.SetCarTexture(favDriver, favCar);

        FSG.Log.FSGDebug.LogWarningFormat("Favorite driver is {0} on {1}", driverName, favCar);
    }

    /// <summary>
    /// Looks up the big icon for the most played track from UIManager.
    /// </summary>
    private void SetFavouriteTrack()
    {
        //Favourite Track

        GameConstants.Tracks favTrack = FSGSingleton<PlayerStatisticsManager>.Instance.GetMostPlayedTrack();
        FavouriteTrackImage.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForTrack(favTrack, UIManager.TrackIconType.Big);
    }
}
