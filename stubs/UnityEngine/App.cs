// Stand-in for the Unity engine: Application, Debug (to Debug.Out), PlayerPrefs (a JSON file), Screen, SystemInfo and platform enums.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

    public static class Application {
        static string s_dataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        // Host hooks: settable (the real ones are read-only).
        public static string persistentDataPath {
            get => s_dataPath;
            set { s_dataPath = value; PlayerPrefs.Reload(); }
        }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string installerName { get; set; } = "";
        public static ApplicationInstallMode installMode { get; set; } = ApplicationInstallMode.Store;
        // Logs the URL the game asks to open.
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public static class Debug {
        // Host hook: where log lines go.
        public static TextWriter Out = Console.Out;
        static void Write(string prefix, object m) => Out.WriteLine(prefix + (m ?? "Null"));
        public static void Log(object message) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e);
    }

    public static class PlayerPrefs {
        class Store { public Dictionary<string, int> Ints = new(); public Dictionary<string, float> Floats = new(); public Dictionary<string, string> Strings = new(); }
        static Store s_store;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.dat");
        static Store S {
            get {
                if (s_store != null) return s_store;
                try { s_store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + FilePath + ": " + e.Message); }
                return s_store ??= new Store();
            }
        }
        internal static void Reload() => s_store = null;

        public static bool HasKey(string key) => S.Ints.ContainsKey(key) || S.Floats.ContainsKey(key) || S.Strings.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => S.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => S.Floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.Strings.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Each setter writes the whole store to PlayerPrefs.dat at once, while Unity keeps changes
        /// in memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); S.Ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); S.Floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); S.Strings[key] = value ?? ""; Save(); }
        public static void DeleteKey(string key) { Remove(key); Save(); }
        public static void DeleteAll() { s_store = new Store(); Save(); }
        static void Remove(string key) { S.Ints.Remove(key); S.Floats.Remove(key); S.Strings.Remove(key); }
        public static void Save() {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(S, Formatting.Indented));
        }
    }

    public static class Screen {
        /// <summary>
        /// Screen size is a fixed 1920 by 1080 that the host can set, while Unity's read-only
        /// values report the real display.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class SystemInfo {
        /// <summary>
        /// A fixed identifier that the host can set, where Unity's read-only value comes from the
        /// device.
        /// </summary>
        public static string deviceUniqueIdentifier { get; set; } = "standin-device-0001";
    }
}
