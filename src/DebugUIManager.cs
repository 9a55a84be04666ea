/*
 * Runs a hidden debug overlay that opens and closes on F12 or on a held four-finger touch with two
 * fingers in the right-hand screen corners. While it is shown, Update rebuilds a network status
 * text every frame, and ToggleUI pauses the application whenever a PlayerAPI singleton exists.
 * Awake checks every inspector reference and hides all helper buttons. OnEnable and OnDisable
 * attach and detach the same click handlers. The handlers wipe saved player data, submit logs, add
 * experience or played minutes, and request the rate-app prompt.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using ControlFreak2;
using FSG.Log;
using FSG.Log.Requests;
using FSG.Log.Responses;
using FSG.Util;
using MovementEffects;
using System.Collections.Generic;
using System;

public class DebugUIManager : MonoBehaviour
{
	[Header("DebugUI")]
	public GameObject DebugUI_Blocker;
	public Button DebugUI_Close;
	public Text PhotonDebugText;

	[Header("FSG Helpers")]
	public Button DeletePlayerDataButotn;
	
	public Button SendLogsButton;

	[Header("Preferences")]
	public Button PlayerPrefsLoad;
	public Button PlayerPrefsSave;
	
	[Header("Statistics")]
	public Button PlayerStatsLoad;
	public Button PlayerStatsSave;

	[Header("XP and Hours")]
	public Button Add100ExpButton;
	public Button AddMinutesPlayedButton;
	
	[Header("Store rating")]
	public Button StoreRatingButton;

	/// <summary>
	/// Drives both the blocker's active state and whether Update refreshes the status text.
	/// </summary>
	bool _showUI;
	/// <summary>
	/// Rebuilt from zero on each frame that has exactly four touches.
	/// </summary>
	int _validTouches;

	/// <summary>
	/// Cached once in Start, so the corner zones keep the size the screen had at startup.
	/// </summary>
	float _screenWidth;
	float _screenHeight;

	/// <summary>
	/// Seconds the corner gesture has been held. It is reset only when the touch count is not four.
	/// After a toggle it is set to -2, so a continued hold toggles again after another 2.4 seconds.
	/// </summary>
	float _elapsedTimeSinceFirstTouch;

	/// <summary>
	/// Only the bottom-right zone uses this fraction; the right and top edges use a literal 0.8.
	/// </summary>
	const float TOUCH_AREA_PERCENTAGE = 0.2f;
	const float TIME_TO_SHOW_DEBUG_UI = 0.4f;

	/// <summary>
	/// Runs before OnEnable, which dereferences these references.
	/// </summary>
	private void Awake()
	{
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, DebugUI_Close );
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, DebugUI_Blocker );
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, PhotonDebugText );
		
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, DeletePlayerDataButotn );
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, SendLogsButton );
		
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, PlayerPrefsLoad );
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, PlayerPrefsSave );
		
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, PlayerStatsLoad );
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, PlayerStatsSave );
		
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, Add100ExpButton );
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, AddMinutesPlayedButton );
		
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, StoreRatingButton );

		// The helper buttons start hidden, but OnEnable still attaches their listeners.
		DeletePlayerDataButotn.gameObject.SetActive( false );
		SendLogsButton.gameObject.SetActive( false );
		
		PlayerPrefsLoad.gameObject.SetActive( false );
		PlayerPrefsSave.gameObject.SetActive( false );
		
		PlayerStatsLoad.gameObject.SetActive( false );
		PlayerStatsSave.gameObject.SetActive( false );
		
		Add100ExpButton.gameObject.SetActive( false );
		AddMinutesPlayedButton.gameObject.SetActive( false );
		
		StoreRatingButton.gameObject.SetActive( false );
	}

	private void Start()
	{
		_showUI = false;
		DebugUI_Blocker.SetActive( false );

		_validTouches = 0;
		_elapsedTimeSinceFirstTouch = 0f;

		_screenWidth = Screen.width;
		_screenHeight = Screen.height;
	}

	private void OnEnable()
	{
		DebugUI_Close.onClick.AddListener( ToggleUI );
		SendLogsButton.onClick.AddListener( SendLogs );
		Add100ExpButton.onClick.AddListener( Add100Exp );
		AddMinutesPlayedButton.onClick.AddListener( Add30MinutesPlayed );
		StoreRatingButton.onClick.AddListener( ShowStoreRatingButton );

		DeletePlayerDataButotn.onClick.AddListener( OnDeletePlayerDataButtonClick );

		// The delegate binds to the singleton instance that exists now. RemoveListener in
		// OnDisable matches it only if that same instance is still current.
		PlayerPrefsLoad.onClick.AddListener( FSGSingleton<PlayerPreferencesManager>.Instance.LoadPlayerPrefs );
		PlayerPrefsSave.onClick.AddListener( FSGSingleton<PlayerPreferencesManager>.Instance.SavePlayerPrefChanges );

		PlayerStatsLoad.onClick.AddListener( FSGSingleton<PlayerStatisticsManager>.Instance.LoadPlayerStatistics );
		PlayerStatsSave.onClick.AddListener( FSGSingleton<PlayerStatisticsManager>.Instance.SavePlayerStatsChanges );
	}

	private void Update()
	{
		HandleDebugInput();

		if ( !_showUI )
		{
			return;
		}

		RefreshUITexts();
	}

	private void OnDisable()
	{
		DebugUI_Close.onClick.RemoveListener( ToggleUI );
		SendLogsButton.onClick.RemoveListener( SendLogs );
		Add100ExpButton.onClick.RemoveListener( Add100Exp );
		AddMinutesPlayedButton.onClick.RemoveListener( Add30MinutesPlayed );
		StoreRatingButton.onClick.RemoveListener( ShowStoreRatingButton );

		DeletePlayerDataButotn.onClick.RemoveListener( OnDeletePlayerDataButtonClick );

		// Guarded so that disabling during teardown does not dereference a singleton that no
		// longer exists.
		if ( FSGSingleton<PlayerPreferencesManager>.Instance != null )
		{
			PlayerPrefsLoad.onClick.RemoveListener( FSGSingleton<PlayerPreferencesManager>.Instance.LoadPlayerPrefs );
			PlayerPrefsSave.onClick.RemoveListener( FSGSingleton<PlayerPreferencesManager>.Instance.SavePlayerPrefChanges );
		}

		if ( FSGSingleton<PlayerStatisticsManager>.Instance != null )
		{
			PlayerStatsLoad.onClick.RemoveListener( FSGSingleton<PlayerStatisticsManager>.Instance.LoadPlayerStatistics );
			PlayerStatsSave.onClick.RemoveListener( FSGSingleton<PlayerStatisticsManager>.Instance.SavePlayerStatsChanges );
		}
	}

	/// <summary>
	/// Builds the status text anew each call. It lists room, master flag, ping and region when in a
	/// room, or lobby, ping and region when in a lobby. Otherwise it reports no connection. The
	/// environment line is always appended.
	/// </summary>
	void RefreshUITexts()
	{
		StringBuilder photonDebugTextSB = new StringBuilder();
		if ( PhotonNetwork.inRoom )
		{
			photonDebugTextSB.AppendLine( string.Format( "Network Room: {0}", PhotonNetwork.room ) );
			if ( PhotonNetwork.isMasterClient )
			{
				photonDebugTextSB.AppendLine( "Master Client" );
			}

			photonDebugTextSB.AppendLine( string.Format( "Ping: {0}", PhotonNetwork.GetPing() ) );
			photonDebugTextSB.AppendLine( string.Format( "Region: {0}", PhotonNetwork.PhotonServerSettings.PreferredRegion ) );
		}
		else if ( PhotonNetwork.insideLobby )
		{
			photonDebugTextSB.AppendLine( string.Format( "Network Lobby : {0}", PhotonNetwork.lobby ) );
			photonDebugTextSB.AppendLine( string.Format( "Ping: {0}", PhotonNetwork.GetPing() ) );
			photonDebugTextSB.AppendLine( string.Format( "Region: {0}", PhotonNetwork.PhotonServerSettings.PreferredRegion ) );
			
		}
		else
		{
			photonDebugTextSB.AppendLine( "Not Connected To Network" );
		}
		
		photonDebugTextSB.AppendLine( string.Format( "Environment: {0}", GameConstants.ENVIRONMENT ) );
		PhotonDebugText.text = photonDebugTextSB.ToString();
	}

	/// <summary>
	/// F12 toggles at once on each press. The touch path needs exactly four touches, of which
	/// exactly two lie in the right 20% of the width and in either the bottom or top 20% of the
	/// height. At 1920x1080 that means x &gt;= 1536 with y &lt;= 216 or y &gt;= 864. The else-if
	/// keeps a single touch from counting twice.
	/// </summary>
	void HandleDebugInput()
	{
		if ( CF2Input.GetKeyDown( KeyCode.F12 ) )
		{
			ToggleUI();
		}

		int touchCount = Input.touchCount;
		if ( touchCount == 4)
		{
			_validTouches = 0;
			foreach ( Touch touch in Input.touches )
			{
				Vector2 touchPosition = touch.position;

				if ( touchPosition.x >= _screenWidth * 0.8f && touchPosition.y <= _screenHeight * TOUCH_AREA_PERCENTAGE )
				{
					_validTouches++;
				}
				else if ( touchPosition.x >= _screenWidth * 0.8f && touchPosition.y >= _screenHeight * 0.8f )
				{
					_validTouches++;
				}
			}
			
			// Frames with four touches but the wrong corner count neither advance nor reset the
			// timer.
			if ( _validTouches == 2 )
			{
				_elapsedTimeSinceFirstTouch += Time.deltaTime;
				if ( _elapsedTimeSinceFirstTouch > TIME_TO_SHOW_DEBUG_UI )
				{
					ToggleUI();
					_elapsedTimeSinceFirstTouch = - 2f;	
				}
			}
		}
		else
		{
			_elapsedTimeSinceFirstTouch = 0f;
		}
	}

	/// <summary>
	/// The pause check tests for PlayerAPI but writes ApplicationManager, so with no PlayerAPI the
	/// overlay shows without pausing.
	/// </summary>
	private void ToggleUI()
	{
		_showUI = !_showUI;
		DebugUI_Blocker.SetActive( _showUI );
				
		if ( FSGSingleton<PlayerAPI>.Instance != null)
		{
			FSGSingleton<ApplicationManager>.Instance.IsPaused = _showUI;
		}
	}

	/// <summary>
	/// Removes statistics, the settings file and every PlayerPrefs key. It then closes the overlay
	/// if open, which also unpauses it.
	/// </summary>
	void OnDeletePlayerDataButtonClick()
	{
		FSGSingleton<PlayerStatisticsManager>.Instance.DeleteStatistics();
		FSGSingleton<PlayerPreferencesManager>.Instance.DeletePlayerSettingsFile();
		
		PlayerPrefs.DeleteAll();
		
		if ( _showUI )
		{
			ToggleUI();
		}
	}

	/// <summary>
	/// Missing id or name fall back to fixed text. The body carries "None" for both the email and
	/// the comment, and the subject embeds the app version and device name.
	/// </summary>
	void SendLogs()
	{
		string deviceName = FSGSingleton<ApplicationManager>.Instance.DeviceName;
		string playerPlayFabId = string.IsNullOrEmpty( FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayFabId ) ? "Not Logged In" : FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayFabId;
		string playerDisplayName = string.IsNullOrEmpty( FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName ) ? "Name Not Set" :  FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName;

		LogsServiceSubmissionRequest logSubmissionRequest = new LogsServiceSubmissionRequest
		{
			projectCode = "SC",
			serviceURL = GameConstants.DEBUG_MANAGER_LOG_SUBMISSION_URL,
			playerId = playerPlayFabId,
			playerDisplayName = playerDisplayName,
			body = string.Format( "Contact Email:{0}{1}{0}{0}Comment:{0}'{2}'", System.Environment.NewLine, "None", "None" ),
			subject = string.Format( "[DT-SC Logs - v{0}] - '{1}' '{2} - {3}'", Application.version, deviceName, "F12", "Debug" ),
		};
		FSGDebugManager.Instance.SendLogs( logSubmissionRequest );
		// Disabled for 15 seconds after each send so repeated taps do not send duplicate
		// submissions; the overlay may be destroyed before the wait ends.
		SendLogsButton.interactable = false;
		Timing.RunCoroutine( WaitThan( 15f, () =>
		{
			if ( SendLogsButton != null )
			{
				SendLogsButton.interactable = true;
			}
		} ) );
	}

	void Add30MinutesPlayed()
	{
		FSGSingleton<PlayerStatisticsManager>.Instance.Statistics.MinutesPlayed += 30;
		FSGSingleton<PlayerStatisticsManager>.Instance.SavePlayerStatsChanges();
	}

	void Add100Exp()
	{
		FSGSingleton<ExperienceManager>.Instance.AddPlayerExp( 100 );
	}

	void ShowStoreRatingButton()
	{
		FSGSingleton<RateAppManager>.Instance.ShowRateApp( true );
	}

	/// <summary>
	/// Waits through a MovementEffects timing yield, then invokes the callback, which must not be
	/// null.
	/// </summary>
	IEnumerator<float> WaitThan ( float waitTime, Action callback)
	{
		yield return Timing.WaitForSeconds( waitTime );
		
		callback.Invoke();
	}
	
}
