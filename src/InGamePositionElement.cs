/*
 * Fills one row of an in-race position list with a finishing position and driver name. The local
 * player's row gets its own sprite and text colour, and in multiplayer any name not found in
 * Photon's current player list gets a " - DC" suffix.
 */
using UnityEngine;
using UnityEngine.UI;
using FSG.Util;

public class InGamePositionElement : MonoBehaviour
{
    private Image _bgImage;
    private Outline _nameOutline;

    public Text DriverNameText;
    public Text FinishPositionText;

    public Sprite PlayerPositionElementSprite, SecondPositionElementSprite;
    public Color AINameTextColor = Color.white, PlayerNameTextColor = Color.black;

    private void Awake()
    {
        this.CheckComponentExists( out _bgImage );

        this.CheckReferenceSet( DriverNameText );
        this.CheckReferenceSet( FinishPositionText );

        this.CheckReferenceSet( PlayerPositionElementSprite );        
        this.CheckReferenceSet( SecondPositionElementSprite );
    }

    /// <summary>
    /// Any number is printed as given, for example 3 gives "3". The local player is found by exact,
    /// case-sensitive comparison with the saved PlayerName. The row activates itself at the end.
    /// </summary>
    public void SetValues( int numberValue, string driverName )
    {
		bool isMultiplayerRace = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.MultiPlayer;
		// In a multiplayer race every non-empty name starts out marked as disconnected, and the
		// loop clears the mark when a connected player's NickName matches. For example, "Driver2"
		// with no matching player is shown as "Driver2 - DC".
		bool disconnectedPlayer = isMultiplayerRace && driverName != InGameScreenUI.EMPTY_DRIVER_NAME;
		if (disconnectedPlayer) // in a multiplayer race and not empty position
		{
			// this avoids a bug where other driver names become "disconnected"
			// when the server looses the connection with their client
			foreach (var player in PhotonNetwork.playerList)
			{
				if (player.NickName == driverName) // its an actually connected player 
				{
					disconnectedPlayer = false;
				}
			}

		}

        _nameOutline = DriverNameText.GetComponent<Outline>();

        bool isPlayer = string.Equals( driverName, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName );

		_bgImage.sprite = isPlayer ? PlayerPositionElementSprite : SecondPositionElementSprite;

		DriverNameText.text = disconnectedPlayer ? driverName + " - DC" : driverName;
        DriverNameText.color = isPlayer ? PlayerNameTextColor : AINameTextColor;
        // The outline is fetched again on every call and shown only on other drivers' names.
        _nameOutline.enabled = !isPlayer;

        FinishPositionText.text = numberValue.ToString();

        gameObject.SetActive( true );
    }
}
