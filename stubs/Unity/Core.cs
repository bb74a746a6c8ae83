// Plain stand-in for the Unity engine (UnityEngine objects, components and services), for running the scripts outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool dead;
        public virtual string name { get; set; }
        public static bool operator ==(Object a, Object b) => (a is null || a.dead) ? (b is null || b.dead) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public static void Destroy(Object o, float t = 0) { if (o is not null) Engine.kills.Add((o, Engine.t + t)); }
        public static T Instantiate<T>(T original) where T : Object => Engine.Copy(original, null, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Copy(original, parent, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object => Engine.Copy(original, parent, position, rotation);
        public static T FindObjectOfType<T>() where T : Object => Engine.all.Where(g => g.activeInHierarchy && g.InScene).SelectMany(g => g.comps).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> comps = new();
        internal bool asset, act = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            comps.Add(transform);
            Engine.all.Add(this);
            foreach (var c in components.Where(c => c != typeof(RectTransform))) AddComponent(c);
        }

        internal bool InScene => transform.parent is { } p ? p.gameObject.InScene : !asset;
        public bool activeSelf => act;
        public bool activeInHierarchy => act && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { if (act != value) { act = value; Engine.Refresh(this); } }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            comps.Add(c);
            foreach (var f in Engine.Fields(type)) f.SetValue(c, Engine.Val(f.GetValue(c), f.FieldType, null, 0));
            Engine.Refresh(this);
            return c;
        }
        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public static GameObject Find(string name) => Engine.all.FirstOrDefault(g => g.activeInHierarchy && g.InScene && ("/" + Engine.Path(g)).EndsWith("/" + name.TrimStart('/')));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            includeInactive || gameObject.activeInHierarchy
                ? gameObject.comps.OfType<T>().Concat(transform.kids.SelectMany(k => k.GetComponentsInChildren<T>(includeInactive))).ToArray()
                : Array.Empty<T>();
        public T GetComponentInParent<T>() => GetComponent<T>() is { } c ? c : transform.parent != null ? transform.parent.GetComponentInParent<T>() : default;
    }

    public class Transform : Component
    {
        internal Transform p;
        internal readonly List<Transform> kids = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => p; set => SetParent(value); }
        public Vector3 position { get => p == null ? localPosition : p.TransformPoint(localPosition); set => localPosition = p == null ? value : p.InverseTransformPoint(value); }
        public Quaternion rotation { get => p == null ? localRotation : p.rotation * localRotation; set => localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
        public Vector3 lossyScale => p == null ? localScale : Vector3.Scale(p.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 v)
        {
            var l = localPosition + localRotation * Vector3.Scale(localScale, v);
            return p == null ? l : p.TransformPoint(l);
        }
        public Vector3 InverseTransformPoint(Vector3 v)
        {
            var l = Quaternion.Inverse(localRotation) * ((p == null ? v : p.InverseTransformPoint(v)) - localPosition);
            return new(l.x / localScale.x, l.y / localScale.y, l.z / localScale.z);
        }
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 pos = position, sc = lossyScale;
            var rot = rotation;
            p?.kids.Remove(this);
            p = parent;
            parent?.kids.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new(sc.x / ps.x, sc.y / ps.y, sc.z / ps.z);
            }
            Engine.Refresh(gameObject);
        }
        public void SetSiblingIndex(int index)
        {
            if (p == null) return;
            p.kids.Remove(this);
            p.kids.Insert(Mathf.Clamp(index, 0, p.kids.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void Translate(Vector3 translation) => position += rotation * translation;
        public void Rotate(Vector3 eulers) => localRotation *= Quaternion.Euler(eulers);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// Only the width is filled from sizeDelta, and height and position stay zero, unlike
        /// Unity, where rect takes both axes from sizeDelta and the anchors.
        /// </summary>
        public Rect rect => new() { width = sizeDelta.x };
    }

    public class Behaviour : Component
    {
        [SerializeField] bool on = true;
        internal bool awoken, live;
        public bool enabled { get => on; set { if (on != value) { on = value; Engine.Refresh(gameObject); } } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public void Invoke(string methodName, float time) => Engine.timers.Add((this, methodName, Engine.t + time));
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Engine.routines.Add(c);
            Engine.Tick(c);
            return c;
        }
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new();
        internal MonoBehaviour owner;
        internal Coroutine sub;
        internal double wait;
        internal int frame = -1;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float s;
        public WaitForSeconds(float seconds) => s = seconds;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.all.SelectMany(g => g.comps).OfType<Camera>().FirstOrDefault(c => c.live && c.gameObject.tag == "MainCamera");
    }

    public class AudioListener : Behaviour { }

    public class CharacterController : Component
    {
        /// <summary>
        /// Moves by the full motion with no collision test and returns nothing, unlike Unity, where
        /// Move stops at colliders and returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion) => transform.position += motion;
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Component
    {
        public Material material = new();
    }

    public class Sprite : Object { }

    public static class Shader
    {
        public static int PropertyToID(string name) => name.GetHashCode();
        static readonly Dictionary<int, Vector3> globals = new();
        public static void SetGlobalVector(int nameID, Vector3 value) => globals[nameID] = value;
        public static Vector3 GetGlobalVector(string name) => globals.GetValueOrDefault(PropertyToID(name));
    }

    public static class Time
    {
        static readonly Stopwatch watch = Stopwatch.StartNew();
        public static float time => (float)Engine.t;
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)watch.Elapsed.TotalSeconds;
    }

    public enum KeyCode { Space, B, R, T, V, UpArrow, DownArrow, RightArrow, LeftArrow }

    public static class Input
    {
        internal static readonly Dictionary<KeyCode, int> held = new();
        internal static readonly Dictionary<string, float> axes = new();
        public static bool GetKey(KeyCode key) => held.ContainsKey(key);
        public static bool GetKeyDown(KeyCode key) => held.TryGetValue(key, out var f) && f == Time.frameCount;
        /// <summary>
        /// An axis that was never set gives 0 in this stub, unlike Unity, which throws
        /// ArgumentException for an axis that is not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
        public static void SetKey(KeyCode key, bool down) { if (!down) held.Remove(key); else held.TryAdd(key, Time.frameCount); }
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Log.WriteLine(message);
        /// <summary>
        /// The context argument is ignored here, while Unity uses it to link the logged message to
        /// that object.
        /// </summary>
        public static void LogError(object message, Object context = null) => Engine.Log.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => LogError(exception);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for the life of the process, unlike Unity, which stores
        /// PlayerPrefs on disk across runs.
        /// </summary>
        static readonly Dictionary<string, string> values = new();
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.GetValueOrDefault(key, defaultValue);
        public static void DeleteAll() => values.Clear();
    }

    public static class Application
    {
        /// <summary>
        /// A fixed relative path here, unlike Unity, where streamingAssetsPath points into the
        /// player's or project's own data folder.
        /// </summary>
        public static string streamingAssetsPath = ".";
        public static bool quitRequested;
        /// <summary>
        /// Quit only sets quitRequested and the process keeps running, unlike Unity, where it
        /// closes the built player.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteAlways : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}
