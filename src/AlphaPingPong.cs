/*
 * Pulses a UI graphic's alpha between MinAlpha and 1 each frame, keeping the RGB captured in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaPingPong : MonoBehaviour
{
    public MaskableGraphic ImageToPingPong;

    private Color _originalColor;

    [Range(0f,             1f)]
    public float MinAlpha = 0.4f;

    public float GlowSpeed = 1.5f;

    void Awake()
    {
        if (ImageToPingPong == null)
            ImageToPingPong = GetComponent<MaskableGraphic>();
        _originalColor = ImageToPingPong.color;
    }

    void Update()
    {
        // With MinAlpha 0.4 and GlowSpeed 1.5, alpha climbs from 0.4 to 1 over 0.9 seconds, then
        // falls back.
        var alpha = Mathf.PingPong(Time.time / GlowSpeed, 1f - MinAlpha);
        ImageToPingPong.color = new Color(_originalColor.r, _originalColor.g, _originalColor.b, alpha + MinAlpha);
    }
}
