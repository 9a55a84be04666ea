using UnityEngine;
/// <summary>
/// Effect that will rotate a transform.
/// </summary>
public class SimpleSpriteRotate : MonoBehaviour
{
    public Transform TransformToRotate;

    public float       RotationSpeed = 0.5f;
    public Vector3     RotationAxis  = new Vector3( 0f, 0f, 1f );

    void Update()
    {
        // The rotation is a fixed number of degrees per frame, so the speed depends on the frame
        // rate.
        TransformToRotate.Rotate( RotationAxis, RotationSpeed );
    }
}
