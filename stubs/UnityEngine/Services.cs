// Stand-in for the Unity engine: UnityEngine.Audio, Analytics (recorded events), Rendering enums, SocialPlatforms and Social (a plain Game Center stand-in).
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        /// <summary>
        /// Every name is accepted and stored, and GetFloat reports false until a value is set,
        /// unlike Unity, which returns false for a name that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
}

namespace UnityEngine.Analytics {
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics {
        // Host hook: every custom event sent, in order.
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();
        public static bool enabled { get; set; } = true;
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, new Dictionary<string, object>(eventData ?? new Dictionary<string, object>())));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.SocialPlatforms {
    public interface IUserProfile {
        string id { get; }
    }
    public interface ILocalUser : IUserProfile {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
}

namespace UnityEngine {
    // A plain Game Center stand-in: sign-in answers on a later frame, and succeeds only on an iPhone (Game Center is Apple's); scores are recorded.
    public static class Social {
        public class LocalUser : ILocalUser {
            public string id { get; set; } = "G:standin-0001";
            public bool authenticated { get; internal set; }
            public void Authenticate(Action<bool> callback) => Authenticate((ok, _) => callback?.Invoke(ok));
            public void Authenticate(Action<bool, string> callback) {
                var runner = new GameObject("SocialRunner").AddComponent<SocialRunner>();
                Object.DontDestroyOnLoad(runner.gameObject);
                runner.then = () => { authenticated = Application.platform == RuntimePlatform.IPhonePlayer; callback?.Invoke(authenticated, authenticated ? null : "Game Center is not available"); };
            }
        }
        internal class SocialRunner : MonoBehaviour {
            internal Action then;
            void Update() { var a = then; then = null; Destroy(gameObject); a?.Invoke(); }
        }

        static LocalUser s_user = new LocalUser();
        public static ILocalUser localUser => s_user;
        // Host hook: every score reported, in order.
        public static readonly List<(string board, long score)> ReportedScores = new List<(string, long)>();
        public static void ReportScore(long score, string board, Action<bool> callback) { ReportedScores.Add((board, score)); callback?.Invoke(true); }
        internal static void ResetAll() { s_user = new LocalUser(); ReportedScores.Clear(); }
    }
}
