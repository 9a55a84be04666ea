/*
 * Map marker for a career track that starts its animation through an Animator Play flag and plays
 * the pin sound when that flag is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class CareerMapRaceElement : MonoBehaviour
{
    public Image GlowImage;
    public Image TrackerUnlockedImage;
    public GameConstants.Tracks CareerTrack;

    private Animator _animator;
    private int _playAnimationHash;
    private void Awake()
    {
        this.CheckReferenceSet(this.GlowImage);
        _animator = GetComponent<Animator>();
        this.CheckReferenceSet(this.TrackerUnlockedImage);
        _playAnimationHash = Animator.StringToHash("Play");
    }

    /// <summary>
    /// Clears the flag PlayAnimation set, then plays the pin sound.
    /// </summary>
    public void PlaySoundEventCallback()
    {
        _animator.SetBool(_playAnimationHash, false);
        FSGSingleton<AudioManager>.Instance.PlaySound(SoundNames.yellowPin, null);
    }

    public void PlayAnimation()
    {
        _animator.SetBool(_playAnimationHash, true);
    }
}
