/*
 * Applies the saved sound-effect and music volume settings to an audio mixer when the scene
 * starts. Each 0–100 setting is mapped through one shared response curve onto the mixer's value
 * range.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioSetupOnStartUp : MonoBehaviour
{
    // Serialized Public
    public AnimationCurve AudioCurve;

    public AudioMixer AudioMixerInstance;

    // Unity
    private void Start()
    {
        // Missing preferences fall back to 50, the middle of the 0–100 scale.
        SetSFXVolume(PlayerPrefs.GetFloat("SFX_VOLUME_KEY", 50f));
        SetMusicVolume(PlayerPrefs.GetFloat("MUSIC_VOLUME_KEY", 50f));
    }

    public void SetSFXVolume(float value)
    {
        // Values outside 0–100 clamp, so 150 acts as 100 and the curve is only ever sampled
        // between 0 and 1.
        float normalizedValue = Mathf.InverseLerp(0f, 100f, value);

        float adjustedValue = Mathf.Lerp(GameConstants.MIXER_MIN_VALUE, GameConstants.MIXER_MAX_VALUE,
            AudioCurve.Evaluate(normalizedValue));

        AudioMixerInstance.SetFloat("SFX", adjustedValue);
    }

    public void SetMusicVolume(float value)
    {
        float normalizedValue = Mathf.InverseLerp(0f, 100f, value);

        float adjustedValue = Mathf.Lerp(GameConstants.MIXER_MIN_VALUE, GameConstants.MIXER_MAX_VALUE,
            AudioCurve.Evaluate(normalizedValue));

        AudioMixerInstance.SetFloat("Music", adjustedValue);
    }
}
