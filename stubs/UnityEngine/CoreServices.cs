// Stand-in for the game engine's services: Debug, Application, PlayerPrefs, JsonUtility, Resources, Screen, Input,
// QualitySettings and the script attributes. The persistent data folder is the STANDIN_DATA_PATH environment variable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always true here, while Unity gives true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static event Action<string, LogType> Logged;
        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Logged?.Invoke(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, string.Join("\n",
            exception.ToString().Split('\n').Where(l => !l.Contains("System.Reflection.") && !l.Contains("InvokeStub_"))));
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
        Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static string dataPath;
        /// <summary>
        /// These three answers never change here, while in Unity they follow the real run:
        /// isPlaying is false in edit mode, isEditor is true inside the editor, and
        /// isMobilePlatform is true on phones and tablets.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        /// <summary>
        /// Settable here and "1.0.0" unless set, while Unity's version is read-only and comes from
        /// the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        /// <summary>The folder named by STANDIN_DATA_PATH, else a folder under the system's temporary folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Environment.GetEnvironmentVariable("STANDIN_DATA_PATH");
                    if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(Path.GetTempPath(), "standin-data");
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Unity's persistentDataPath has no setter; here setting it also drops the cached
            // preferences, so the next read loads PlayerPrefs.json from the new folder.
            set { dataPath = value; PlayerPrefs.Reload(); }
        }
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = System.Globalization.CultureInfo.CurrentUICulture;
                if (culture.Name.StartsWith("zh")) return culture.Name.Contains("TW") || culture.Name.Contains("Hant") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                var english = culture.EnglishName.Split(' ')[0];
                // A culture whose English name matches no member falls back to English here, where
                // Unity answers SystemLanguage.Unknown.
                return Enum.TryParse(english, out SystemLanguage l) ? l : SystemLanguage.English;
            }
        }
        /// <summary>
        /// Only prints the address and opens nothing, unlike Unity, which hands it to the system
        /// browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit() => StandInLoop.QuitRequested = true;
    }

    /// <summary>Preferences kept in PlayerPrefs.json in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null;
                return values ??= new Dictionary<string, object>();
            }
        }
        internal static void Reload() => values = null;
        /// <summary>
        /// The whole file is rewritten on every set here, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is long or int ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is double or float ? Convert.ToSingle(v) : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }

    /// <summary>JSON with the engine's rules: public fields and [SerializeField] private fields of [Serializable] types.</summary>
    public static class JsonUtility
    {
        class EngineRules : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var list = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Supported(f.FieldType))
                            list.Insert(0, f);
                return list;
            }
            static bool Supported(Type t)
            {
                if (t.IsArray) return t.GetArrayRank() == 1 && Supported(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
                // Fields that hold engine objects are left out entirely, while Unity's JsonUtility
                // writes them as instance IDs.
                if (typeof(IDictionary).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
                return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType
                    || t.Namespace == "UnityEngine" && t.IsValueType;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.ValueProvider = new NullAsEmpty((FieldInfo)member, p.ValueProvider);
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (objectType.IsValueType || objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    c.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return c;
            }
        }

        /// <summary>The engine writes a null string, list or nested object as an empty one.</summary>
        class NullAsEmpty : IValueProvider
        {
            readonly FieldInfo field; readonly IValueProvider inner;
            public NullAsEmpty(FieldInfo field, IValueProvider inner) { this.field = field; this.inner = inner; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = inner.GetValue(target);
                if (v != null) return v;
                var t = field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                return t.IsAbstract ? null : Activator.CreateInstance(t, true);
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineRules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        /// <summary>
        /// The object goes straight to Json.NET, so a top-level array, list or primitive becomes
        /// JSON here, while Unity's ToJson writes only objects and gives "{}" for those.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonConvert.DeserializeObject(json, type, settings);
        }
        public static void FromJsonOverwrite(string json, object target) => JsonConvert.PopulateObject(json, target, settings);
    }

    public class TextAsset : Object
    {
        public TextAsset() { text = ""; }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        /// <summary>
        /// The bytes are the text re-encoded as UTF-8, and files are read as text, so a binary
        /// .bytes file does not come back byte for byte as it does in Unity.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    /// <summary>Assets the project ships under Resources/ (next to the program); a missing one is null, as in the engine.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Adds an asset under a path, as a build would place it under Resources/.</summary>
        public static void Add(string path, Object asset) => loaded[path] = asset;
        internal static void Clear() => loaded.Clear();

        static Object FromFile(string path, Type type)
        {
            if (loaded.TryGetValue(path, out var hit) && hit) return hit;
            var folder = Root; // folder names match in any case, as in the engine
            foreach (var part in path.Split('/').SkipLast(1))
                folder = Directory.Exists(folder) ? Directory.GetDirectories(folder).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase)) ?? Path.Combine(folder, part) : folder;
            foreach (var ext in new[] { ".json", ".txt", ".csv", ".bytes", ".asset", ".png", ".wav" })
            {
                var file = Path.Combine(folder, Path.GetFileName(path) + ext);
                if (!File.Exists(file)) continue;
                Object asset;
                if (ext == ".png" || ext == ".wav") asset = StandInAssets.Placeholder(ext, type);
                else
                {
                    var text = File.ReadAllText(file);
                    asset = (ext == ".json" ? StandInAssets.Read(text, type) : null) ?? (type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(text) : null);
                }
                if (asset == null) continue;
                asset.name = Path.GetFileName(path);
                return loaded[path] = asset;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            var asset = FromFile(path, type);
            if (asset is GameObject go && type != typeof(GameObject) && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            var dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    names.Add(Path.GetRelativePath(Root, Path.ChangeExtension(f, null)).Replace('\\', '/'));
            var prefix = path.TrimEnd('/') + "/";
            foreach (var key in loaded.Keys) if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) names.Add(key);
            return names.Select(n => Load(n, type)).Where(a => a != null).ToArray();
        }
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // A new empty object with only a name is made on each call, instead of Unity's real
            // built-in asset.
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }
        /// <summary>
        /// Unloads nothing, not even the assets cached by Load, and the operation is finished
        /// before it is returned; Unity frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static float dpi => 96;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
        /// <summary>
        /// The new size takes effect at once here, while Unity applies it at the end of the current
        /// frame.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, F = 102, G = 103, H = 104, J = 106, U = 117, RightArrow = 275, LeftArrow = 276, Mouse0 = 323, Mouse1 = 324 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>No device is attached; a caller may press keys or buttons for the coming frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), pending = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// Always false here, while Unity gives true in the frame a button is released.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => false;
        /// <summary>
        /// Any axis other than the scroll wheel reads 0 here, while Unity throws for an axis that
        /// is not set up and reads the devices for the ones that are.
        /// </summary>
        public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? mouseScrollDelta.y : 0;
        public static float GetAxisRaw(string axis) => GetAxis(axis);
        /// <summary>Presses a key or mouse button (Mouse0, Mouse1): it is down in the next frame and held until Release.</summary>
        public static void Press(KeyCode key) => pending.Add(key);
        public static void Release(KeyCode key) => held.Remove(key);
        internal static void NextFrame()
        {
            down.Clear();
            foreach (var k in pending) { down.Add(k); held.Add(k); }
            pending.Clear();
        }
    }

    public static class GUIUtility { public static string systemCopyBuffer { get; set; } = ""; }
    public static class ColorUtility
    {
        static string Hex(float v) => Mathf.RoundToInt(Mathf.Clamp01(v) * 255).ToString("X2");
        public static string ToHtmlStringRGB(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b);
        public static string ToHtmlStringRGBA(Color c) => ToHtmlStringRGB(c) + Hex(c.a);
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
    /// <summary>
    /// Always Linear here, while Unity reports the color space set in the project.
    /// </summary>
    public static class QualitySettings { public static ColorSpace activeColorSpace => ColorSpace.Linear; }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class ExecuteAlways : Attribute { }
    public sealed class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order) { this.order = order; } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
