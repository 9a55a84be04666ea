/*
 * Styles a UI toggle's title text from its on, off and non-interactable states and gives
 * subclasses two hooks. Start records the toggle's initial value, styles the text, then calls
 * SetDefaultState. Later changes arrive through the onValueChanged listener that OnEnable adds and
 * OnDisable removes. Only a change to on calls HandleOnState and plays the snap sound.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

public class BarElementBase : MonoBehaviour
{
    public Text TitleText;
    public int FontSizeWhenSelected = 22;
    public int FontSizeWhenUnSelected = 16;
    public int FontSizeWhenNotInteractable = 16;
    public Color FontColorWhenSelected;
    public Color FontColorWhenUnSelected;
    public Color FontColorWhenNotInteractable;

    /// <summary>
    /// Last value seen from the toggle; a notification that repeats it is ignored.
    /// </summary>
    private bool _isOn;

    private Toggle _toggleComponent;

    public Toggle ToggleButton
    {
        get
        {
            return this._toggleComponent;
        }
    }
    private void Awake()
    {
        this.CheckReferenceSet(this.TitleText);
        this.CheckComponentExists(ref this._toggleComponent);
    }

    protected virtual void Start()
    {
        // The initial value is only recorded, so an element that starts on does not run
        // HandleOnState or play the sound.
        this._isOn = this.ToggleButton.isOn;
        UpdateVisualsOnToggle();
        SetDefaultState();

    }
    private void OnEnable()
    {
        this.ToggleButton.onValueChanged.AddListener(this.OnToggleValueChanged);
    }

    private void OnDisable()
    {
        this.ToggleButton.onValueChanged.RemoveListener(this.OnToggleValueChanged);
    }

    private void OnToggleValueChanged(bool state)
    {
        if (this._isOn != state)
        {
            this._isOn = state;
            UpdateVisualsOnToggle();
            if (this._isOn)
            {
                HandleOnState();
                FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.snap, null);
            }

        }
    }
    protected virtual void SetDefaultState()
    {

    }

    protected virtual void HandleOnState()
    {

    }

    /// <summary>
    /// A non-interactable toggle gets its own size and color whatever its on state; subclasses call
    /// this after changing interactable so the text matches.
    /// </summary>
    protected void UpdateVisualsOnToggle()
    {
        if (this.ToggleButton.interactable)
        {
            this.TitleText.fontSize = (this._isOn) ? FontSizeWhenSelected : FontSizeWhenUnSelected;
            this.TitleText.color = (this._isOn) ? FontColorWhenSelected : FontColorWhenUnSelected;

        }
        else
        {
            this.TitleText.fontSize = FontSizeWhenNotInteractable;
            this.TitleText.color = FontColorWhenNotInteractable;
        }
    }
}
