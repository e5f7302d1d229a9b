// Stand-in for the Unity engine (UnityEngine): only the types and members that the plugin and its
// host call. It keeps the engine behaviour they rely on: AddComponent runs Awake, EngineLoop.Step is a
// host frame (Update, coroutines, the clock, one frame of key states), Destroy runs OnDestroy and
// gives Unity's null, FindObjectsByType lists live components. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// Unlike Unity, which destroys at the end of the current frame, this runs OnDestroy,
        /// detaches the object and makes it compare equal to null at once, children first.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) Destroy(child.gameObject);
                foreach (Component c in go.m_components.ToList()) Destroy(c);
                go.transform.SetParent(null, true);
                GameObject.s_live.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour) Send(c, "OnDestroy");
                c.gameObject.m_components.Remove(c);
            }
            obj.m_destroyed = true;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.s_live.SelectMany(go => go.m_components).OfType<T>().ToArray();

        /// <summary>Calls a Unity message (Awake, Update, OnDestroy) the way the engine does: by name.</summary>
        internal static void Send(Component target, string message)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }
    }

    public enum FindObjectsSortMode { None }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();

        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            s_live.Add(this);
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.m_gameObject = this;
            m_components.Add(transform);
            foreach (Type t in components.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Send(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            m_components.OfType<T>().Concat(transform.m_children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Transform parent => m_parent;
        public int childCount => m_children.Count;

        /// <summary>
        /// Only parent positions are summed; unlike Unity, a parent's rotation and scale do not
        /// move a child's world position.
        /// </summary>
        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            m_parent?.m_children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Transform GetChild(int index) => m_children[index];
        /// <summary>
        /// Matches only the name of a direct child; unlike Unity's Find, a path such as "a/b" is
        /// not followed.
        /// </summary>
        public Transform Find(string n) => m_children.FirstOrDefault(t => t.name == n);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now; each later frame resumes it once.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { m_owner = this, m_routine = routine };
            // Whatever the routine yields is ignored and it resumes on every Step, unlike Unity,
            // which waits on yields such as WaitForSeconds.
            if (routine.MoveNext()) EngineLoop.s_coroutines.Add(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine) => EngineLoop.s_coroutines.Remove(routine);
    }

    /// <summary>
    /// The host's frame: what the engine does once per frame for the parts the plugin uses. Not a
    /// Unity type; the host calls it where the engine would run a frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        public static void Step(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                if (b && b.enabled) Object.Send(b, "Update");
            foreach (Coroutine co in s_coroutines.ToList())
                if (!co.m_owner || !co.m_routine.MoveNext()) s_coroutines.Remove(co);
            Input.EndFrame();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { None, Q, R, F, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();

        /// <summary>
        /// Unlike Unity, where GetKey stays true while a key is held and GetKeyDown only in the
        /// frame of the press, here both answer the same and a key lasts only until the next Step
        /// ends.
        /// </summary>
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_held.Contains(key);

        /// <summary>The host presses a key: it is down and held until the end of the next frame.</summary>
        public static void SetKey(KeyCode key) => s_held.Add(key);

        internal static void EndFrame() => s_held.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x:0.0}, {y:0.0})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 positiveInfinity => new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);

        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString() => $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        public static int PropertyToID(string name) => s_ids.TryGetValue(name, out int id) ? id : s_ids[name] = s_ids.Count + 1;
    }

    /// <summary>A material holds the colour properties its shader was given and its enabled keywords.</summary>
    public class Material : Object
    {
        readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
        readonly HashSet<string> m_keywords = new HashSet<string>();

        public bool HasProperty(int nameID) => m_colors.ContainsKey(nameID);
        public Color GetColor(int nameID) => m_colors.TryGetValue(nameID, out Color c) ? c : Color.black;
        public void SetColor(int nameID, Color value) => m_colors[nameID] = value;
        public bool IsKeywordEnabled(string keyword) => m_keywords.Contains(keyword);
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Unlike Unity, whose getter returns a copy of the array, this returns the stored array
        /// itself.
        /// </summary>
        public Material[] materials { get; set; } = new Material[0];
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public enum LightType { Point }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range;
        public float intensity;
    }
}
