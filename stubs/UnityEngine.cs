// Stand-in for the Unity engine (UnityEngine): only the members this project calls, plus Engine,
// a simulated player loop doing what Unity's does (messages by name, coroutines, frames and time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        public static void DontDestroyOnLoad(Object target) { if (target is GameObject gameObject) gameObject.persistent = true; }
        /// <summary>
        /// This stub destroys a GameObject at once, children included, and ignores any other
        /// target. Unity delays destruction until the end of the current frame, and it can also
        /// destroy a single component.
        /// </summary>
        public static void Destroy(Object target) { (target as GameObject)?.Destroy(); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent, destroyed;
        bool active = true;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { active = value; Engine.Refresh(this); }
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            Engine.Refresh(this);
            return component;
        }
        internal void Destroy()
        {
            if (destroyed) return;
            destroyed = true;
            Engine.objects.Remove(this);
            Engine.Refresh(this);
            foreach (var component in components.Where(c => c.awoken)) Engine.Call(component, "OnDestroy");
            foreach (Transform child in transform) child.gameObject.Destroy();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool awoken, isEnabled, started;
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { routine.stopped = true; }
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        readonly List<Transform> children = new List<Transform>();
        public Transform parent
        {
            get => _parent;
            set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); Engine.Refresh(gameObject); }
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal bool stopped;
        internal bool Ready => waitFor is WaitForSeconds wait ? Time.time >= wait.until : !(waitFor is WWW www) || www.isDone;
        internal void Step()
        {
            try { if (routine.MoveNext()) waitFor = routine.Current; else stopped = true; }
            catch (Exception e) { stopped = true; Debug.LogError(e); }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float until;
        public WaitForSeconds(float seconds) { until = Time.time + seconds; }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.1 seconds, so each Frame call moves time on by exactly that much; in Unity,
        /// deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get; } = 0.1f;
        public static float time { get; internal set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("ERROR " + message);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");
        static Dictionary<string, string> Prefs
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                }
                return prefs;
            }
        }
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static string GetString(string key) => Prefs.TryGetValue(key, out var value) ? value : string.Empty;
        /// <summary>
        /// Changes stay in memory until Save is called. Unity also writes PlayerPrefs to disk when
        /// the application quits, but this stub's Engine.Quit does not.
        /// </summary>
        public static void SetString(string key, string value) { Prefs[key] = value; }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// A plain field that keeps this value unless assigned; in Unity, internetReachability is a
        /// read-only property that reports the device's current network.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// A settable field here, and the start assigns it; in Unity, persistentDataPath is
        /// read-only and chosen by the platform.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Gives the machine name, whereas Unity gives an identifier specific to the device.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    /// <summary>An HTTP request started at construction: a GET, or a form POST.</summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient();
        internal static int pending;
        volatile bool done;
        public bool isDone => done;
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text => bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);

        public WWW(string url, WWWForm form = null)
        {
            Interlocked.Increment(ref pending);
            Task.Run(async () =>
            {
                try
                {
                    var reply = form == null ? await http.GetAsync(url) : await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
                    bytes = await reply.Content.ReadAsByteArrayAsync();
                    if (!reply.IsSuccessStatusCode) error = (int)reply.StatusCode + " " + reply.ReasonPhrase;
                }
                catch (Exception e) { error = e.Message; }
                done = true;
                Interlocked.Decrement(ref pending);
            });
        }
    }

    public class Texture2D : Object
    {
        public byte[] data;
        /// <summary>
        /// Width and height are ignored; Unity creates a texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
        /// <summary>
        /// Only stores the bytes and succeeds for any non-empty array. Unity decodes PNG or JPG
        /// data, resizes the texture to fit the image, and returns false for data it cannot decode.
        /// </summary>
        public bool LoadImage(byte[] data) { this.data = data; return data.Length > 0; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>
    /// The player loop (stand-in only): Awake and OnEnable when a component becomes active, Start
    /// before its first Update, coroutines after Update, OnDisable on deactivation, OnDisable
    /// then OnDestroy on destroy and quit.
    /// Each frame moves time on by deltaTime and lets a few real milliseconds pass, more while a
    /// request or a polling coroutine waits on real work.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static List<Component> Live => objects.SelectMany(o => o.components).Where(c => c.isEnabled).ToList();

        public static void Frame()
        {
            Time.time += Time.deltaTime;
            foreach (var component in Live.Where(c => !c.started))
            {
                component.started = true;
                Call(component, "Start");
            }
            foreach (var component in Live) Call(component, "Update");
            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutine.stopped && coroutine.Ready) coroutine.Step();
            }
            coroutines.RemoveAll(c => c.stopped);
            Thread.Sleep(WWW.pending > 0 || coroutines.Any(c => c.waitFor == null) ? 25 : 1);
        }

        /// <summary>Sends a message such as OnApplicationFocus to every live behaviour.</summary>
        public static void Send(string message, bool value)
        {
            foreach (var component in Live) Call(component, message, value);
        }

        public static void LoadScene()
        {
            foreach (var o in objects.ToList()) if (!o.persistent) o.Destroy();
        }

        /// <summary>Destroys every object, then lets the requests still in flight finish.</summary>
        public static void Quit()
        {
            foreach (var o in objects.ToList()) o.Destroy();
            while (WWW.pending > 0) Thread.Sleep(10);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in coroutines) coroutine.stopped |= coroutine.owner == owner;
        }

        internal static void Refresh(GameObject gameObject)
        {
            foreach (var component in gameObject.components.ToList())
            {
                if (gameObject.activeInHierarchy && !component.awoken)
                {
                    component.awoken = true;
                    Call(component, "Awake");
                }
                if (gameObject.activeInHierarchy && !component.isEnabled)
                {
                    component.isEnabled = true;
                    Call(component, "OnEnable");
                }
                else if (!gameObject.activeInHierarchy && component.isEnabled)
                {
                    component.isEnabled = false;
                    StopCoroutines(component as MonoBehaviour);
                    Call(component, "OnDisable");
                }
            }
            foreach (Transform child in gameObject.transform) Refresh(child.gameObject);
        }

        internal static void Call(Component component, string method, params object[] args)
        {
            var types = args.Select(a => a.GetType()).ToArray();
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
                if (found == null) continue;
                try { found.Invoke(component, args); }
                catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
                return;
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture2D texture;
    }
}
