/*
 * Fills one leaderboard row with its position, name and time, and marks the local player's row
 * with a different background. The availability flag shows or hides the row, with available rows
 * hidden.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the UI configuration for an entry on the leaderboard
/// </summary>
public class LeaderboardEntryUI : MonoBehaviour {
    public Text NameText;
    public Text PositionText;
    public Text TimeText;
    public Image BackgroundImage;
    public Sprite PlayerBackground;
    public Sprite OthersBackground;

    private bool _isAvailable;
    /// <summary>
    /// Stays -1 until Setup runs, so a row that was never filled can be told apart.
    /// </summary>
    private int _position = -1;

    public int Position => _position;
    public bool IsAvailable {
        get { return _isAvailable; }
        set {
            _isAvailable = value;
            // The visibility is the inverse of the flag: marking a row available hides it, and
            // marking it unavailable shows it.
            gameObject.SetActive(!value);
        }
    }

    private void Awake() {
        MonobehaviourHelpers.CheckReferenceSet(this, NameText);
        MonobehaviourHelpers.CheckReferenceSet(this, PositionText);
        MonobehaviourHelpers.CheckReferenceSet(this, TimeText);
        MonobehaviourHelpers.CheckReferenceSet(this, BackgroundImage);
        MonobehaviourHelpers.CheckReferenceSet(this, PlayerBackground);
        MonobehaviourHelpers.CheckReferenceSet(this, OthersBackground);
    }

    public void Setup(int placement, string playerName, string time) {
        _position = placement;
        NameText.text = playerName;
        // The placement is zero-based and is shown 1-based, so 0 displays as "1".
        PositionText.text = (placement + 1).ToString();
        TimeText.text = time;
        // The player's row is chosen by an exact match of the name with the saved player name, so
        // another entry with the same name would also get the player background.
        BackgroundImage.sprite = playerName == FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.PlayerName
            ? PlayerBackground
            : OthersBackground;
    }
}
