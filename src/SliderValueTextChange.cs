/*
 * Writes the slider's value into a Text through a format template whenever the slider moves.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderValueTextChange : MonoBehaviour
{
    public Text TextAreaToPlace;
    public string TextTemplate;

    private Slider _slider;

    void Awake()
    {
        this.CheckReferenceSet(TextAreaToPlace);
        this.CheckComponentExists(out _slider);
        _slider.onValueChanged.AddListener(UpdateText);
    }

    public void UpdateText(float value )
    {
        // TextTemplate places the value with {0}; for example, "{0:0}%" shows 42 as 42%.
        TextAreaToPlace.text = string.Format(TextTemplate, value); 
    }
}
