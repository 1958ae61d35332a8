// Stand-in for UnityEngine.Time, Application, Debug/ILogger, PlayerPrefs, Input/KeyCode/Touch, SystemLanguage,
// the inspector/runtime attributes (Unity engine), UnityEngine.SceneManagement and UnityEngine.Serialization.
// Host-only setters: Application.setPersistentDataPath/setSystemLanguage, Input.setKey/setButton/setAxis/
// setMouse/setMouseButton/setTouches/setTouchSupported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly one sixtieth of a second, so deltaTime is 1/60 times timeScale
        /// (a timeScale of 0.5 gives 1/120). Time moves only as the host steps frames; Unity
        /// measures the real time each frame took.
        /// </summary>
        const float Frame = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => Frame * timeScale;
        public static float unscaledDeltaTime => Frame;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        internal static void advance() { time += deltaTime; unscaledTime += Frame; frameCount++; }
        internal static void reset() { time = unscaledTime = 0; frameCount = 0; timeScale = 1f; }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = 18
    }

    public static class Application
    {
        /// <summary>
        /// The data folder is a folder named save under the current working directory. Unity picks
        /// a per-platform, per-application folder instead.
        /// </summary>
        static string _persistent = Path.GetFullPath("save");
        public static string persistentDataPath => _persistent;
        public static void setPersistentDataPath(string dir) { _persistent = Path.GetFullPath(dir); PlayerPrefs.reload(); }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Only Japanese or English come out of the user-interface culture here, and any other
        /// language reads as English. Unity reports the device language itself.
        /// </summary>
        public static SystemLanguage systemLanguage { get; private set; } =
            System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? SystemLanguage.Japanese : SystemLanguage.English;
        public static void setSystemLanguage(SystemLanguage l) => systemLanguage = l;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;
        /// <summary>Every url the game asked to open, for the host and tests.</summary>
        public static readonly List<string> openedUrls = new List<string>();
        /// <summary>
        /// No browser opens here: the url is only recorded and logged.
        /// </summary>
        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL " + url); }
    }

    /// <summary>A 1920x1080 screen unless the game sets another resolution.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        internal static void reset() { width = 1920; height = 1080; fullScreen = true; }   // a new launch
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    public interface ILogger
    {
        bool logEnabled { get; set; }
        void Log(object message);
        void Log(LogType type, object message);
    }
    sealed class StderrLogger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public void Log(object message) => Log(LogType.Log, message);
        /// <summary>
        /// Every message goes to standard error with its type in brackets. Unity writes to its own
        /// player log and the Editor console.
        /// </summary>
        public void Log(LogType type, object message) { if (logEnabled) Console.Error.WriteLine($"[{type}] {message}"); }
    }
    public static class Debug
    {
        public static ILogger unityLogger { get; } = new StderrLogger();
        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        /// <summary>
        /// The context object is dropped here; Unity uses it to point at that object from the
        /// Editor console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => unityLogger.Log(LogType.Exception, e);
    }

    /// <summary>Kept in persistentDataPath/PlayerPrefs.json, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> data;
        static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        internal static void reload() => data = null;
        static Dictionary<string, JsonElement> d()
        {
            if (data != null) return data;
            try { data = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : null; }
            catch (Exception ex) { Debug.LogWarning("PlayerPrefs unreadable: " + ex.Message); }
            return data ??= new Dictionary<string, JsonElement>();
        }
        static void set(string key, object v) { d()[key] = JsonSerializer.SerializeToElement(v); Save(); }
        public static void SetString(string key, string value) => set(key, value ?? "");
        public static void SetInt(string key, int value) => set(key, value);
        public static void SetFloat(string key, float value) => set(key, value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => d().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => d().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => d().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        public static bool HasKey(string key) => d().ContainsKey(key);
        public static void DeleteKey(string key) { if (d().Remove(key)) Save(); }
        public static void DeleteAll() { d().Clear(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(file, JsonSerializer.Serialize(d()));
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    /// <summary>State set by the host between frames; "Down"/"Up" hold for the frame after the change.</summary>
    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];
        static bool _touchSupported;
        static void set(string id, bool on)
        {
            if (on && held.Add(id)) down.Add(id);
            else if (!on && held.Remove(id)) up.Add(id);
        }
        public static void setKey(KeyCode key, bool isDown) => set("k:" + key, isDown);
        public static void setButton(string name, bool isDown) => set("b:" + name, isDown);
        public static void setAxis(string name, float value) => axes[name] = value;
        public static void setMouseButton(int button, bool isDown) => set("m:" + button, isDown);
        public static void setMouse(Vector3 position) => mousePosition = position;
        public static void setTouches(params Touch[] t) => touches = t ?? new Touch[0];
        public static void setTouchSupported(bool on) => _touchSupported = on;
        internal static void endFrame() { down.Clear(); up.Clear(); }
        internal static void reset() { held.Clear(); endFrame(); axes.Clear(); touches = new Touch[0]; mousePosition = Vector3.zero; }

        public static bool GetKey(KeyCode key) => held.Contains("k:" + key);
        public static bool GetKeyDown(KeyCode key) => down.Contains("k:" + key);
        public static bool GetKeyUp(KeyCode key) => up.Contains("k:" + key);
        /// <summary>
        /// Only buttons the host set with setButton count as held. Unity's Input Manager also maps
        /// keys and mouse buttons to button names, and throws for a name it does not define.
        /// </summary>
        public static bool GetButton(string name) => held.Contains("b:" + name);
        public static bool GetButtonDown(string name) => down.Contains("b:" + name);
        public static bool GetButtonUp(string name) => up.Contains("b:" + name);
        public static bool GetMouseButton(int b) => held.Contains("m:" + b);
        public static bool GetMouseButtonDown(int b) => down.Contains("m:" + b);
        public static bool GetMouseButtonUp(int b) => up.Contains("m:" + b);
        public static Vector3 mousePosition { get; private set; }
        /// <summary>An axis set by the host; else Horizontal/Vertical from the arrow and WASD keys, as the Input Manager maps them.</summary>
        public static float GetAxis(string name)
        {
            if (axes.TryGetValue(name, out var v) && v != 0) return v;
            float k(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
            if (name == "Horizontal") return k(KeyCode.RightArrow, KeyCode.D) - k(KeyCode.LeftArrow, KeyCode.A);
            if (name == "Vertical") return k(KeyCode.UpArrow, KeyCode.W) - k(KeyCode.DownArrow, KeyCode.S);
            // Any other axis name reads 0 here, where Unity throws for an axis the Input Manager
            // does not define.
            return 0f;
        }
        public static float GetAxisRaw(string name) => GetAxis(name);   // no smoothing here, so both are raw
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static bool touchSupported => _touchSupported;
    }

    // ---------- attributes ----------
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    /// <summary>
    /// This attribute and the two below drop their arguments. Unity's versions keep them in fields
    /// (height, lines, minLines and maxLines).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) { menuItem = itemName; } public ContextMenu(string itemName, bool isValidateFunction) : this(itemName) { } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }
    /// <summary>The host runs these static methods at start (BeforeSceneLoad before the first scene, the others after).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public readonly string oldName; public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string _name;
        public string name => _name;
        public bool isLoaded => _name != null;
        public bool IsValid() => !string.IsNullOrEmpty(_name);
        public GameObject[] GetRootGameObjects() => Engine.roots().Where(g => !g.keep).ToArray();
    }
    public enum LoadSceneMode { Single, Additive }
    public static class SceneManager
    {
        internal static string active = "";
        public static Scene GetActiveScene() => new Scene { _name = active };
        /// <summary>At the end of the current frame (at once outside a frame): destroys what isn't
        /// DontDestroyOnLoad, then Engine.sceneLoader(name) builds the scene.</summary>
        public static void LoadScene(string sceneName) => Engine.requestScene(sceneName, null);
        /// <summary>
        /// The mode is ignored, so an additive load replaces the scene like a single one and
        /// destroys everything but the DontDestroyOnLoad objects; the async overload below does the
        /// same.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) { var op = AsyncOperation.waiting(); Engine.requestScene(sceneName, op); return op; }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName);
    }
}
