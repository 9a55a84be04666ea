// Stand-in for Edy's Vehicle Physics, written from the game's calls: plain vehicle components with the fields the
// game reads and writes; no physics.
using UnityEngine;

namespace EVP
{
    [System.Serializable]
    public class Wheel { public Transform wheelTransform; }

    public class WheelData
    {
        public Vector3 velocity, origin;
        public float downforceRatio, combinedTireSlip;
        public bool grounded;
        public WheelCollider collider;
        public WheelHit hit;
        public Transform transform;
        public RaycastHit rayHit;
    }

    public class VehicleController : MonoBehaviour
    {
        public Wheel[] wheels = new Wheel[4];
        public WheelData[] wheelData;
        public float centerOfMassPosition = 0.5f;
        public float centerOfMassHeightOffset;

        /// <summary>Four wheels, each with a transform and a WheelCollider (made as children when missing).</summary>
        void Awake()
        {
            if (wheels == null || wheels.Length < 4) System.Array.Resize(ref wheels, 4);
            wheelData = new WheelData[wheels.Length];
            for (int i = 0; i < wheels.Length; i++) {
                if (wheels[i] == null) wheels[i] = new Wheel();
                var t = wheels[i].wheelTransform;
                if (t == null) {
                    t = wheels[i].wheelTransform = new GameObject("Wheel" + i).transform;
                    t.SetParent(transform);
                }
                var col = t.GetComponent<WheelCollider>();
                if (col == null) col = t.gameObject.AddComponent<WheelCollider>();
                wheelData[i] = new WheelData { transform = t, collider = col };
            }
        }
    }

    /// <summary>
    /// An empty component in this stub, unlike Edy's Vehicle Physics, where this class draws tire
    /// marks and smoke from wheel slip.
    /// </summary>
    public class VehicleTireEffects : MonoBehaviour { }

    /// <summary>
    /// This stub only holds the field and plays no sound, unlike the real component, which plays
    /// engine and skid audio.
    /// </summary>
    public class VehicleAudio : MonoBehaviour
    {
        public float SkidRatioValue;
    }

    public class VehicleStandardInput : MonoBehaviour
    {
        public float MaxThrottle = 1f;
        public float MinThrottle;
    }

    public class TireMarksRenderer : MonoBehaviour
    {
        public Material material;
    }

    public class TireParticleEmitter : MonoBehaviour
    {
        public Color Color1 = Color.white;
    }
}
