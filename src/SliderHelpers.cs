using UnityEngine.UI;

namespace FSG.Util
{
    public static class SliderHelpers
    {
        /// <summary>
        /// Sets the value without firing onValueChanged: the listeners are set aside on a blank
        /// event while the value changes.
        /// </summary>
        public static void SilentValueChange(this Slider slider, float value)
        {
            Slider.SliderEvent listeners = slider.onValueChanged;
            slider.onValueChanged = new Slider.SliderEvent();
            slider.value = value;
            slider.onValueChanged = listeners;
        }
    }
}
