/*
 * Drives crowd noise volume from the player's race progress and tire skid. The crowd is louder
 * near the start and end of the race and during heavy skids, and fades to silence while paused.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CrowdAudioSource : MonoBehaviour
{
    private AudioSource _audioSource;

    [Range(0, 1)]
    public float BeginningOfRacePercentage = 0.1f;

    [Range(0, 1)]
    public float EndOfRacePercentage = 0.9f;

    [Range(2, 5)]
    public float SkidValueToCheer = 3.5f;

    [Range(0.1f, 1.0f)]
    public float MinVolumeMultiplier = 0.3f;

    private const float MAX_VOLUME = 0.35f;
    private const float FADE_OUT_SPEED = 0.02f;
    private const float MAX_MULTIPLIER = 1.0f;

    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
        _audioSource.volume = 0;
    }

    private void Update()
    {
        if (PlayerAPI.Instance == null || PlayerAPI.Instance.VehicleAudioInstance == null)
            return;

        float targetVolume = 0.0f;
        if (!ApplicationManager.Instance.IsPaused)
        {
            int currentLap = PlayerAPI.Instance.CurrentLap;
            float skidValue = PlayerAPI.Instance.VehicleAudioInstance.SkidRatioValue;

            // For example, lap 1 of 10 gives 0.1, which counts as the beginning with the default
            // 0.1 threshold.
            float racePercentage = (currentLap / (IRDSStatistics.totalLaps * 1.0f));
            float skidValueMultiplier = skidValue > SkidValueToCheer ? MAX_MULTIPLIER : MinVolumeMultiplier;
            float racePercentageMultiplier = racePercentage <= BeginningOfRacePercentage ||
                                             racePercentage >= EndOfRacePercentage
                ? MAX_MULTIPLIER
                : MinVolumeMultiplier;

            // With the defaults, the loudest volume is 0.35 and the quietest is 0.35 × 0.3 × 0.3 =
            // 0.0315.
            targetVolume = MAX_VOLUME * racePercentageMultiplier * skidValueMultiplier;

        }

        // Mathf.Lerp clamps its factor to 1, so after the first three seconds a rising target is
        // reached at once. Falling volume, and rising volume during those first seconds, move only
        // 2% of the gap per frame.
        float multiplier = Time.timeSinceLevelLoad < 3.0f ? FADE_OUT_SPEED : int.MaxValue;
        float speed = (targetVolume > _audioSource.volume ? multiplier : FADE_OUT_SPEED);

        _audioSource.volume = Mathf.Lerp(_audioSource.volume, targetVolume, speed);
    }
}
