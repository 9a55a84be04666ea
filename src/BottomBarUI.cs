/*
 * Bottom bar of the scrollable main menu that fades its background in and out, moves a highlight
 * with the menu's scroll position, and turns keyboard commands into menu scrolling, selection and
 * a return to the home screen. Show starts the fade and, when showing, makes this the active input
 * handler. Update moves the highlight every frame while the bar is showing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BottomBarUI : UIScreen, InputManager.IInputHandler
{

    public Text AppVersionText;
    public CanvasGroup BottomBarUIBgCanvasGroup;
    public RectTransform HoveringSelectingRectTransform;

    private Coroutine _animateCoroutine;

    private void Awake()
    {
        this.IsShowing = true;

        this.CheckReferenceSet(this.AppVersionText);
        this.CheckReferenceSet(this.BottomBarUIBgCanvasGroup);
        this.CheckReferenceSet(this.HoveringSelectingRectTransform);


        this.AppVersionText.text = string.Format("V {0}", Application.version);
    }

    private void Update()
    {
        if (this.IsShowing)
        {
            // Maps the normalised position onto -300 to 300: 0 gives -300, 0.5 gives 0 and 1 gives
            // 300.
            float newXPos = FSGSingleton<UIManager>.Instance.ScrollableMainMenuInstance.NormalisedMenuPosition * 600f - 300f;
            this.HoveringSelectingRectTransform.transform.localPosition = new Vector2(newXPos, this.HoveringSelectingRectTransform.transform.localPosition.y);
        }

    }

    public void Show(bool state)
    {
        if (this.IsShowing == state)
        {
            return;
        }
        this.IsShowing = state;

        // A running fade is stopped first so two coroutines do not write the alpha at once.
        if (this._animateCoroutine != null)
        {
            this.StopCoroutine(this._animateCoroutine);
        }

        this._animateCoroutine = this.StartCoroutine(this.AnimateShowUI(state));
        this.SetFocus(state);
    }

    /// <summary>
    /// Only claims focus; passing false leaves the current input handler in place.
    /// </summary>
    public void SetFocus(bool state)
    {
        if (state)
        {
            FSGSingleton<InputManager>.Instance.CurrentActiveInputHandler = this;
        }
    }

    public void OnInputCommand(InputManager.Command command)
    {
        // Every command is ignored unless keyboard controls are on.
        if (!FSGSingleton<InputManager>.Instance.KeyboardControls)
        {
            return;
        }

        if (command == InputManager.Command.Left)
        {
            FSGSingleton<UIManager>.Instance.ScrollableMainMenuInstance.ScrollLeft();
        }
        else if (command == InputManager.Command.Right)
        {
            FSGSingleton<UIManager>.Instance.ScrollableMainMenuInstance.ScrollRight();
        }
        else if (command == InputManager.Command.Up)
        {
            FSGSingleton<UIManager>.Instance.ScrollableMainMenuInstance.OnInputCommandUp();
            FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.select, null);
        }
        else if (command == InputManager.Command.Escape)
        {
            FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.HomeScreen);
        }

    }

    public GameObject GetSelectedGameObject()
    {
        return null;
    }

    /// <summary>
    /// Steps the alpha by TimeBetweenRefresh rather than by measured time: with TimeToShow 0.5 and
    /// a refresh of 0.1 it shows 0, 0.2, 0.4, 0.6 and 0.8 before the loop ends (float rounding can
    /// add one more step). A zero duration skips the loop.
    /// </summary>
    private IEnumerator AnimateShowUI(bool state)
    {
        float elapsedTimeAnimation = 0f;
        float timeToAnimate = (state) ? this.TimeToShow : this.TimeToHide;


        // The background button is enabled before fading in, and disabled only after a fade out
        // ends.
        if (state)
        {
            this.MainBackgroundButton.gameObject.SetActive(true);
            this.BottomBarUIBgCanvasGroup.alpha = 0f;
            AppVersionText.text = string.Format("V {0}", Application.version);

        }

        while (elapsedTimeAnimation < timeToAnimate)
        {
            float delta = elapsedTimeAnimation / timeToAnimate;
            this.BottomBarUIBgCanvasGroup.alpha = (state) ? delta : 1f - delta;
            elapsedTimeAnimation += this.TimeBetweenRefresh;

            yield return new WaitForSeconds(this.TimeBetweenRefresh);
        }

        this.BottomBarUIBgCanvasGroup.alpha = 1f;

        if (!state)
        {
            this.MainBackgroundButton.gameObject.SetActive(false);
        }

    }
}
