using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

/// <summary>
/// UI sounds, menu music, the vehicle-sound fade, the SFX-bus pause and the mixer volumes.
/// There is no sound output here: what is playing is kept as state.
/// </summary>
public class AudioManager : FSGSingleton<AudioManager>
{
    public AudioMixer AudioMixerInstance;
    /// <summary>Maps the 0-1 volume to the mixer's 0-1 range (as AudioSetupOnStartUp does).</summary>
    public AnimationCurve AudioCurve;
    /// <summary>Mixer group the car audio sources play through.</summary>
    public AudioMixerGroup SFXVehicleChannel;

    /// <summary>The same sound from the same UI element is not replayed within this time (sliders fire on every step).</summary>
    const float MIN_REPEAT_TIME = 0.1f;
    const int MAX_HISTORY = 100;

    /// <summary>The last sounds played, oldest first.</summary>
    public readonly List<SoundNames> PlayedSounds = new List<SoundNames>();
    /// <summary>Sounds started and not stopped (clips have no length here).</summary>
    public readonly HashSet<SoundNames> PlayingSounds = new HashSet<SoundNames>();
    public bool IsMusicPlaying { get; private set; }
    public bool VehicleSoundsFaded { get; private set; }
    public bool SFXBusPaused { get; private set; }
    /// <summary>0-100.</summary>
    public float SFXVolume { get; private set; }
    public float MusicVolume { get; private set; }

    readonly List<KeyValuePair<SoundNames, float>> _delayedSounds = new List<KeyValuePair<SoundNames, float>>();
    UIBehaviour _lastSource;
    SoundNames _lastSound;
    float _lastSoundTime;

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
        // The values AudioSetupOnStartUp applies to the mixer.
        SFXVolume = PlayerPrefs.GetFloat(GameConstants.SFX_VOLUME_KEY, 50f);
        MusicVolume = PlayerPrefs.GetFloat(GameConstants.MUSIC_VOLUME_KEY, 50f);
    }

    void Start()
    {
        PlayMusic(true);
    }

    void Update()
    {
        for (int i = _delayedSounds.Count - 1; i >= 0; i--)
        {
            if (Time.time >= _delayedSounds[i].Value)
            {
                SoundNames sound = _delayedSounds[i].Key;
                _delayedSounds.RemoveAt(i);
                PlaySound(sound);
            }
        }
    }

    public void PlaySound(SoundNames sound, UIBehaviour source = null)
    {
        if (source != null && source == _lastSource && sound == _lastSound && Time.time - _lastSoundTime < MIN_REPEAT_TIME)
        {
            return;
        }
        _lastSource = source;
        _lastSound = sound;
        _lastSoundTime = Time.time;

        PlayingSounds.Add(sound);
        PlayedSounds.Add(sound);
        if (PlayedSounds.Count > MAX_HISTORY)
        {
            PlayedSounds.RemoveAt(0);
        }
    }

    public void PlaySoundWithDelay(SoundNames sound, float delay)
    {
        _delayedSounds.Add(new KeyValuePair<SoundNames, float>(sound, Time.time + delay));
    }

    /// <summary>Stops the sound and cancels its delayed plays.</summary>
    public void StopSound(SoundNames sound)
    {
        PlayingSounds.Remove(sound);
        _delayedSounds.RemoveAll(s => s.Key == sound);
    }

    public void PlayMusic(bool state)
    {
        IsMusicPlaying = state;
    }

    /// <summary>True fades the car sounds out (race over), false brings them back.</summary>
    public void FadeVehicleSounds(bool fadeOut)
    {
        VehicleSoundsFaded = fadeOut;
    }

    public void PauseSFXBus(bool state)
    {
        SFXBusPaused = state;
    }

    public void SetSFXVolume(float volume)
    {
        SFXVolume = volume;
        ApplyVolume(GameConstants.SFX_PARAMETER_NAME, GameConstants.SFX_VOLUME_KEY, volume);
    }

    public void SetMusicVolume(float volume)
    {
        MusicVolume = volume;
        ApplyVolume(GameConstants.MUSIC_PARAMETER_NAME, GameConstants.MUSIC_VOLUME_KEY, volume);
    }

    /// <summary>0-100 → -80..0 dB through the curve; also saved for AudioSetupOnStartUp on the next start.</summary>
    void ApplyVolume(string parameter, string key, float volume)
    {
        float normalized = Mathf.InverseLerp(0f, 100f, volume);
        float curved = AudioCurve != null ? AudioCurve.Evaluate(normalized) : normalized;
        float db = Mathf.Lerp(GameConstants.MIXER_MIN_VALUE, GameConstants.MIXER_MAX_VALUE, curved);
        if (AudioMixerInstance != null)
        {
            AudioMixerInstance.SetFloat(parameter, db);
        }
        PlayerPrefs.SetFloat(key, volume);
        PlayerPrefs.Save();
    }
}
