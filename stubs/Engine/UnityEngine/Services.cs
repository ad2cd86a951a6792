// Stand-in for the Unity engine's static services (Time, Input, Screen, Application, Debug, SystemInfo, PlayerPrefs, JsonUtility): plain state, files and console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Always zero here. Unity reports the device's accelerometer.
        /// </summary>
        public static Vector3 acceleration => Vector3.zero;
        public static int touchCount { get; private set; }
        /// <summary>
        /// Always 0 here, whatever the axis name. In Unity this is the current axis value, and an
        /// unknown axis name throws.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;

        /// <summary>Host API: one finger down at, or lifted from, a screen point.</summary>
        public static void Touch(Vector3 screenPoint, bool down) { mousePosition = screenPoint; touchCount = down ? 1 : 0; }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }
    }

    public enum SystemLanguage { English = 10, Russian = 30 }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static bool quitting;

        public static string persistentDataPath => Folder("UNITY_PERSISTENT_PATH", Path.Combine(Path.GetTempPath(), "unity_persistent"));
        public static string streamingAssetsPath => Folder("UNITY_STREAMING_ASSETS_PATH", Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets"));
        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE"), out SystemLanguage l) ? l : SystemLanguage.English;

        static string Folder(string variable, string fallback)
        {
            string path = Environment.GetEnvironmentVariable(variable);
            path = string.IsNullOrEmpty(path) ? fallback : path;
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Only logs the address. Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit()
        {
            quitting = true;
            EngineLoop.Broadcast("OnApplicationQuit");
        }

        internal static void Raise(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);
        internal static void ClearLogHandlers() => logMessageReceived = null;
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        sealed class UnityLogger : ILogger { public bool logEnabled { get; set; } = true; }

        public static ILogger logger { get; } = new UnityLogger();
        public static void Log(object message) => Write(message, LogType.Log, null);
        public static void LogError(object message) => Write(message, LogType.Error, null);
        internal static void LogException(Exception e) => Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace);

        static void Write(object message, LogType type, string stackTrace)
        {
            if (!logger.logEnabled) return;
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + text + (stackTrace != null ? "\n" + stackTrace : ""));
            Application.Raise(text, stackTrace ?? new System.Diagnostics.StackTrace(2, false).ToString(), type);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }

    // Kept in memory and written to PlayerPrefs.json in persistentDataPath on every change.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs => prefs ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
            : new Dictionary<string, object>();

        static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs));

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) { Prefs[key] = (long)value; Save(); }
        public static void SetString(string key, string value) { Prefs[key] = value; Save(); }
    }

    // Unity's JsonUtility: public fields and [SerializeField] private fields only, no properties.
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly)
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
    }
}
