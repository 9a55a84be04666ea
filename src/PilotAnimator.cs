using UnityEngine;

/// <summary>
/// The driver model in the car; PlayerAPI hides the helmet in the interior camera.
/// </summary>
public class PilotAnimator : MonoBehaviour
{
    public Renderer PilotHelmetMeshRenderer;
}
