// Stand-in for the Unity engine: UnityEngine.Audio, Analytics (recorded events), Rendering enums, SocialPlatforms and Social (a plain Game Center stand-in).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => _values.Remove(name);
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new[] { new AudioMixerGroup { name = subPath, audioMixer = this } };
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer; }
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
        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, new Dictionary<string, object>());
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, new Dictionary<string, object>(eventData ?? new Dictionary<string, object>())));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.SocialPlatforms {
    public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }
    public interface IUserProfile {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
        Texture2D image { get; }
    }
    public interface ILocalUser : IUserProfile {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        bool underage { get; }
        IUserProfile[] friends { get; }
    }
    public interface IScore {
        string leaderboardID { get; set; }
        long value { get; set; }
        DateTime date { get; }
        string userID { get; }
        int rank { get; }
    }
}

namespace UnityEngine {
    // A plain Game Center stand-in: sign-in answers on a later frame, and succeeds only on an iPhone (Game Center is Apple's); scores are recorded.
    public static class Social {
        public class LocalUser : ILocalUser {
            public string userName { get; set; } = "Player";
            public string id { get; set; } = "G:standin-0001";
            public bool isFriend => false;
            public UserState state => UserState.Online;
            public Texture2D image => null;
            public bool authenticated { get; internal set; }
            public bool underage => false;
            public IUserProfile[] friends => new IUserProfile[0];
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
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(true);
        public static void ShowLeaderboardUI() { }
        public static void ShowAchievementsUI() { }
        internal static void ResetAll() { s_user = new LocalUser(); ReportedScores.Clear(); }
    }
}
