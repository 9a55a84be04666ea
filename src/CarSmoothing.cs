/*
 * Synchronizes a car over Photon. On each serialization the owning client packs its pose, wheel
 * angles, wheel physics values and velocity into one byte array, and other clients unpack it into
 * target values. On receiving clients, Update then extrapolates the received position by the
 * received velocity and eases the transform toward it. The packing order in GetMessage and the
 * reading order in ParseMessage must match field for field, because the byte array carries no
 * field markers.
 */
using FSG.Util;
using Photon;
using System;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class CarSmoothing : MonoBehaviour
{
    private Rigidbody _rigidBody;
    private float _updateTime;
    private Vector3 _targetPosition;
    private Vector3 _currentVelocity;
    private Quaternion _targetRotation;
    /// <summary>
    /// Fraction-per-second rate for the easing in Update; at 60 frames per second each frame closes
    /// about 4% of the remaining gap (0.0167 × 2.5).
    /// </summary>
    private const float SMOOTHING_DELAY = 2.5f;
    private EVP.VehicleController _vehicleController;
    private EVP.VehicleTireEffects _vehicleTireEffects;

    /// <summary>
    /// When false, Update does nothing and the transform is left to whatever else moves it; MPAPI
    /// sets it for cars owned by other players.
    /// </summary>
    public bool ShouldHandlePosition { get; set; }

    void Awake()
    {
        this.CheckComponentExists<Rigidbody>(ref _rigidBody);
        this.CheckComponentExists<EVP.VehicleController>(ref _vehicleController);
        this.CheckComponentExists<EVP.VehicleTireEffects>(ref _vehicleTireEffects);

        // Sets the global rate of serialization calls to 20 per second, which bounds how often new
        // targets arrive.
        PhotonNetwork.sendRateOnSerialize = 20;

        // Starting the target at the spawn position keeps the first frames from pulling the car
        // toward the origin.
        _targetPosition = this.transform.position;
    }

    public void Update()
    {
        if (ShouldHandlePosition)
        {
            // Extrapolates from the last packet: for example, a target of (0,0,0), a velocity of
            // (10,0,0) and 0.05 s since receipt give (0.5,0,0).
            Vector3 predictedTargetPosition = _targetPosition + _currentVelocity * (Time.time - _updateTime);

            transform.position = Vector3.Lerp(transform.position, predictedTargetPosition, Time.deltaTime * SMOOTHING_DELAY);
            transform.rotation = Quaternion.Lerp(transform.rotation, _targetRotation, Time.deltaTime * SMOOTHING_DELAY);
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(GetMessage());
        }
        else
        {
            ParseMessage((byte[])stream.ReceiveNext());

            // Records the receipt time so that Update can measure how far to extrapolate.
            _updateTime = Time.time;
        }
    }

    private byte[] GetMessage()
    {
        // Fields in order are position, rotation, wheel 0 pitch, wheel 1 pitch and steering yaw,
        // and wheels 2 and 3 pitch. Then come wheel 0 velocity, front and rear downforce taken
        // from wheels 0 and 2, four tire slips, and finally body velocity.
        return transform.position.Vector3ToBytes()
                    .Concat(transform.rotation.QuaternionToBytes())
                    .Concat(BitConverter.GetBytes(_vehicleController.wheels[0].wheelTransform.localEulerAngles.x))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheels[1].wheelTransform.localEulerAngles.x))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheels[1].wheelTransform.localEulerAngles.y))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheels[2].wheelTransform.localEulerAngles.x))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheels[3].wheelTransform.localEulerAngles.x))
                    .Concat(_vehicleController.wheelData[0].velocity.Vector3ToBytes())
                    .Concat(BitConverter.GetBytes(_vehicleController.wheelData[0].downforceRatio))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheelData[2].downforceRatio))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheelData[0].combinedTireSlip))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheelData[1].combinedTireSlip))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheelData[2].combinedTireSlip))
                    .Concat(BitConverter.GetBytes(_vehicleController.wheelData[3].combinedTireSlip))
                .Concat(_rigidBody.velocity.Vector3ToBytes()).ToArray();
    }

    private void ParseMessage(byte[] data)
    {
        int iter = 0;

        _targetPosition = data.BytesToVector3(ref iter);
        _targetRotation = data.BytesToQuaternion(ref iter);
        float networkWheel0XRotation = data.BytesToFloat(ref iter);
        float networkWheel1XRotation = data.BytesToFloat(ref iter);
        float networkYRotation = data.BytesToFloat(ref iter);

        // Keeps the received steering angle within roughly plus or minus 100 degrees by shifting
        // large values by 360, e.g. 340 becomes -20.
        if (Mathf.Abs(networkYRotation) > 100f)
        {
            networkYRotation -= 360f;
        }

        float networkWheel2XRotation = data.BytesToFloat(ref iter);
        float networkWheel3XRotation = data.BytesToFloat(ref iter);
        Vector3 networkVelocity = data.BytesToVector3(ref iter);

        float frontDownforce = data.BytesToFloat(ref iter);
        float rearDownforce = data.BytesToFloat(ref iter);
        float wheel0Slip = data.BytesToFloat(ref iter);
        float wheel1Slip = data.BytesToFloat(ref iter);

        float wheel2Slip = data.BytesToFloat(ref iter);
        float wheel3Slip = data.BytesToFloat(ref iter);

        _currentVelocity = data.BytesToVector3(ref iter);

        // Both front wheels take the single received yaw, which was read from wheel 1; wheels 2
        // and 3 keep their current local yaw.
        this.SetWheelLocalEuler(0, networkWheel0XRotation, networkYRotation);
        this.SetWheelLocalEuler(1, networkWheel1XRotation, networkYRotation);
        this.SetWheelLocalEuler(2, networkWheel2XRotation);
        this.SetWheelLocalEuler(3, networkWheel3XRotation);

        // Wheel 0's velocity stands in for all four wheels, and each downforce value is shared
        // across its axle.
        this.UpdateNetworkedWheelData(_vehicleController.wheelData[0], networkVelocity, frontDownforce, wheel0Slip);
        this.UpdateNetworkedWheelData(_vehicleController.wheelData[1], networkVelocity, frontDownforce, wheel1Slip);
        this.UpdateNetworkedWheelData(_vehicleController.wheelData[2], networkVelocity, rearDownforce, wheel2Slip);
        this.UpdateNetworkedWheelData(_vehicleController.wheelData[3], networkVelocity, rearDownforce, wheel3Slip);
    }

    /// <summary>
    /// Changes only the pitch and keeps the wheel's current yaw.
    /// </summary>
    private void SetWheelLocalEuler(int index, float x)
    {
        Vector3 localEuler = _vehicleController.wheels[index].wheelTransform.localEulerAngles;

        SetWheelLocalEuler(index, x, localEuler.y);
    }

    private void SetWheelLocalEuler(int index, float x, float y)
    {
        Vector3 localEuler = _vehicleController.wheels[index].wheelTransform.localEulerAngles;

        localEuler.x = x;
        localEuler.y = y;

        _vehicleController.wheels[index].wheelTransform.localEulerAngles = localEuler;
    }

    /// <summary>
    /// Overwrites the networked values, then recomputes ground contact, the ray origin and the
    /// downward suspension-length raycast locally from the wheel collider, since these are not in
    /// the message.
    /// </summary>
    private void UpdateNetworkedWheelData(EVP.WheelData wd, Vector3 velocity, float downforce, float slip)
    {
        wd.velocity = velocity;
        wd.downforceRatio = downforce;
        wd.combinedTireSlip = slip;
        wd.grounded = wd.collider.GetGroundHit(out wd.hit);
        wd.origin = wd.transform.TransformPoint(wd.collider.center);

        Physics.Raycast(wd.origin, -wd.transform.up, out wd.rayHit, wd.collider.suspensionDistance + wd.collider.radius, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
    }
}
