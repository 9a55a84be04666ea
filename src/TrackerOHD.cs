/*
 * Drives a single floating nameplate showing a placement number and a name, shown or hidden
 * through a CanvasGroup's alpha. Awake checks references and caches the RectTransforms of the
 * group and the name text. SetPlayerName resizes the plate only when the name changes, widening
 * the name box, the container and the arrow wings in step with the name's length.
 */
using UnityEngine;
using UnityEngine.UI;
using FSG.Util;

public class TrackerOHD : MonoBehaviour
{
    public Text PlayerNameText;
    public Text PlacementText;

    public RectTransform ArrowBodyRectTransforms;
    public RectTransform[] ArrowWingsRectTransforms;

    private RectTransform _containerTransform;
    private CanvasGroup _containerCanvasGroup;
    private RectTransform _playerNameTransform;

    /// <summary>
    /// Cached so repeated calls with the same name skip the resize work.
    /// </summary>
    private string _currentPlayerName = string.Empty;
    private float _newPlayerNameWidth = MIN_NAMEPLATE_LENGTH;

    private const int MIN_CHARS_IN_NAME = 5;
    private const int MAX_CHARS_IN_NAME = 27;
    private const float MIN_NAMEPLATE_LENGTH = 40.0f;
    private const float MAX_NAMEPLATE_LENGTH = 145.0f;
    private const float POSITION_TEXT_SIZE = 15.0f;

    private void Awake()
    {
        MonobehaviourHelpers.CheckReferenceSet<Text>(this, PlacementText);
        MonobehaviourHelpers.CheckReferenceSet<Text>(this, PlayerNameText);
        MonobehaviourHelpers.CheckComponentExists<CanvasGroup>(this, ref _containerCanvasGroup);

        // The container is the CanvasGroup's own object, so SetPosition and SetAlpha act on the
        // same plate.
        _containerTransform = _containerCanvasGroup.GetComponent<RectTransform>();
        _playerNameTransform = PlayerNameText.GetComponent<RectTransform>();
    }

    public void SetPlayerName(string playerName)
    {
        if (string.Compare(_currentPlayerName, playerName) != 0) //Is new player name different from the old name?
        {
            _currentPlayerName = playerName;
            PlayerNameText.text = playerName;
            UpdatePlayerNameSize(playerName);
        }
    }

    public void SetAlpha(float alpha)
    {
        _containerCanvasGroup.alpha = alpha;
    }

    public void SetPosition(Vector3 position)
    {
        _containerTransform.position = position;
    }

    public void SetPlacementText(int placement)
    {
        PlacementText.text = placement.ToString();
    }

    private void UpdatePlayerNameSize(string playerName)
    {
        // Linear map of name length from 5–27 characters onto 40–145 width: 16 characters gives 40
        // + (11/22)*105 = 92.5; shorter or longer names are clamped below.
        _newPlayerNameWidth = MIN_NAMEPLATE_LENGTH + (((float)playerName.Length - MIN_CHARS_IN_NAME) / (MAX_CHARS_IN_NAME - MIN_CHARS_IN_NAME) * (MAX_NAMEPLATE_LENGTH - MIN_NAMEPLATE_LENGTH)); 
        _newPlayerNameWidth = Mathf.Max(_newPlayerNameWidth, MIN_NAMEPLATE_LENGTH);
        _newPlayerNameWidth = Mathf.Min(_newPlayerNameWidth, MAX_NAMEPLATE_LENGTH);


        // The container is 15 wider than the name box to fit the placement text, e.g. 92.5 becomes
        // 107.5.
        _containerTransform.sizeDelta = new Vector2(_newPlayerNameWidth + POSITION_TEXT_SIZE, _containerTransform.sizeDelta.y);
        _playerNameTransform.sizeDelta = new Vector2(_newPlayerNameWidth, _playerNameTransform.sizeDelta.y);

        // Each wing fills half the width left beside the arrow body; with a container of 107.5 and
        // a body of 20, each wing is 43.75 wide.
        float newWingSpan = (_containerTransform.sizeDelta.x - ArrowBodyRectTransforms.sizeDelta.x) * 0.5f;

        foreach (RectTransform arrowWingsRectTransform in ArrowWingsRectTransforms)
        {
            arrowWingsRectTransform.sizeDelta = new Vector2(newWingSpan, arrowWingsRectTransform.sizeDelta.y);
        }
    }
}
