// Stand-in for Unity's platform classes (UnityEngine): Application, Screen, SystemInfo, PlayerPrefs,
// Debug, Input, Resources, GUILayout, Animator, AudioSource, Camera and JsonUtility. Device state is
// set by the example host. Not Unity's code.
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
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum KeyCode { None = 0, Space = 32, Escape = 27, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Application
    {
        /// <summary>
        /// A settable field here, and PlayerPrefs uses it to place its file, where Unity's
        /// persistentDataPath is read-only.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "dealer-app");
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate = -1;
        public static bool quitRequested;

        /// <summary>
        /// Only prints the URL, where Unity hands it to the device to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }

        /// <summary>
        /// Only prints and sets quitRequested, and the process keeps running, where Unity's player
        /// closes.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("[Quit]");
            quitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
        public static float dpi = 420;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
        public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait = true, autorotateToPortraitUpsideDown;
        public static int sleepTimeout;
    }

    public static class SystemInfo
    {
        public static string deviceModel = "Host Phone";
        public static string operatingSystem = "Android OS 13 (host)";
        public static string deviceUniqueIdentifier = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).Substring(0, 16).ToLowerInvariant() + "-host";
    }

    /// <summary>Kept in a file beside persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _file;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Application.persistentDataPath.TrimEnd('/') + ".playerprefs";
                if (_values == null || _file != file)
                {
                    _file = file;
                    _values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        public static void Save() { File.WriteAllText(_file ?? Application.persistentDataPath.TrimEnd('/') + ".playerprefs", JsonConvert.SerializeObject(Values)); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; Save(); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public static class Debug
    {
        public static bool isDebugBuild = true;
        public static void Log(object message) { Console.WriteLine("[Debug] " + message); }
        public static void LogWarning(object message) { Console.WriteLine("[Warning] " + message); }
        public static void LogError(object message) { Console.WriteLine("[Error] " + message); }
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>Keys and touches are fed by the host for one frame each.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static Touch[] _touches = new Touch[0];

        public static Touch[] touches { get { return _touches; } }
        public static void PressKey(KeyCode key) { _down.Add(key); }
        public static void SetTouches(params Touch[] touches) { _touches = touches; }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        /// <summary>
        /// Only Cancel is known here, and it answers to Escape. Any other name gives false, where
        /// Unity's default input axes also answer to names such as Submit or Jump and an undefined
        /// name throws.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return buttonName == "Cancel" && _down.Contains(KeyCode.Escape); }

        internal static void EndFrame()
        {
            _down.Clear();
            _touches = new Touch[0];
        }
    }

    public class TextAsset : Object
    {
        public string text;
        public byte[] bytes;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            // Only files directly in the Resources folder beside the program are searched, matched
            // by name with or without extension. A path with a subfolder never matches, unlike
            // Unity, which resolves subfolder paths.
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == path || Path.GetFileName(f) == path) : null;
            // Any type other than TextAsset gives null here, where Unity loads any asset type.
            if (file == null || typeof(T) != typeof(TextAsset))
                return null;
            return (T)(object)new TextAsset { name = path, text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
        }
    }

    public static class GUILayout
    {
        public static readonly List<string> labels = new List<string>();
        public static void Label(string text) { labels.Add(text); }
        /// <summary>
        /// Always false, so a button is never pressed here. labels only collects the text passed to
        /// Label.
        /// </summary>
        public static bool Button(string text) { return false; }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    /// <summary>Every state played lasts <see cref="stateLength"/> seconds.</summary>
    public class Animator : Behaviour
    {
        public static float stateLength = 0.25f;
        public string currentState;
        float _startTime = -1000f;
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public void Play(string stateName)
        {
            currentState = stateName;
            _startTime = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = (Time.time - _startTime) / stateLength };
        }

        public bool IsInTransition(int layerIndex) { return false; }
        public void SetTrigger(string name) { _parameters[name] = true; }
        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public bool GetTrigger(string name) { return _parameters.ContainsKey(name) && _parameters[name] is bool b && b; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip lastPlayed;
        public void PlayOneShot(AudioClip clip) { lastPlayed = clip; }
    }

    public class Camera : Behaviour
    {
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;
        public float aspect;

        public static Camera[] allCameras
        {
            get { return EngineLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Camera>()).Where(c => c.enabled).ToArray(); }
        }

        public void ResetAspect() { aspect = (float)Screen.width / Screen.height; }
    }

    /// <summary>Unity's rules: public (or [SerializeField]) fields of [Serializable] types only.</summary>
    public static class JsonUtility
    {
        class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !f.IsNotSerialized && Supported(f.FieldType)));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new UnityContract() };

        static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                return true;
            if (t.IsArray)
                return Supported(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Supported(t.GetGenericArguments()[0]);
            if (t == typeof(DateTime) || typeof(IDictionary).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t))
                return false;
            return t.IsSerializable;
        }

        /// <summary>
        /// A list or array passed directly is written here as a JSON array, where Unity's ToJson
        /// handles only objects.
        /// </summary>
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, Settings); }

        public static T FromJson<T>(string json)
        {
            T result = JsonConvert.DeserializeObject<T>(json, Settings);
            FillNested(result, 0);
            return result;
        }

        /// <summary>Unity never leaves a field of a [Serializable] class type null after reading.</summary>
        static void FillNested(object obj, int depth)
        {
            if (obj == null || depth > 8)
                return;
            if (obj is IList list)
            {
                foreach (object item in list)
                    FillNested(item, depth + 1);
                return;
            }
            foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type t = f.FieldType;
                if (t.IsClass && t != typeof(string) && !t.IsArray && !typeof(IList).IsAssignableFrom(t) && Supported(t) && f.GetValue(obj) == null && t.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(obj, Activator.CreateInstance(t));
                if (!t.IsPrimitive && t != typeof(string))
                    FillNested(f.GetValue(obj), depth + 1);
            }
        }
    }
}
