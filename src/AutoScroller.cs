/*
 * Scrolls a ScrollRect from top to bottom one step per frame while no touch is active, then stops
 * until the component is enabled again.
 */
using ControlFreak2;
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class AutoScroller : MonoBehaviour
{
    public float AutoScrollSpeed = 0.001f; 

    private ScrollRect _scrollRectInstance;
    private bool _stopAnimating;

    void Awake()
    {
        this.CheckComponentExists(out _scrollRectInstance);
    }

    void OnEnable()
    {
        _stopAnimating = false;
        _scrollRectInstance.verticalNormalizedPosition = 1f;
    }

    void Update()
    {
        if (CF2Input.touchCount == 0 && !_stopAnimating)
        {
            // Steps are per frame, not per second: at 0.001 a full scroll takes 1000 untouched
            // frames.
            _scrollRectInstance.verticalNormalizedPosition = Mathf.Clamp01(_scrollRectInstance.verticalNormalizedPosition - AutoScrollSpeed);

            if (_scrollRectInstance.verticalNormalizedPosition == 0)
                _stopAnimating = true;
        }
    }
}
