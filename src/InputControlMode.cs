/*
 * Links one UI toggle to one control mode. When the toggle turns on, the options screen is told to
 * switch to that mode.
 */
using FSG.Log;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Maps a visual Toggle to a specific GameConstants.ControlMode
/// for the RaceOptionsScreen
/// </summary>
public class InputControlMode : MonoBehaviour {
    public GameConstants.ControlMode ControlModeInstance;
    public Toggle InputControlModeToggle;

    private void OnEnable() {
        InputControlModeToggle.onValueChanged.AddListener(OnInputToggleValueChange);
    }

    private void OnDisable() {
        InputControlModeToggle.onValueChanged.RemoveListener(OnInputToggleValueChange);
    }

    private void OnInputToggleValueChange(bool state) {
        // Only the toggle turning on forwards its mode; a toggle turning off reports nothing.
        if (state) {
            FSGDebug.LogFormat("Changing control mode to {0}", ControlModeInstance);
            FSGSingleton<UIManager>.Instance.RaceOptionsUIInstance.UpdateSelectedInputMode(ControlModeInstance);
        }
    }
}
