// Part of the stand-in for the Unity engine: scenes, the application, PlayerPrefs, JsonUtility, Debug and events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene { name = Host.ActiveScene };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: it is not registered.");
                return;
            }
            Host.PendingScene = sceneName;
        }

        internal static void ForgetHandlers() { sceneLoaded = null; activeSceneChanged = null; }

        internal static void RaiseLoaded(string previous, string next)
        {
            activeSceneChanged?.Invoke(new Scene { name = previous }, new Scene { name = next });
            sceneLoaded?.Invoke(new Scene { name = next }, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => Host.Running;
        public static void Quit() => Host.QuitRequested = true;
        public static bool CanStreamedLevelBeLoaded(string sceneName) => Host.Scenes.ContainsKey(sceneName);
    }

    public static class Debug
    {
        /// <summary>
        /// The context is ignored and messages go to standard error, unlike Unity, which shows them
        /// in the Console and highlights the context object.
        /// </summary>
        public static void Log(object message, Object context = null) => Write("", message);
        public static void LogWarning(object message, Object context = null) => Write("Warning: ", message);
        public static void LogError(object message, Object context = null) => Write("Error: ", message);

        // One line each, so an exception's stack trace is folded onto its line.
        private static void Write(string level, object message) =>
            Console.Error.WriteLine(level + string.Join(" | ", (message?.ToString() ?? "Null").Split('\n', StringSplitOptions.TrimEntries)));
    }

    public static class PlayerPrefs
    {
        private static JsonObject values;
        private static string loadedFrom;

        /// <summary>
        /// Values live in a JSON file named by PLAYERPREFS_PATH, else PlayerPrefs.json in the
        /// working directory. Unity instead keeps them in platform storage, such as the registry on
        /// Windows.
        /// </summary>
        private static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is string p && p.Length > 0 ? p : "PlayerPrefs.json";

        // Read from the file on first use, and again when the path changes or a new run starts.
        private static JsonObject Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom) ? JsonNode.Parse(File.ReadAllText(loadedFrom)) as JsonObject : null;
                    values ??= new JsonObject();
                }
                return values;
            }
        }

        internal static void Forget() => values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values[key] is JsonValue v && v.TryGetValue(out float f) ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values[key] is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue;

        public static void Save() => File.WriteAllText(FilePath, Values.ToJsonString());
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// Public properties are serialized too, and private SerializeField fields are not, unlike
        /// Unity's JsonUtility, which writes serializable fields only.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }
}
