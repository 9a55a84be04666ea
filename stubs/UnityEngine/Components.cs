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
        public int sortingOrder;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material material { get => _materials.Length > 0 ? _materials[0] : null; set => _materials = new[] { value }; }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }

    public class Animator : Behaviour {
        readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        public float speed = 1f;
        public static int StringToHash(string name) { unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; } }
        public void SetBool(int id, bool v) => _params[id] = v;
        public void SetBool(string name, bool v) => SetBool(StringToHash(name), v);
        public bool GetBool(int id) => _params.TryGetValue(id, out var v) && v is bool b && b;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetFloat(int id, float v) => _params[id] = v;
        public void SetFloat(string name, float v) => SetFloat(StringToHash(name), v);
        public float GetFloat(int id) => _params.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetInteger(int id, int v) => _params[id] = v;
        public void SetInteger(string name, int v) => SetInteger(StringToHash(name), v);
        public int GetInteger(int id) => _params.TryGetValue(id, out var v) && v is int i ? i : 0;
        public void SetTrigger(int id) => _params[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(string name) => _params.Remove(StringToHash(name));
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { }
    }

    public struct Keyframe {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }
    [Serializable]
    public class AnimationCurve {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length => keys.Length;
        public void AddKey(float time, float value) => keys = keys.Append(new Keyframe(time, value)).OrderBy(k => k.time).ToArray();
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) {
            float s = (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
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
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public sealed class Canvas : Behaviour {
        public int sortingOrder;
        public bool overrideSorting;
        public RenderMode renderMode;
        public Camera worldCamera;
        public string sortingLayerName = "Default";
        public float scaleFactor = 1f;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public class Rigidbody : Component {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public bool isKinematic, useGravity = true;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += mode == ForceMode.Force ? force / mass * Time.deltaTime : force; }
    }

    public class Collider : Component {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
    public class MeshCollider : Collider { public bool convex; }
    public struct WheelHit {
        public Vector3 point, normal, forwardDir, sidewaysDir;
        public float force, forwardSlip, sidewaysSlip;
        public Collider collider;
    }
    public class WheelCollider : Collider {
        public Vector3 center;
        public float radius = 0.5f, suspensionDistance = 0.3f, mass = 20f, motorTorque, brakeTorque, steerAngle, rpm;
        public bool isGrounded => false;
        // No physics world: the wheel never touches ground.
        public bool GetGroundHit(out WheelHit hit) { hit = default; return false; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public struct RaycastHit {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }
    public struct Ray {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }
    // No physics world: rays hit nothing.
    public static class Physics {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = -5, AllLayers = -1, IgnoreRaycastLayer = 4;
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { }
    }

    public struct LayerMask {
        static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        // Layers 0-5 are Unity's built-in ones; any other name gets the next free user layer (8+) on first use.
        public static int NameToLayer(string name) {
            int i = s_names.IndexOf(name);
            if (i >= 0) return i;
            if (s_names.Count >= 32 || string.IsNullOrEmpty(name)) return -1;
            s_names.Add(name);
            return s_names.Count - 1;
        }
        public static string LayerToName(int layer) => layer >= 0 && layer < s_names.Count ? s_names[layer] ?? "" : "";
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    public struct ParticleCollisionEvent {
        public Vector3 intersection, normal, velocity;
        public Component colliderComponent;
    }
    public class ParticleSystem : Component {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() { }
        // No particle simulation: there are never collision events.
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> events) { events.Clear(); return 0; }
    }

    public class AudioSource : Behaviour {
        public float volume = 1f, pitch = 1f, spatialBlend, time;
        public bool loop, mute, playOnAwake = true;
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = clip != null;
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
    }
    public class AudioListener : Behaviour { public static float volume = 1f; public static bool pause; }

    public class Camera : Behaviour {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
        public bool orthographic;
        public Color backgroundColor = Color.black;
        public int cullingMask = -1;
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
        public Texture2D lightmapColor, lightmapDir, shadowMask;
    }
    public static class LightmapSettings {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }
    public static class RenderSettings {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; } = Color.gray;
        public static bool fog { get; set; }
    }
    public sealed class ReflectionProbe : Behaviour {
        public ReflectionProbeMode mode = ReflectionProbeMode.Baked;
        public Texture bakedTexture, customBakedTexture;
        public float intensity = 1f;
        public int RenderProbe() => 0;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public class GUIStyleState { public Color textColor = Color.black; public Texture2D background; }
    [Serializable]
    public class GUIStyle {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
    }
}
