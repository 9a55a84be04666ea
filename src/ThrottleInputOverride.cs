/*
 * Limits throttle by speed in the physics step: below a squared-speed threshold it caps the
 * maximum throttle, and above another it enforces a minimum.
 */
using UnityEngine;

public class ThrottleInputOverride : MonoBehaviour
{
    private Rigidbody _rigidBody;
    private EVP.VehicleStandardInput _stdInput;

    [SerializeField] public Vector2[] VelocityVSMinThrottle = new Vector2[1] {
        new Vector2(300.0f, 0.25f) };

    [SerializeField] public Vector2[] VelocityVSMaxThrottle = new Vector2[3] {
        new Vector2(0.0f, 0.25f),
        new Vector2(175f, 0.5f),
        new Vector2(250f, 1.0f) };

    public GUIStyle _guiStyle;

    private void Awake()
    {
        _rigidBody = GetComponent<Rigidbody>();
        _stdInput = GetComponent<EVP.VehicleStandardInput>();

        _guiStyle.fontSize = 16;
        _guiStyle.normal.textColor = Color.white;
    }

    private void FixedUpdate()
    {
        // This is squared speed, so 175 is about 13.2 m/s and 300 is about 17.3 m/s.
        float velocity = _rigidBody.velocity.sqrMagnitude;

        // Thresholds must rise in x; the first match wins and clears the min throttle.
        for (int i = 0; i < VelocityVSMaxThrottle.Length; i++)
        {
            // For example, 10 m/s gives 100, which is under 175, so max throttle becomes 0.5.
            // Above 250 no entry matches, and max throttle keeps its last value.
            if (velocity < VelocityVSMaxThrottle[i].x)
            {
                _stdInput.MaxThrottle = VelocityVSMaxThrottle[i].y;
                _stdInput.MinThrottle = 0.0f;
                return;
            }
        }
        for (int i = 0; i < VelocityVSMinThrottle.Length; i++)
        {
            // For example, 18 m/s gives 324, which is above 300, so min throttle becomes 0.25.
            if (velocity > VelocityVSMinThrottle[i].x)
            {
                _stdInput.MinThrottle = VelocityVSMinThrottle[i].y;
                return;
            }
            else
            {
                _stdInput.MinThrottle = 0.0f;
            }
        }
    }
}
