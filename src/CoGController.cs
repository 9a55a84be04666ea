/*
 * Shifts the vehicle controller's center of mass while the car spins. It blends from the default
 * to the target position and height as the rigidbody's squared angular velocity rises from
 * MinSlideToMoveCOG to MaxSlideToMoveCOG.
 */
using FSG;
using UnityEngine;

public class CoGController : MonoBehaviour
{
    // Private
    private Rigidbody _rigidBodyInstance;
    private EVP.VehicleTireEffects _vehicleTireEffects;
    private EVP.VehicleController _vehicleControllerInstance;

    // Serialized Public

    [Header("Height")]
    public float DefaultCOGHeight = 0.4f;

    public float TargetCOGHeight = -0.095f;

    [Header("Position")]
    public float DefaultCOGPosition = 0.4f;

    public float TargetCOGPosition = 0.4f;

    [Header("Slide")]
    public float MinSlideToMoveCOG = 1.0f;

    public float MaxSlideToMoveCOG = 5.0f;

    // Unity
    private void Awake()
    {
        _rigidBodyInstance = GetComponent<Rigidbody>();
        _vehicleTireEffects = GetComponent<EVP.VehicleTireEffects>();
        _vehicleControllerInstance = GetComponent<EVP.VehicleController>();
    }

    private void Update()
    {
        // This is a squared magnitude, so the slide thresholds are compared against squared
        // angular speed in radians per second.
        float magnitude = _rigidBodyInstance.angularVelocity.sqrMagnitude;

        if (magnitude < MinSlideToMoveCOG)
        {
            _vehicleControllerInstance.centerOfMassPosition = DefaultCOGPosition;
            _vehicleControllerInstance.centerOfMassHeightOffset = DefaultCOGHeight;
        }
        else
        {
            // Get the lerp time value
            float t = Mathf.InverseLerp(MinSlideToMoveCOG, MaxSlideToMoveCOG, magnitude);

            _vehicleControllerInstance.centerOfMassPosition = Mathf.Lerp(DefaultCOGPosition, TargetCOGPosition, t);
            _vehicleControllerInstance.centerOfMassHeightOffset = Mathf.Lerp(DefaultCOGHeight, TargetCOGHeight, t);
        }
    }
}
