using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Effect that will pulse the alpha of an image.
/// </summary>
public class SimpleGlowPingPong : MonoBehaviour
{
    public Image ImageToModifyAlpha;

    public float GlowSpeed = 0.5f;
    public float MinAlpha = 0.4f;
    public float AlphaDelta = 0.2f;

    void Update()
    {
        // Alpha goes back and forth between MinAlpha and MinAlpha+AlphaDelta. With the defaults
        // that is 0.4 to 0.6, at a rate scaled by 1/GlowSpeed.
        var alpha = Mathf.PingPong(Time.time/GlowSpeed, AlphaDelta);
        // The color is forced to white, so any tint set on the image is lost.
        ImageToModifyAlpha.color = new Color(1, 1, 1, alpha + MinAlpha);
    }
}
