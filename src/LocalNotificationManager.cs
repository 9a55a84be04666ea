/*
 * Schedules and cancels Android local notifications through the EtceteraAndroid plugin,
 * remembering them across sessions in PlayerPrefs. The plugin id for each logical key is kept
 * under "LN"+key, and the set of active keys is stored comma-joined under "LNKEYS". When the app
 * pauses a comeback notification is scheduled, and on resume and in Awake the key list is
 * reloaded. An enabled flag, also persisted, blocks scheduling, and turning it off cancels every
 * tracked notification.
 */
using System.Collections.Generic;
using System.Text;
using FSG.Log;
using UnityEngine;


public class LocalNotificationManager : FSGSingleton<LocalNotificationManager>
{

	private List<string> _notificationKeys;
	private bool _localNotficationsEnabled;
	
	private const string LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX = "LN";
	private const string LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS = "LNKEYS";
	private const string COMEBACK_1_KEY = "Comeback1";
	private const string COMEBACK_1_TITLE = "Time to race!";
	private const string COMEBACK_1_SUBTITLE = "We missed you on the race track. Race now!";
	private const string COMEBACK_1_TICKER = "We missed you on the race track. Race now! ";
	private const string PLAYERPREFS_LOCALNOTIFICATION = "LocalNotifications";
	private const int SMALL_ICON_COLOR = -11624750;

	/// <summary>
	/// Setting the flag saves it as 1 or 0; turning it off also cancels every tracked notification.
	/// </summary>
	public bool LocalNotificationsEnabled {
		get { return _localNotficationsEnabled; } 
		set { _localNotficationsEnabled = value; 
			PlayerPrefs.SetInt(PLAYERPREFS_LOCALNOTIFICATION, value ? 1 : 0); 
			if(!value) 
			{
				CancelAllNotifications();
			}}
	}
	
	protected override void Awake()
	{
		base.Awake();

		// On the first run notifications default to enabled.
		if (!PlayerPrefs.HasKey(PLAYERPREFS_LOCALNOTIFICATION)) {
			PlayerPrefs.SetInt(PLAYERPREFS_LOCALNOTIFICATION, 1);
		}
		_localNotficationsEnabled = PlayerPrefs.GetInt (PLAYERPREFS_LOCALNOTIFICATION) == 1;

		NotificationLoadingFlow();
	}

	void OnApplicationPause(bool pause) {
		if (pause) {
			// The delay is three times the configured comeback timespan, and scheduling under the
			// same key replaces any pending comeback notification.
			ScheduleNotification (COMEBACK_1_KEY, 3d * GameConstants.LOCALNOTIFICATION_COMEBACKTIMER_TIMESPAN.TotalSeconds, COMEBACK_1_SUBTITLE, COMEBACK_1_TITLE, COMEBACK_1_TICKER);
		} else {
			NotificationLoadingFlow();
		}
	}

	/// <summary>
	/// Returns the plugin's notification id, or -1 when notifications are disabled. The delay is
	/// cast to long, so fractional seconds are dropped. An empty image falls back to the
	/// "largeicon" resource.
	/// </summary>
	public int ScheduleNotification(string key, double delayInSeconds, string subtitle, string title, string ticker, 
	                               string image = "", string sound = "")
	{
		//if local notifications are disabed, we don't need to do anything
		int localNotificationKey = -1;
		if (!_localNotficationsEnabled) {
			FSGDebug.Log("Notifications are Disabled");
			return localNotificationKey;
		}
		//if there is an existing message with the same key, we delete it first
		CancelNotification (key);


		Prime31.AndroidNotificationConfiguration config = new Prime31.AndroidNotificationConfiguration
			((long)delayInSeconds, title, subtitle, ticker) {
				largeIcon = (string.IsNullOrEmpty (image) ? "largeicon" : image),
				smallIcon = "smallicon",
				groupKey = "my-group",
				color = SMALL_ICON_COLOR
			};

		localNotificationKey = Prime31.EtceteraAndroid.scheduleNotification (config);
		PlayerPrefs.SetInt (LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX + key, localNotificationKey);
		// The earlier CancelNotification call removed any previous entry for this key, so a key
		// whose pref existed is not listed twice.
		_notificationKeys.Add(key);
		SaveLocalNotificationKeys();
		return localNotificationKey;
	}
	
	private void LoadNotifications()
	{
		//load local notification ids 
		if (PlayerPrefs.HasKey (LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS)) {
			// Splits the comma-joined string written by SaveLocalNotificationKeys.
			_notificationKeys = new List<string>(PlayerPrefs.GetString(LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS).Split(','));
		}
		else {
			_notificationKeys = new List<string>();
		}
	}
	
	//returns whether the notification with the given key was cancelled (there was one)
	private bool CancelNotification(string key)
	{
		// The key is treated as pending only if its plugin id pref exists; cancelling deletes that
		// pref, drops the key from the list and cancels the notification by id.
		if (PlayerPrefs.HasKey (LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX + key)) {
			int localNotificationKey = PlayerPrefs.GetInt(LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX + key);
			
			PlayerPrefs.DeleteKey(LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX + key);
			_notificationKeys.Remove(key);
			
			Prime31.EtceteraAndroid.cancelNotification(localNotificationKey);
			
			return true;	
		}
		
		return false;
	}
	
	private void CancelAllNotifications()
	{
		// Works on a copy because CancelNotification removes entries from _notificationKeys while
		// the loop runs.
		List<string> copy = new List<string>(_notificationKeys);
		for(int i=0; i<copy.Count; i++)
		{
			CancelNotification (copy[i]);
		}
	}
	
	private void SaveLocalNotificationKeys()
	{
		StringBuilder sb = new StringBuilder();

		for (int i=0; i<_notificationKeys.Count; i++) {
			sb.AppendFormat ("{0},", _notificationKeys[i]);
		}
		
		// Drops the trailing comma, so ["Comeback1"] becomes "Comeback1," and then "Comeback1",
		// which splits back into exactly the stored keys.
		sb.Remove (sb.Length-1, 1);
		
		PlayerPrefs.SetString (LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS, sb.ToString ());
	}
	
	private void NotificationLoadingFlow()
	{
		LoadNotifications ();
	}
}
