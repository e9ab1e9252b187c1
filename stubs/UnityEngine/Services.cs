// Stand-in for the Unity engine: Application, Debug, PlayerPrefs (kept in a file), Resources (the game ships
// no resource files here: every resource it loads is a blank placeholder), Screen, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action<string> deepLinkActivated;
        /// <summary>
        /// Settable here and defaulting to a folder under the temporary path, while in Unity it is
        /// read-only and points to a platform-specific folder.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
        public static string absoluteURL { get; set; } = "";
        /// <summary>
        /// Fixed values in this stub: Unity reports the real platform, bundle version, system
        /// language and network state instead.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string version => "1.0";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool quitRequested { get; private set; }
        /// <summary>
        /// Only sets quitRequested here; Unity shuts the player down instead.
        /// </summary>
        public static void Quit() { quitRequested = true; }
        /// The browser's part: a page on this machine is fetched, and a redirect to the app's own scheme
        /// comes back as a deep link (deepLinkActivated, on the main thread). Other pages are only logged.
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            var uri = new Uri(url);
            if (!uri.IsLoopback) return;
            System.Threading.Tasks.Task.Run(async () =>
            {
                using var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false });
                var location = (await client.GetAsync(uri)).Headers.Location;
                if (location != null && location.IsAbsoluteUri && !location.Scheme.StartsWith("http"))
                    PlayerLoop.Post(() => { absoluteURL = location.OriginalString; deepLinkActivated?.Invoke(absoluteURL); });
            });
        }
        internal static void RaiseLog(string msg, string stack, LogType type)
        {
            logMessageReceived?.Invoke(msg, stack, type);
            logMessageReceivedThreaded?.Invoke(msg, stack, type);
        }
    }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            // The stack trace handed to the log handlers is always empty in this stub, while Unity
            // passes the call stack of the logged message.
            Application.RaiseLog(text, "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored here; Unity uses it to highlight the object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e);
        public static void LogException(Exception e, Object context) => Write(LogType.Exception, e);
        public static void Assert(bool condition, object message = null) { if (!condition) Write(LogType.Assert, message ?? "Assertion failed"); }
    }

    public class PlayerPrefsException : Exception { public PlayerPrefsException(string m) : base(m) { } }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_data;
        static string s_loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Data
        {
            get
            {
                if (s_data == null || s_loadedFrom != FilePath)
                {
                    s_loadedFrom = FilePath;
                    s_data = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) : new Dictionary<string, object>();
                }
                return s_data;
            }
        }
        /// <summary>
        /// Every Set and DeleteKey writes the whole dictionary to a JSON file at once here, while
        /// Unity keeps changes in memory and writes them to its platform store on Save or when the
        /// application quits.
        /// </summary>
        static void Set(string key, object value) { Data[key] = value; Save(); }
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) { Data.Remove(key); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }
    }

    public class TextAsset : Object { }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (s_cache.TryGetValue(key, out var cached) && cached) return cached;
            Object result = null;
            if (type == typeof(GameObject)) result = Prefabs.Get(path);
            else if (typeof(Component).IsAssignableFrom(type))
            {
                var go = Prefabs.Get(path);
                if (typeof(UnityEngine.UI.Graphic).IsAssignableFrom(type) || type.Namespace != "UnityEngine") go.AddComponent<RectTransform>();
                result = go.GetComponent(type) ?? go.AddComponent(type);
            }
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
            {
                result = (Object)Activator.CreateInstance(type);
                result.name = Path.GetFileName(path);
            }
            if (result != null) s_cache[key] = result;
            return result;
        }
        /// Every live object of the type: the scene's, inactive ones too, and the assets loaded or created.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true).Concat(Object.LiveAssets().OfType<T>()).ToArray();
    }

    /// Prefabs: blank placeholder GameObjects that a scene or Resources hands out; kept out of the scene.
    public static class Prefabs
    {
        static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        public static GameObject Get(string path)
        {
            if (s_prefabs.TryGetValue(path, out var go) && go) return go;
            go = new GameObject(Path.GetFileName(path));
            Make(go);
            return s_prefabs[path] = go;
        }
        /// Takes a GameObject out of the scene: it becomes a prefab that Instantiate clones.
        public static GameObject Make(GameObject go)
        {
            go.transform.SetParent(null, false);
            Scene.s_roots.Remove(go);
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.m_isPrefab = true;
            return go;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here with fixed defaults, while in Unity width and height are read-only and
        /// report the real window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; }
    }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed value here; Unity reports the actual device model.
        /// </summary>
        public static string deviceModel => "PC";
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1;
        public static float reflectionIntensity { get; set; } = 1;
        public static Material skybox { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public class ContextMenu : Attribute { public ContextMenu(string name) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// An object's memory, from its own data: a texture's pixels, a mesh's vertex and index arrays, an audio clip's samples.
        public static long GetRuntimeMemorySizeLong(UnityEngine.Object o)
        {
            switch (o)
            {
                // An estimate from its own arrays: textures count 4 bytes per pixel with no
                // mipmaps, while Unity reports the native memory of the real format.
                case UnityEngine.Texture t: return 4L * t.width * t.height;
                case UnityEngine.Mesh m: return 12L * m.vertexCount + 12L * m.normals.Length + 8L * m.uv.Length + 4L * m.triangles.Length;
                case UnityEngine.AudioClip c: return 4L * c.samples * c.channels;
                default: return 0;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// The body is empty: no scene is loaded, while Unity loads the scene with that build
        /// index, replacing the current one.
        /// </summary>
        public static void LoadScene(int index) { }
    }
}

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute { }
}
