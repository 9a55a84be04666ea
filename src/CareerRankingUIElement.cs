/*
 * Drives one row of the career standings board, showing a driver's name, points total and rank,
 * and tweening the points and the row's position. A caller fills the row with SetValues, then may
 * start AnimatePoints, which counts the total up, and AnimatePosition, which slides the row to a
 * new spot. Update advances both tweens each frame from their own timers and flags, so the two can
 * run together. The rank shown is taken from the row's sibling index in its parent, so the order
 * of rows in the hierarchy decides the numbers.
 */
using FSG;
using FSG.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CareerRankingUIElement : MonoBehaviour
{
    public Text PointDeltaText;

    public Text DriverNameText;
    public Text FinishPositionText;
    public Text RankingPositionText;

    public Animator AnimatorInstance;

    public Sprite PlayerPositionElementSprite;
    public Sprite SecondPositionElementSprite;

    public Color AINameTextColor = Color.white;
    public Color PlayerNameTextColor = Color.black;

    private Image _bgImage;
    private Outline _nameOutline;

    private int _currentPoint;
    private int _previousPoint;

    private int _targetPoints;
    private int _startingPoints = 0;

    private bool _isAnimatingPoints = false;
    private float _elapsedTimeAnimatingPoints = 0f;

    private const float TIME_TO_ANIMATE_POINTS = 0.5f;

    private Vector2 _targetPosition;
    private Vector2 _startingPosition;

    private bool _isAnimatingPosition = false;
    private float _elapsedTimeAnimatingPosition = 0f;

    private const float TIME_TO_ANIMATE_POSITION = 0.5f;

    private void Awake()
    {
        MonobehaviourHelpers.CheckReferenceSet<Text>(this, PointDeltaText);
        MonobehaviourHelpers.CheckReferenceSet<Text>(this, DriverNameText);
        MonobehaviourHelpers.CheckReferenceSet<Animator>(this, AnimatorInstance);
        MonobehaviourHelpers.CheckReferenceSet<Text>(this, FinishPositionText);
        MonobehaviourHelpers.CheckReferenceSet<Text>(this, RankingPositionText);
        MonobehaviourHelpers.CheckReferenceSet<Sprite>(this, PlayerPositionElementSprite);
        MonobehaviourHelpers.CheckReferenceSet<Sprite>(this, SecondPositionElementSprite);
    }

    // Use this for initialization
    private void Start ()
    {
        // The sibling index starts at zero, so the first child shows rank 1.
        UpdateRankingPosition(transform.GetSiblingIndex() + 1);
    }

    private void Update()
    {
        // The points tween runs over half a second, set by TIME_TO_ANIMATE_POINTS.
        if (_isAnimatingPoints)
        {
            _elapsedTimeAnimatingPoints += UnityEngine.Time.deltaTime;

            if (_elapsedTimeAnimatingPoints < TIME_TO_ANIMATE_POINTS)
            {
                var t = Mathf.Clamp01(_elapsedTimeAnimatingPoints / TIME_TO_ANIMATE_POINTS);
                // The delta label grows from zero to 1.25 times its size during the count, then
                // snaps back to 1 when the tween ends.
                PointDeltaText.transform.localScale = new Vector2(t * 1.25f, t * 1.25f);

                // For example, a start of 10, a target of 18 and 0.25 s elapsed gives t = 0.5 and
                // a shown value of 14.
                _currentPoint = Mathf.RoundToInt(Mathf.Lerp(_startingPoints, _targetPoints, t));

                // Plays the tick sound only when the rounded value changes, not on every frame.
                if (_previousPoint != _currentPoint)
                {
                    _previousPoint = _currentPoint;
                    FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.pointsupdate, null);
                }

                FinishPositionText.text = string.Format("<size=15>{0:0}</size>", _currentPoint);


            }
            else
            {
                // The final frame writes the exact target, so rounding never leaves the display
                // short.
                _isAnimatingPoints = false;

                PointDeltaText.transform.localScale = Vector2.one;
                FinishPositionText.text = string.Format("<size=12>{0:0}</size>", _targetPoints);
            }
        }

        if (_isAnimatingPosition)
        {
            _elapsedTimeAnimatingPosition += UnityEngine.Time.deltaTime;
            if (_elapsedTimeAnimatingPosition < TIME_TO_ANIMATE_POINTS)
            {
                // Vector2.Lerp clamps its factor, so the row cannot pass the target before the
                // snap below.
                transform.localPosition = Vector2.Lerp(_startingPosition, _targetPosition, _elapsedTimeAnimatingPosition / TIME_TO_ANIMATE_POSITION);
            }
            else
            {
                // animation is done
                _isAnimatingPosition = false;

                // resume play animations
                AnimatorInstance.enabled = true;

                // Undoes the 1.15 enlargement set in AnimatePosition and places the row exactly on
                // the target.
                transform.localScale = UnityEngine.Vector3.one;
                transform.localPosition = _targetPosition;
            }
        }
    }

    /// <summary>
    /// Fills the row for one driver, picks the player or AI styling, and shows the row.
    /// </summary>
    public void SetValues(string driverName, int totalPoints)
    {
        ResetPointsDeltaText();

        _bgImage = GetComponent<Image>();
        _nameOutline = DriverNameText.GetComponent<Outline>();

        // The player is stored under CareerModeManager.PlayerTag, but the row shows the name from
        // the player's preferences instead.
        bool isPlayer = (string.Equals(driverName, CareerModeManager.PlayerTag));

        _nameOutline.enabled = !isPlayer;
        DriverNameText.text = isPlayer ? PlayerPreferencesManager.Instance.Prefs.Settings.PlayerName : driverName;
        // The total is written as a plain integer so that AnimatePoints can parse it back as its
        // start value.
        FinishPositionText.text = totalPoints.ToString();

        DriverNameText.color = isPlayer ? PlayerNameTextColor : AINameTextColor;
        _bgImage.sprite = isPlayer ? PlayerPositionElementSprite : SecondPositionElementSprite;

        UpdateRankingPosition(transform.GetSiblingIndex() + 1);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Starts counting from the total now shown up to newPointsValue.
    /// </summary>
    public void AnimatePoints(int newPointsValue)
    {
        _startingPoints = 0;

        _isAnimatingPoints = true;

        _targetPoints = newPointsValue;
        _elapsedTimeAnimatingPoints = 0;

        // If the text is not a plain integer, such as the size-tagged text that Update writes,
        // TryParse outputs 0 and the count starts from zero.
        int.TryParse(FinishPositionText.text, out _startingPoints);

        var delta = newPointsValue - _startingPoints;

        // A rise from 10 to 18 shows "+8" with a small plus sign; no change or a drop clears the
        // label.
        if (delta > 0)
        {
            PointDeltaText.text = string.Format("<size=11>+</size>{0}", delta);
        }
        else
        {
            PointDeltaText.text = string.Empty;
        }
    }

    public void AnimatePosition(Vector2 targetPosition)
    {
        ResetPointsDeltaText();        

        // pause play animations
        _isAnimatingPosition = true;
        // Turning off the Animator keeps it from writing over the transform while the row moves;
        // Update turns it back on at the end.
        AnimatorInstance.enabled = false;

        _targetPosition = targetPosition;
        _elapsedTimeAnimatingPosition = 0;
        // The start is taken from the row's current place, so calling this again mid-slide
        // continues from where the row is.
        _startingPosition = transform.localPosition;

        transform.localScale = new Vector3(1.15f,1.15f,1.0f);
    }

    public void ResetPointsDeltaText()
    {
        PointDeltaText.text = string.Empty;
    }

    public void UpdateRankingPosition(int targetPosition)
    {
        RankingPositionText.text = string.Format("{0}", targetPosition);
    }
}
