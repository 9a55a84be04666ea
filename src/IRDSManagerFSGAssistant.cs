/*
 * Connects the racing system's events to the game's UI, audio and Photon handling. OnEnable
 * subscribes the handlers and OnDisable removes them. Each car that is created gets a wrapper
 * component and a driver texture. Opponents are also registered with the UI tracker and added to
 * OtherPlayers. That list supports lookup by race position and is pruned when a Photon player
 * leaves, matched by nickname against driver name.
 */
using UnityEngine;
using System.Collections.Generic;
using FSG.Util;
using FSG.Log;

[RequireComponent(typeof(IRDSManager))]
public class IRDSManagerFSGAssistant : FSGSingleton<IRDSManagerFSGAssistant>
{

    #region Private Members
    IRDSManager _irdsManager;
    /// <summary>
    /// Holds opponents only; the player's car is never added.
    /// </summary>
    public List<AIAPI> OtherPlayers = new List<AIAPI>();
    #endregion

    protected override void Awake()
    {
        base.Awake();
        MonobehaviourHelpers.CheckComponentExists(this,ref _irdsManager);
    }

    void OnEnable()
	{
        IRDSPlaceCars.OnCarCreated += OnCarCreated;
        IRDSSoundController.OnAudioSourceCreated += OnAudioSourceCreated;
        // IRDSStatistics.instance must already exist when this component is enabled.
        IRDSStatistics.instance.onInitialCounting += OnCountdown ;
        IRDSStatistics.instance.onRaceStart += OnRaceStart;
        PhotonManager.OnOtherPlayerLeftEvent += OnOtherPlayerLeftRoom;
    }
    void OnDisable()
    {
        IRDSPlaceCars.OnCarCreated -= OnCarCreated;
        IRDSStatistics.instance.onRaceStart -= OnRaceStart;
        IRDSStatistics.instance.onInitialCounting -= OnCountdown;
        PhotonManager.OnOtherPlayerLeftEvent -= OnOtherPlayerLeftRoom;
        IRDSSoundController.OnAudioSourceCreated -= OnAudioSourceCreated;
    }

	void OnOtherPlayerLeftRoom(PhotonPlayer photonPlayer)
	{
        AIAPI playerToRemove = null;
        // If several drivers share the nickname, the last match in the list is the one removed.
        foreach(AIAPI player in OtherPlayers)
        {
            if (photonPlayer.NickName == player.CarControllerAiInstance.GetDriverName())
            {
                playerToRemove = player;
            }
        }

		if (playerToRemove != null)
		{
            FSGDebug.LogWarningFormat("Player {0} left room. Removing from active drivers.", playerToRemove.CarControllerAiInstance.GetDriverName());
			IRDSPlaceCars.instance.RemoveCar(playerToRemove.CarControllerAiInstance);
			OtherPlayers.Remove(playerToRemove);
		}
	}

	void OnRaceStart()
	{
        UIManager.Instance.InGameScreenUIInstance.HideCountdown();
	}

	void OnCountdown(int value)
	{
		// The countdown value is shifted down by one, so 3 shows as 2 and 1 shows as 0. A value of
		// 0 becomes -1 and is not shown.
		value -= 1;
        if(value >= 0)
		UIManager.Instance.InGameScreenUIInstance.UpdateCountdownValue(value);
	}


    /// <summary>
    /// Returns the first opponent at that position, or null. The player's own position also gives
    /// null because the player is not in OtherPlayers.
    /// </summary>
    public AIAPI GetPlayerAtPosition(int position)
    {

        foreach (AIAPI rd in OtherPlayers)
        {
            if (rd.RacePosition == position)
                return rd;
        }
        return null;
    }

    public void OnCarCreated(GameObject carGameObject, bool isPlayer)
    {
        if (isPlayer)
        {
            PlayerAPI player = carGameObject.AddComponent<PlayerAPI>();

            GameConstants.Driver myDriver = PlayerPreferencesManager.Instance.Prefs.Cars.GetDriverForCarType(PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType);
            // The texture depends on the driver assigned to the last played car type.
            Texture driverResouce = GameConstants.GetDriverResource(myDriver, PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType);

            player.SetTexturesTo(driverResouce);

        }
        else
        {

            AIAPI enemy = carGameObject.AddComponent<AIAPI>();
            UIManager.Instance.InGameScreenUIInstance.AddTracker(enemy);

            Texture driverTexture = null;

            // The AI driverName must be the exact name of a Driver member, because Enum.Parse here
            // is case-sensitive and throws otherwise. The texture uses the player's last played
            // car type.
            GameConstants.Driver aiDriver = (GameConstants.Driver)System.Enum.Parse(typeof(GameConstants.Driver), ( enemy.GetComponent<IRDSCarControllerAI>() ).driverName);
            driverTexture = GameConstants.GetDriverResource(aiDriver,PlayerPreferencesManager.Instance.Prefs.Cars.LastPlayedCarType);
            enemy.name = GameConstants.GetDriverData(aiDriver).RealName;
            enemy.SetTexturesTo(driverTexture);
            OtherPlayers.Add(enemy);
        }


    }
    public void OnAudioSourceCreated(AudioSource audioSource)
    {
        // Routes every vehicle sound through the SFX vehicle mixer group.
        audioSource.outputAudioMixerGroup = AudioManager.Instance.SFXVehicleChannel;
    }
}
