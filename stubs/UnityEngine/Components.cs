// Stand-in for the Unity engine: built-in components (renderers, animator, physics, audio, camera, canvas) and scene settings; no rendering, physics or sound.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;
using UnityEngine.Rendering;

namespace UnityEngine {
    public class Renderer : Component {
        Material[] _materials = { new Material() };
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        /// <summary>
        /// These accessors hand out the shared Material objects themselves, and materials copies
        /// only the array, while Unity's material and materials give this renderer its own material
        /// copies on first access.
        /// </summary>
        public Material material { get => _materials.Length > 0 ? _materials[0] : null; set => _materials = new[] { value }; }
        public Material[] materials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
    }
    public class MeshRenderer : Renderer { }

    public class Animator : Behaviour {
        readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        public static int StringToHash(string name) { unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; } }
        public void SetBool(int id, bool v) => _params[id] = v;
        public bool GetBool(int id) => _params.TryGetValue(id, out var v) && v is bool b && b;
        public bool GetBool(string name) => GetBool(StringToHash(name));
    }

    public struct Keyframe {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }
    [Serializable]
    public class AnimationCurve {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) {
            float s = (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }
        // Cubic Hermite between neighbouring keys, clamped outside the key range.
        public float Evaluate(float t) {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            if (t >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (keys[i + 1].time < t) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public sealed class CanvasGroup : Behaviour {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }
    public sealed class Canvas : Behaviour {
        public int sortingOrder;
        public bool overrideSorting;
    }
    public class Rigidbody : Component {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
    }

    public class Collider : Component {
        /// <summary>
        /// A box centred on the object with its lossy scale as size, whatever the collider's shape
        /// or rotation, while Unity measures the collider's actual world-space extent.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class BoxCollider : Collider { }
    public struct WheelHit {
    }
    public class WheelCollider : Collider {
        public Vector3 center;
        public float radius = 0.5f, suspensionDistance = 0.3f;
        // No physics world: the wheel never touches ground.
        public bool GetGroundHit(out WheelHit hit) { hit = default; return false; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public struct RaycastHit {
    }
    // No physics world: rays hit nothing.
    public static class Physics {
        public const int DefaultRaycastLayers = -5;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { hitInfo = default; return false; }
    }

    public struct LayerMask {
        static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        // Layers 0-5 are Unity's built-in ones; any other name gets the next free user layer (8+) on first use.
        public static int NameToLayer(string name) {
            int i = s_names.IndexOf(name);
            if (i >= 0) return i;
            // Unity returns -1 for a name that is not set up as a layer, but this stub claims the
            // next slot, up to 32 names.
            if (s_names.Count >= 32 || string.IsNullOrEmpty(name)) return -1;
            s_names.Add(name);
            return s_names.Count - 1;
        }
    }

    public struct ParticleCollisionEvent {
        public Vector3 intersection, normal;
    }
    public class ParticleSystem : Component {
        // No particle simulation: there are never collision events.
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> events) { events.Clear(); return 0; }
    }

    public class AudioSource : Behaviour {
        public float volume = 1f;
        public AudioMixerGroup outputAudioMixerGroup;
    }

    public class Camera : Behaviour {
        public float fieldOfView = 60f, orthographicSize = 5f;
        public bool orthographic;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Screen.height;
        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public Vector3 WorldToScreenPoint(Vector3 p) {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = orthographic ? orthographicSize : Mathf.Abs(v.z) * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            if (h == 0) return new Vector3(pixelWidth / 2f, pixelHeight / 2f, v.z);
            return new Vector3((v.x / (h * aspect) + 1) / 2 * pixelWidth, (v.y / h + 1) / 2 * pixelHeight, v.z);
        }
    }

    public class LightmapData {
        public Texture2D lightmapColor, lightmapDir;
    }
    public static class LightmapSettings {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }
    public static class RenderSettings {
        public static Material skybox { get; set; }
    }
    public sealed class ReflectionProbe : Behaviour {
        public ReflectionProbeMode mode = ReflectionProbeMode.Baked;
        public Texture bakedTexture, customBakedTexture;
    }
    public class GUIStyleState { public Color textColor = Color.black; }
    [Serializable]
    public class GUIStyle {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
    }
}
