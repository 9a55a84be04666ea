/*
 * A track button on the leaderboard screen. SetUp stores the track, hooks up the click and sets
 * the track icon; a click then asks the leaderboards screen to show that track and plays a click
 * sound.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Allow the user to show the leaderboard for the selected track
/// </summary>
[RequireComponent(typeof(Button))]
public class LeaderboardTrackSelectionButton : MonoBehaviour {
    public Image ImageLocation;

    private GameConstants.Tracks _track;
    private Button _buttonComponent;

    /// <summary>
    /// The button lookup and reference checks happen here rather than in Awake, so SetUp must run
    /// before the button is clicked.
    /// </summary>
    public void SetUp(GameConstants.Tracks track) {
        MonobehaviourHelpers.CheckComponentExists(this, ref _buttonComponent);
        MonobehaviourHelpers.CheckReferenceSet(this, ImageLocation);
        _track = track;

        _buttonComponent.onClick.AddListener(OnButtonClicked);
        ImageLocation.sprite = FSGSingleton<UIManager>.Instance.GetSpriteForTrack(track, UIManager.TrackIconType.Transparent);
    }

    private void OnButtonClicked() {
        FSGSingleton<UIManager>.Instance.LeaderboardsUInstance.ShowLeaderboard(_track);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.click, null);
    }
}
