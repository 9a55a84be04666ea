/*
 * Drives the main menu home screen: the player name plate, the LED news ticker, a stats button
 * that unlocks after enough races, the game logo, and an animated experience bar. Show(true) calls
 * RefreshMainMenuUI, which fills in the name, reveals the stats button the first time the race
 * count passes the threshold, and picks a random news line. It also starts AnimateExpBar if that
 * coroutine is not already running. The coroutine compares the level and experience last drawn
 * (_visualExpLevel/_visualExpValue) with the current values and animates the difference.
 * ClampExpVisuals then snaps to the exact values and records them for the next refresh. Update
 * keeps the logo at its Awake position and fades it according to the main menu's scroll
 * percentage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TORBENIA.Util;
using MovementEffects;

public class HomeScreenUI : UIScreen
{
	#region Inspector Variables
	[Header("Common")]
	public Text LedBoardText;
	public Text LoginInText;
	public Image[] FlashLightImages;
	public CanvasGroup GameLogoImage;
	public Button CarRenderTextureButton;
	
	[Header("RHS Buttons")]
	public Button StatsButton;
	public Button LeaderboardsButton;

	[Header("Avatar")]
	public Text PlayerNameText;
	public Button NamePlateButton;
	public Button ProfilePictureButton;
	public Animator PlayerNameTextAnimator;
	
	[Header("XP")]
	public Image ExpFillImage;
	public Text ExpLevelText;
	public Text ExpValueText;
	#endregion //Inspector Variables
	
	#region Consts
	/// <summary>
	/// Experience text as "current / needed", e.g. "120 / 500".
	/// </summary>
	private const string EXP_FORMAT = "{0} / {1}";
	/// <summary>
	/// Animation durations and pauses in seconds; the level-up fill is faster than the ordinary
	/// fill.
	/// </summary>
	private const float TIME_TO_ANIMATE_LEVELUP_FILL = 0.25f;
	private const float PRE_LEVELUP_WAIT = 0.05f;
	private const float POST_LEVELUP_WAIT = 0.25f;
	private const float TIME_TO_ANIMATE_FILL = 0.75f;
	#endregion //Consts
	
	#region Private Variables
	/// <summary>
	/// Non-null while AnimateExpBar runs. RefreshMainMenuUI checks it so only one bar animation
	/// runs at a time, and the coroutine clears it when it ends.
	/// </summary>
	private MovementEffects.CoroutineHandle _animateExpBarCoroutine;
	/// <summary>
	/// Logo position captured in Awake and rewritten every Update, so the logo keeps that position
	/// while its parent hierarchy scrolls.
	/// </summary>
	Vector2 _originialGameLogoPosition;
	
	//State tracking	
	int _visualExpValue = -1;
	int _visualExpLevel = -1;
	#endregion //Private Variables
	
	#region MonoBehaviour
	void Awake()
	{
		MonobehaviourHelpers.CheckReferenceSet(this, LoginInText);
		MonobehaviourHelpers.CheckReferenceSet(this, PlayerNameText);
		MonobehaviourHelpers.CheckReferenceSet(this, LedBoardText);
		MonobehaviourHelpers.CheckReferenceSet(this, StatsButton);
		MonobehaviourHelpers.CheckReferenceSet(this, NamePlateButton);
		MonobehaviourHelpers.CheckReferenceSet(this, LeaderboardsButton);
		MonobehaviourHelpers.CheckReferenceSet(this, ProfilePictureButton);
		MonobehaviourHelpers.CheckReferenceSet(this, CarRenderTextureButton);
		MonobehaviourHelpers.CheckReferenceSet(this, GameLogoImage);
		
		_originialGameLogoPosition = GameLogoImage.transform.position;

		// The button is shown only when the race count is strictly greater than the threshold.
		// Full scale here means an already-unlocked button appears without the pop-in used in
		// RefreshMainMenuUI.
		StatsButton.gameObject.SetActive(TORBENIASingleton<PlayerStatisticsManager>.Instance.GetRacesComplete(true, true, true) > GameConstants.NUMBER_OF_GAMES_TO_SHOW_STATS);
		StatsButton.transform.localScale = Vector3.one;
	}

	void Start()
	{
		// Re-parents this screen under the scrollable menu's background button. Sibling index 1
		// places it after the first child in draw order.
		transform.SetParent(TORBENIASingleton<UIManager>.Instance.ScrollableMainMenuInstance.MainBackgroundButton.transform);
		transform.SetSiblingIndex(1);
	}
	
	void OnEnable()
	{
		StatsButton.onClick.AddListener(OnStatsButtonClicked);
		NamePlateButton.onClick.AddListener(OnNamePlateButtonClicked);
		LeaderboardsButton.onClick.AddListener(OnLeaderboardsButtonClicked);
		ProfilePictureButton.onClick.AddListener(OnProfilePictureClick);
		CarRenderTextureButton.onClick.AddListener(OnCarRenderTextureButtonClick);
	}

	void Update()
	{
		if(IsShowing)
		{
			// Profile picture clicks are allowed only while visible and logged in to PlayFab.
			ProfilePictureButton.interactable = PlayFab.PlayFabClientAPI.IsClientLoggedIn();
		}
		
		GameLogoImage.transform.position = _originialGameLogoPosition;
		
		// Target alpha is 1 while scroll is under 0.33, otherwise 0. Lerping by 0.1 each frame
		// closes a tenth of the remaining gap per frame, e.g. 1 → 0.9 → 0.81 toward 0, so the
		// speed depends on frame rate.
		float targetAlpha = TORBENIASingleton<UIManager>.Instance.ScrollableMainMenuInstance.ScrollPercentage < 0.33f ? 1.0f : 0.0f;
		GameLogoImage.alpha = Mathf.Lerp(GameLogoImage.alpha , targetAlpha , 0.1f);
	}
	
	void OnDisable()
	{
		StatsButton.onClick.RemoveListener(OnStatsButtonClicked);
		NamePlateButton.onClick.RemoveListener(OnNamePlateButtonClicked);
		LeaderboardsButton.onClick.RemoveListener(OnLeaderboardsButtonClicked);
		ProfilePictureButton.onClick.RemoveListener(OnProfilePictureClick);
		CarRenderTextureButton.onClick.RemoveListener(OnCarRenderTextureButtonClick);
	}
	#endregion	//MonoBehaviour

	#region External API	
	public void Show(bool state)
	{
		// Ignoring unchanged states avoids re-running the refresh, which would pick a new news
		// line and restart the typing.
		if(state == IsShowing)
		{
			return;
		}
		IsShowing = state;
		
		if(IsShowing)
		{
			RefreshMainMenuUI();
		}
		else
		{
			AutoTextTyper.Instance.ResetText(LedBoardText);
		}
	}
	
	public void RefreshMainMenuUI()
	{
		// Plays the name plate animation while the player still has the default name.
		PlayerNameTextAnimator.SetBool(GameConstants.PlayAnimationHashId , TORBENIASingleton<ApplicationManager>.Instance.IsDefaultName());
		// Shows " - " instead of the stored name when not logged in.
		PlayerNameText.text = PlayFab.PlayFabClientAPI.IsClientLoggedIn() ? 
							  TORBENIASingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName : " - ";
	
		bool shouldShowStatsButton = TORBENIASingleton<PlayerStatisticsManager>.Instance.GetRacesComplete(true, true, true) > GameConstants.NUMBER_OF_GAMES_TO_SHOW_STATS;
		// The pop-in runs only when the button goes from hidden to shown. It starts at zero scale
		// with its Animator enabled, and the sound is delayed 1.5 seconds.
		if(shouldShowStatsButton && !StatsButton.gameObject.activeSelf)
		{
			StatsButton.gameObject.SetActive(true);
			StatsButton.transform.localScale = Vector3.zero;
			
			TORBENIASingleton<AudioManager>.Instance.PlaySoundWithDelay(SoundNames.yellowPin , 1.5f);
			StatsButton.GetComponent<Animator>().enabled = true;
		}

		// News is one '|'-separated string, e.g. "A|B|C" gives three lines. The integer
		// Random.Range excludes its upper bound, so the index stays within 0..Length-1. An empty
		// string yields one empty entry.
		string[] ledNews = TORBENIASingleton<PlayFabManager>.Instance.LEDNews.Split(new char[]{'|'});
		string ledText = ledNews[UnityEngine.Random.Range(0 , ledNews.Length)];
		AutoTextTyper.Instance.SetText(LedBoardText , ledText , true , 2.0f , 0.075f , 32);
		
		if(_animateExpBarCoroutine == null)
		{
			_animateExpBarCoroutine = Timing.RunCoroutine(AnimateExpBar());
		}
	}	

	public void UpdateProfilePicture(Sprite profilePicture)
	{
		ProfilePictureButton.image.sprite = profilePicture;
	}
	#endregion //External API

	#region Private
	void OnLeaderboardsButtonClicked()
	{
		TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.LeaderboardsScreen);
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
	}

	void OnStatsButtonClicked()
	{
		TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.StatisticsScreen);
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
		TORBENIASingleton<AnalyticsManager>.Instance.SendCustomEvent(AnalyticsConstants.AccessStatistics);
	}
	
	void OnNamePlateButtonClicked()
	{
		TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.NameEntry);
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
	}
	
	public void OnProfilePictureClick()
	{
		TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.NameEntry);
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
	}

	void OnCarRenderTextureButtonClick()
	{
		TORBENIASingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.CarSelection);
		TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.click);
	}
	
	/// <summary>
	/// Fetches the current level, the normalised progress within that level and the experience
	/// value through ref parameters.
	/// </summary>
	IEnumerator<float> AnimateExpBar()
	{
		int currentExp = 0;
		int currentLevel = 0;
		float normToLevel = 0.0f;
		TORBENIASingleton<ExperienceManager>.Instance.GetPlayerLevel(ref currentLevel , ref normToLevel , ref currentExp);
		
		if(_visualExpValue != -1 && _visualExpLevel != -1)
		{
			// A level change is animated in two phases: first the bar fills to full, then the
			// level number changes, then the bar refills within the new level. Any difference in
			// level takes this path as a single step.
			if(_visualExpLevel != currentLevel)
			{	//level up.
				// The maximum experience of the previous level, which the counter counts up to
				// during the first phase.
				int maxExpNeeded = TORBENIASingleton<ExperienceManager>.Instance.GetNextLevelMaxExp(currentLevel - 1);
				int startExp = _visualExpValue;
				float startFillAmount = ExpFillImage.fillAmount;
				
				float timer = 0.0f;
				float delta = 0.0f;
				
				// Clamp01 returns exactly 1 once the timer reaches the duration, so the exact
				// comparison does end the loop. At 60 fps this takes about 15 frames for 0.25
				// seconds.
				while(delta != 1)
				{
					timer += Time.deltaTime;
					delta = Mathf.Clamp01(timer / TIME_TO_ANIMATE_LEVELUP_FILL);
					
					ExpFillImage.fillAmount = Mathf.Lerp(startFillAmount , 1.0f , delta);
					ExpValueText.text = string.Format(EXP_FORMAT, (int)Mathf.Lerp(startExp , maxExpNeeded , delta) , maxExpNeeded);
					TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.pointsupdate);
					yield return 0.0f;
				}
				
				yield return Timing.WaitForSeconds(PRE_LEVELUP_WAIT);
				// The displayed level is one higher than the value ExperienceManager returns.
				ExpLevelText.text = (currentLevel+1).ToString();
				TORBENIASingleton<AudioManager>.Instance.PlaySound(SoundNames.statsupdate);
				yield return Timing.WaitForSeconds(POST_LEVELUP_WAIT);
				
				ExpFillImage.fillAmount = 0;
				// The second phase then counts up from the previous level's maximum, starting from
				// an empty bar.
				_visualExpValue = maxExpNeeded;
			}
			
			{
				// Fills from the current bar position to normToLevel over 0.75 seconds. The text
				// counts toward currentExp, shown against the current level's maximum.
				int maxExpNeeded = TORBENIASingleton<ExperienceManager>.Instance.GetNextLevelMaxExp(currentLevel);
				int startExp = _visualExpValue;
				float startFillAmount = ExpFillImage.fillAmount;
				
				float timer = 0.0f;
				float delta = 0.0f;
				
				while(delta != 1.0f)
				{
					timer += Time.deltaTime;
					delta = Mathf.Clamp01(timer / TIME_TO_ANIMATE_FILL);
					
					ExpFillImage.fillAmount = Mathf.Lerp(startFillAmount , normToLevel , delta);
					ExpValueText.text = string.Format(EXP_FORMAT, (int)Mathf.Lerp(startExp , currentExp , delta) , maxExpNeeded);
					yield return 0.0f;
				}
			}
		}
		
		// Runs on every path, including the first run with no animation, so the bar ends on exact
		// values and the state for the next refresh is recorded.
		ClampExpVisuals(currentExp , currentLevel , normToLevel);
		
		yield return 0.0f;
		// Cleared only after a final yield, so the next RefreshMainMenuUI can start a new
		// animation.
		_animateExpBarCoroutine = null;
	}
	
	/// <summary>
	/// Sets the bar, level and text directly, and stores the level and experience as the last drawn
	/// values that AnimateExpBar compares against.
	/// </summary>
	void ClampExpVisuals(int currentExp , int currentLevel , float normToLevel)
	{
		ExpFillImage.fillAmount = normToLevel;
		_visualExpLevel = currentLevel;
		_visualExpValue = currentExp;
		int maxExpNeeded = TORBENIASingleton<ExperienceManager>.Instance.GetNextLevelMaxExp(currentLevel);
		ExpLevelText.text = (currentLevel+1).ToString();
		ExpValueText.text = string.Format(EXP_FORMAT, currentExp , maxExpNeeded);
	}
	#endregion //Private
}
