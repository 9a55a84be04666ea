/*
 * Mirrors a Toggle's on/off state into the Animator's IsOpen bool, and plays a tab sound when the
 * toggle turns on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using FSG.Util;

[RequireComponent(typeof(Toggle))]
[RequireComponent(typeof(Animator))]
public class AnimationToggleHelper : MonoBehaviour
{
    private Toggle _toggle;
    private Animator _animator;

    int IS_OPEN_BOOL_HASH_ID = Animator.StringToHash("IsOpen");

    void OnEnable()
    {
        this.CheckComponentExists(out _toggle);
        this.CheckComponentExists(out _animator);

        // Brings the animator in line with a toggle that is already on at enable time; an off
        // toggle leaves the bool unchanged.
        if(_toggle.isOn)
            _animator.SetBool(IS_OPEN_BOOL_HASH_ID, true);

        // Paired with RemoveListener in OnDisable, so re-enabling does not stack handlers.
        _toggle.onValueChanged.AddListener(OnValueChanged);
    }

    void OnDisable()
    {
        _toggle.onValueChanged.RemoveListener(OnValueChanged);
    }

    void OnValueChanged( bool state )
    {
        if (state)
        {
            _animator.SetBool(IS_OPEN_BOOL_HASH_ID, true);
            AudioManager.Instance.PlaySound(SoundNames.leaderboardtabs);
        }
        else
        {
            _animator.SetBool(IS_OPEN_BOOL_HASH_ID, false);
        }
    }
}
