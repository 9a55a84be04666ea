/*
 * Base behaviour for a filter row: Awake checks the inspector references, and OnEnable and
 * OnDisable add and remove OnToggleValueChanged on OnOffToggle, so it only runs while the row is
 * enabled. The base handler plays the click sound when turned on and the back sound when turned
 * off.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FilterElementHandler : MonoBehaviour
{
    public Sprite OnState;
    public Sprite OffState;

    public Toggle OnOffToggle;
    public Toggle ToggleInstance;
    public Image OnOffToggleImage;

    protected void Awake()
    {
        this.CheckReferenceSet(this.OnState);
        this.CheckReferenceSet(this.OffState);
        this.CheckReferenceSet(this.OnOffToggle);
        this.CheckReferenceSet(this.ToggleInstance);
        this.CheckReferenceSet(this.OnOffToggleImage);
    }

    private void OnEnable()
    {
        this.OnOffToggle.onValueChanged.AddListener(this.OnToggleValueChanged);
    }

    private void OnDisable()
    {
        this.OnOffToggle.onValueChanged.RemoveListener(this.OnToggleValueChanged);
    }

    protected virtual void OnToggleValueChanged(bool state)
    {
        FSGSingleton<AudioManager>.Instance.PlaySound(state ? SoundNames.click : SoundNames.back);
    }

    /// <summary>
    /// Empty hook; FilterCarElementHandler overrides it to load saved state.
    /// </summary>
    public virtual void Init()
    {
    }
}
