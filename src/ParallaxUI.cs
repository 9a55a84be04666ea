/*
 * Slides six layered background images sideways as the main menu scrolls, which gives a parallax
 * effect. On the first Update where the scrollable menu exists, it records each layer's starting
 * local position. After that, each frame where the menu's scroll percentage has changed, it moves
 * every layer to its start x minus its travel distance times the percentage, keeping y unchanged.
 * Show only toggles the visibility flag and the background button.
 */
using UnityEngine;

public class ParallaxUI : UIScreen
{
    /// <summary>
    /// Once true, the start positions are never read again.
    /// </summary>
    private bool _isInit;
    
    /// <summary>
    /// Offsets are always applied to these saved starts rather than to the current position, so
    /// movement never accumulates between frames.
    /// </summary>
    private Vector2 _parallax1Pos;
    private Vector2 _parallax2Pos;
    private Vector2 _parallax3Pos;
    private Vector2 _parallax4Pos;
    private Vector2 _parallax5Pos;
    private Vector2 _parallax6Pos;
    
    /// <summary>
    /// Starts at 0, so while the percentage stays near 0 no layer is moved, which matches their
    /// start positions anyway.
    /// </summary>
    private float _previousScrollValue;

    [Header("Rect Transforms to Move")]
    [Tooltip("Parallax 1 is the foreground image")]
    public RectTransform Parallax1;
    public RectTransform Parallax2;
    public RectTransform Parallax3;
    public RectTransform Parallax4;
    public RectTransform Parallax5;
    public RectTransform Parallax6;

    [Header("Move distances")]
    [Tooltip("Parallax 1 is the foreground image - so it should move more than an object further back")]
    public float Parallax1XDistanceToTravel = 650;
    public float Parallax2XDistanceToTravel = 1500;
    public float Parallax3XDistanceToTravel = 650;
    public float Parallax4XDistanceToTravel = 1500;
    public float Parallax5XDistanceToTravel = 650;
    public float Parallax6XDistanceToTravel = 1500;
    #region MonoBehaviour methods
    

    private void Update()
    {
        // Both the position capture and the movement wait until the menu exists.
        if (TORBENIASingleton<UIManager>.Instance.ScrollableMainMenuInstance == null)
        {
            return;
        }

        //get starting positions once
        if (!_isInit)
        {
            _parallax1Pos = Parallax1.localPosition;
            _parallax2Pos = Parallax2.localPosition;
            _parallax3Pos = Parallax3.localPosition;
            _parallax4Pos = Parallax4.localPosition;
            _parallax5Pos = Parallax5.localPosition;
            _parallax6Pos = Parallax6.localPosition;

            _isInit = true;
        }

        //get scroll percentage
        float scrollPercentage = TORBENIASingleton<UIManager>.Instance.ScrollableMainMenuInstance.ScrollPercentage;

        //if it's same as last update, try again when one has changed
        if (Mathf.Approximately(scrollPercentage, _previousScrollValue))
        {
            return;
        }

        _previousScrollValue = scrollPercentage;

        // The negated percentage means scrolling forward moves layers toward negative x. For
        // example, a start x of 100 at 0.2 gives 100 + 650 × -0.2 = -30.
        Parallax1.localPosition = new Vector2(_parallax1Pos.x + (Parallax1XDistanceToTravel * -scrollPercentage), _parallax1Pos.y);
        Parallax2.localPosition = new Vector2(_parallax2Pos.x + (Parallax2XDistanceToTravel * -scrollPercentage), _parallax2Pos.y);
        Parallax3.localPosition = new Vector2(_parallax3Pos.x + (Parallax3XDistanceToTravel * -scrollPercentage), _parallax3Pos.y);
        Parallax4.localPosition = new Vector2(_parallax4Pos.x + (Parallax4XDistanceToTravel * -scrollPercentage), _parallax4Pos.y);
        Parallax5.localPosition = new Vector2(_parallax5Pos.x + (Parallax5XDistanceToTravel * -scrollPercentage), _parallax5Pos.y);
        Parallax6.localPosition = new Vector2(_parallax6Pos.x + (Parallax6XDistanceToTravel * -scrollPercentage), _parallax6Pos.y);
    }
    #endregion //MonoBehaviour methods

    #region public methods
    public void Show(bool state)
    {
        if (IsShowing == state)
        {
            return;
        }

        IsShowing = state;
        MainBackgroundButton.gameObject.SetActive(state);
    }
    #endregion //public methods
}
