// Stand-in for the Unity engine: only the members that the game's scripts call, each doing its
// real work, and a frame loop (Loop) that does the engine's part: Awake, Start, Update,
// coroutines and Invoke timers on simulated time, and input given for one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Unlike Unity, which destroys at the end of the frame and, for a component, removes only
        /// that component, this stub drops the whole object and its children from the loop at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null) return;
            go.transform.parent = null;
            Loop.remove(go);
        }

        /// <summary>
        /// Takes at most one component per object, the first that matches, where Unity returns
        /// every matching component.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Loop.objects)
            {
                T c = go.GetComponent<T>();
                if (c != null && go.activeInHierarchy) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer = 0;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Loop.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public void SetActive(bool value) { active = value; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return null;
        }

        /// <summary>
        /// Awake runs here even on an inactive object; Unity waits until the object becomes active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour m) Loop.call(m, "Awake");
            return c;
        }

        /// <summary>The active object of that name.</summary>
        public static GameObject Find(string name)
        {
            return Loop.objects.Find(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) { Loop.run(new Loop.Routine { owner = this, steps = routine }); }

        public void Invoke(string methodName, float time)
        {
            Loop.timers.Add(new Loop.Routine { owner = this, wakeTime = Loop.time + time, call = () => Loop.call(this, methodName) });
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return parentTransform; }
            // Unity's parent setter keeps the world position by changing localPosition; this one
            // keeps localPosition, so the world position moves with the new parent.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
            set
            {
                if (parent == null) { localPosition = value; return; }
                Vector3 s = parent.lossyScale, d = value - parent.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>The child at that path of names (a/b), inactive children too.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string path) { return Find(path); }

        // No object here is rotated, so a direction is unchanged.
        public Vector3 TransformDirection(Vector3 direction) { return direction; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        /// <summary>
        /// Exact float comparison, where Unity's operator treats vectors within a tiny distance as
        /// equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object other) { return other is Vector2 v && this == v; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f); } }
        public static Color yellow { get { return new Color(1f, 0.92f, 0.016f); } }
        public static Color green { get { return new Color(0f, 1f, 0f); } }
        public static Color blue { get { return new Color(0f, 0f, 1f); } }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) { generator = new System.Random(seed); }
        public static int Range(int min, int max) { return generator.Next(min, max); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None, Escape }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static bool multiTouchEnabled = true;
        internal static Touch? touch;
        internal static KeyCode key;
        public static int touchCount { get { return touch == null ? 0 : 1; } }
        /// <summary>
        /// The index is ignored and the frame's one touch is returned; Unity can report several
        /// touches and throws on an index out of range.
        /// </summary>
        public static Touch GetTouch(int index) { return touch.Value; }
        public static bool GetKeyDown(KeyCode code) { return key == code; }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public Vector2 size = new Vector2(1f, 1f);
    }

    public class BoxCollider2D : Collider2D
    {
    }

    public static class Physics2D
    {
        /// <summary>The active collider within radius of point, the one with the lowest z where several.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            Collider2D found = null;
            foreach (GameObject go in Loop.objects)
            {
                Collider2D c = go.GetComponent<Collider2D>();
                if (c == null || !c.enabled || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                Vector3 s = go.transform.lossyScale, centre = go.transform.position + Vector3.Scale(s, c.offset);
                float dx = Math.Max(Math.Abs(point.x - centre.x) - Math.Abs(c.size.x * s.x) / 2f, 0f);
                float dy = Math.Max(Math.Abs(point.y - centre.y) - Math.Abs(c.size.y * s.y) / 2f, 0f);
                if (dx * dx + dy * dy <= radius * radius && (found == null || centre.z < found.transform.position.z)) found = c;
            }
            return found;
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, int> values = new Dictionary<string, int>();
        public readonly List<string> triggers = new List<string>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public void SetBool(string name, bool value) { values[name] = value ? 1 : 0; }
        public void SetInteger(string name, int value) { values[name] = value; }
        public void SetTrigger(string name) { triggers.Add(name); }
        public bool GetBool(string name) { return GetInteger(name) != 0; }
        public int GetInteger(string name) { return values.TryGetValue(name, out int v) ? v : 0; }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public static class Resources
    {
        /// <summary>The asset at that path under Resources/ beside the build, any extension; null when there is none.</summary>
        public static Object Load(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Array.Find(Directory.GetFiles(dir), f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) : null;
            if (file == null) return null;
            Object asset;
            switch (Path.GetExtension(file))
            {
                case ".png": asset = new Sprite(); break;
                case ".controller": asset = new RuntimeAnimatorController(); break;
                default: asset = new Spine.Unity.SkeletonDataAsset(); break;
            }
            asset.name = Path.GetFileName(path);
            return asset;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, int> values;

        static Dictionary<string, int> load()
        {
            if (values != null) return values;
            values = new Dictionary<string, int>();
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] kv = line.Split('=');
                    values[kv[0]] = int.Parse(kv[1]);
                }
            }
            return values;
        }

        static void save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> kv in values) lines.Add(kv.Key + "=" + kv.Value);
            File.WriteAllLines(file, lines);
        }

        public static int GetInt(string key, int defaultValue = 0) { return load().TryGetValue(key, out int v) ? v : defaultValue; }
        /// <summary>
        /// Each set writes the file at once; Unity writes prefs to disk only on Save or when the
        /// application quits.
        /// </summary>
        public static void SetInt(string key, int value) { load()[key] = value; save(); }
        public static void DeleteAll() { load().Clear(); save(); }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Screen
    {
        public static int width = 720;
        public static int height = 1280;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Loop.objects)
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy) return go.GetComponent<Camera>();
                }
                return null;
            }
        }

        float unitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / unitsPerPixel + Screen.width / 2f, (p.y - c.y) / unitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    /// <summary>The engine's frame loop, the stand-in's one addition.</summary>
    public static class Loop
    {
        public const float frameTime = 1f / 60f;
        public static float time;
        static int frameCount;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> started = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<Routine> timers = new List<Routine>();

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public Action call;
            public float wakeTime;
            public int frame = frameCount;
        }

        /// <summary>Calls the script's own method of that name, public or not, where it has one.</summary>
        internal static void call(MonoBehaviour m, string method)
        {
            m.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(m, null);
        }

        internal static void remove(GameObject go)
        {
            objects.Remove(go);
            for (int i = go.transform.childCount - 1; i >= 0; i--) remove(go.transform.GetChild(i).gameObject);
        }

        /// <summary>Ends the scene: every object, routine and timer goes.</summary>
        public static void Clear()
        {
            objects.Clear();
            started.Clear();
            routines.Clear();
            timers.Clear();
        }

        // A routine waits at least to the next frame, and until its time has come.
        static bool due(Routine r) { return r.frame < frameCount && r.wakeTime <= time + 0.0001f; }

        static bool alive(MonoBehaviour m) { return objects.Contains(m.gameObject); }

        internal static void run(Routine r)
        {
            while (r.steps.MoveNext())
            {
                if (r.steps.Current == null || r.steps.Current is WaitForSeconds)
                {
                    r.wakeTime = time + ((r.steps.Current as WaitForSeconds)?.seconds ?? 0f);
                    r.frame = frameCount;
                    routines.Add(r);
                    return;
                }
            }
        }

        /// <summary>
        /// One frame: the touch and key are given for this frame only; beforeUpdate runs as the
        /// event system would, before the scripts' Update.
        /// </summary>
        public static void Frame(Touch? touch = null, KeyCode key = KeyCode.None, Action beforeUpdate = null)
        {
            time += frameTime;
            frameCount++;
            Input.touch = touch;
            Input.key = key;
            foreach (MonoBehaviour m in behaviours())
            {
                if (started.Contains(m) || !alive(m)) continue;
                started.Add(m);
                call(m, "Start");
            }
            beforeUpdate?.Invoke();
            foreach (MonoBehaviour m in behaviours())
            {
                if (alive(m)) call(m, "Update");
            }
            foreach (Routine r in timers.ToArray())
            {
                if (!due(r) || !timers.Remove(r)) continue;
                if (alive(r.owner)) r.call();
            }
            foreach (Routine r in routines.ToArray())
            {
                if (!due(r) || !routines.Remove(r)) continue;
                if (alive(r.owner)) run(r);
            }
            Input.touch = null;
            Input.key = KeyCode.None;
        }

        static List<MonoBehaviour> behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour m && m.enabled) list.Add(m);
                }
            }
            return list;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static string loadedScene;

        /// <summary>Ends the scene that is loaded and records the name of the one asked for.</summary>
        public static void LoadScene(string sceneName)
        {
            // Unity loads the scene at the next frame and builds its objects; here the old scene
            // is cleared at once and nothing new is created, only the name is kept.
            Loop.Clear();
            loadedScene = sceneName;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Scrollbar : Behaviour
    {
        public float value;
    }

    public class Slider : Behaviour
    {
        public float value;
    }
}
