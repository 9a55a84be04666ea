/*
 * Base state shared by screens: a showing flag, an animation flag, a background button and
 * show/hide timing values.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScreen : MonoBehaviour
{
    public bool IsShowing { get; protected set; }

    protected bool IsAnimatingInOut = false;

    public Button MainBackgroundButton = null;

    protected float TimeBetweenRefresh = 0.05f;
    public float TimeToShow = 2.0f;
    public float TimeToHide = 1.0f;
}
