// Plain stand-in for the Unity engine (its player loop), for running the scripts outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        public static TextWriter Log = TextWriter.Synchronized(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        internal static double t;
        internal static int hold;
        internal static readonly List<GameObject> all = new();
        internal static readonly List<(Object o, double at)> kills = new();
        internal static readonly List<(MonoBehaviour b, string m, double at)> timers = new();
        internal static readonly List<Coroutine> routines = new();
        static readonly Queue<(SendOrPostCallback d, object s)> posts = new();
        static readonly Context ctx = new();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { lock (posts) posts.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public static void Post(Action action) => ctx.Post(_ => action(), null);

        public static GameObject Prefab(string name, bool ui = false) => new(name, ui ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { asset = true };

        /// <summary>
        /// Awake and OnEnable are held back until build returns and then run for each root tree,
        /// whereas Unity calls them at once when a component is added to an active object.
        /// </summary>
        public static void Load(Action build)
        {
            hold++;
            try { build(); } finally { hold--; }
            foreach (var g in all.Where(g => g.transform.parent == null).ToArray()) Refresh(g);
        }

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (var end = t + seconds; t < end - 1e-6; Thread.Sleep((int)(dt * 1000))) Step(dt);
        }

        public static void Step(float dt = 0.02f) => InContext(() =>
        {
            Time.deltaTime = dt;
            t += dt;
            int n;
            lock (posts) n = posts.Count;
            for (; n > 0; n--)
            {
                (SendOrPostCallback d, object s) p;
                lock (posts) p = posts.Dequeue();
                Safe(() => p.d(p.s));
            }
            foreach (var x in timers.Where(x => x.at <= t + 1e-6).ToArray())
            {
                timers.Remove(x);
                if (!x.b.dead) Call(x.b, x.m);
            }
            foreach (var b in Live()) if (b.live && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (var b in Live()) if (b.live && b.started) Call(b, "Update");
            foreach (var c in routines.ToArray()) Tick(c);
            Safe(DG.Tweening.DOTween.Step);
            foreach (var b in Live()) if (b.live && b.started) Call(b, "LateUpdate");
            foreach (var k in kills.Where(k => k.at <= t + 1e-6).ToArray())
            {
                kills.Remove(k);
                Safe(() => Kill(k.o));
            }
            Time.frameCount++;
        });

        static MonoBehaviour[] Live() => all.SelectMany(g => g.comps).OfType<MonoBehaviour>().Where(b => b.live).ToArray();

        static void InContext(Action a)
        {
            var prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ctx);
            try { a(); } finally { if (prev != null) SynchronizationContext.SetSynchronizationContext(prev); }
        }

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException { InnerException: { } i } ? i : e); }
        }

        internal static void Call(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var ty = key.Item1; m == null && ty != null; ty = ty.BaseType)
                    m = ty.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                methods[key] = m;
            }
            // Any message whose method returns IEnumerator is started as a coroutine, Awake,
            // Update and LateUpdate included, whereas Unity accepts a coroutine for Start but
            // reports an error for those.
            if (m != null) Safe(() => { if (m.Invoke(b, null) is IEnumerator e) b.StartCoroutine(e); });
        }

        internal static void Refresh(GameObject g)
        {
            if (hold > 0) return;
            InContext(() =>
            {
                foreach (var b in g.comps.OfType<Behaviour>().ToArray())
                {
                    bool act = g.activeInHierarchy && g.InScene && !b.dead;
                    if (act && !b.awoken) { b.awoken = true; if (b is MonoBehaviour m) Call(m, "Awake"); }
                    bool on = act && b.enabled && !b.dead;
                    if (on != b.live) { b.live = on; if (b is MonoBehaviour m) Call(m, on ? "OnEnable" : "OnDisable"); }
                }
                foreach (var k in g.transform.kids.ToArray()) Refresh(k.gameObject);
            });
        }

        internal static void Tick(Coroutine c)
        {
            while (!c.done)
            {
                if (c.owner.dead || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (Time.frameCount <= c.frame || c.wait > t + 1e-6 || c.sub is { done: false }) return;
                else
                {
                    var e = c.stack.Peek();
                    bool more = false;
                    Safe(() => more = e.MoveNext());
                    if (!more) { c.stack.Pop(); c.done = c.stack.Count == 0; continue; }
                    if (e.Current is IEnumerator n) { c.stack.Push(n); continue; }
                    c.frame = Time.frameCount;
                    c.wait = e.Current is WaitForSeconds w ? t + w.s : 0;
                    c.sub = e.Current as Coroutine;
                }
            }
            routines.Remove(c);
        }

        static void Kill(Object o)
        {
            if (o.dead) return;
            if (o is GameObject g)
            {
                foreach (var k in g.transform.kids.ToArray()) Kill(k.gameObject);
                foreach (var c in g.comps.ToArray()) Kill(c);
                g.transform.p?.kids.Remove(g.transform);
                all.Remove(g);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.live) { b.live = false; Call(b, "OnDisable"); }
                    if (b.awoken) Call(b, "OnDestroy");
                }
                c.gameObject.comps.Remove(c);
            }
            o.dead = true;
        }

        internal static T Copy<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<object, object>();
            GameObject g;
            hold++;
            try
            {
                g = Clone(original as GameObject ?? (original as Component).gameObject, map);
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component)
                        foreach (var f in Fields(kv.Key.GetType())) f.SetValue(kv.Value, Val(f.GetValue(kv.Key), f.FieldType, map, 0));
                g.name += "(Clone)";
                g.transform.SetParent(parent, false);
                if (position is { } pos) { g.transform.position = pos; g.transform.rotation = rotation; }
            }
            finally { hold--; }
            Refresh(g);
            return (T)map[original];
        }

        static GameObject Clone(GameObject s, Dictionary<object, object> map)
        {
            var g = new GameObject(s.name, s.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { tag = s.tag, act = s.act };
            map[s] = g;
            map[s.transform] = g.transform;
            foreach (var c in s.comps.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = g;
                g.comps.Add(n);
                map[c] = n;
            }
            foreach (var k in s.transform.kids) Clone(k.gameObject, map).transform.SetParent(g.transform, false);
            return g;
        }

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var ty = type; ty != typeof(Component); ty = ty.BaseType)
                foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) yield return f;
        }

        static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serialized(f.FieldType);

        /// <summary>
        /// Arrays of arrays and lists of lists pass this check through the recursion, while Unity
        /// does not serialize nested collections, so Instantiate here copies fields that a Unity
        /// clone would leave at their defaults.
        /// </summary>
        static bool Serialized(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t) ||
            (t.IsArray ? Serialized(t.GetElementType())
            : t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0])
            : t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(object).Assembly);

        internal static object Val(object v, Type t, Dictionary<object, object> map, int depth)
        {
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t == typeof(string)) return v ?? "";
            if (typeof(Object).IsAssignableFrom(t)) return v != null && map != null && map.TryGetValue(v, out var m) ? m : v;
            if (typeof(UnityEventBase).IsAssignableFrom(t))
            {
                var e = (UnityEventBase)Activator.CreateInstance(t);
                if (v is UnityEventBase s)
                    e.persistent.AddRange(s.persistent.Select(d => d.Target != null && map != null && map.TryGetValue(d.Target, out var o) ? Delegate.CreateDelegate(d.GetType(), o, d.Method) : d));
                return e;
            }
            if (t.IsArray)
            {
                var s = (Array)v ?? Array.CreateInstance(t.GetElementType(), 0);
                var a = Array.CreateInstance(t.GetElementType(), s.Length);
                for (int i = 0; i < s.Length; i++) a.SetValue(Val(s.GetValue(i), t.GetElementType(), map, depth), i);
                return a;
            }
            if (t.IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(t);
                if (v != null) foreach (var x in (IList)v) l.Add(Val(x, t.GetGenericArguments()[0], map, depth));
                return l;
            }
            if (depth > 7 || !t.IsValueType && t.GetConstructor(Type.EmptyTypes) == null) return v;
            var r = Activator.CreateInstance(t);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (Serialized(f)) f.SetValue(r, Val(v == null ? f.GetValue(r) : f.GetValue(v), f.FieldType, map, depth + 1));
            return r;
        }

        internal static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;

        public static string Dump()
        {
            var sb = new StringBuilder();
            void D(GameObject g, int d)
            {
                sb.Append(' ', 2 * d).Append(g.name).Append(g.activeSelf ? " [on] " : " [off] ").Append(g.transform.position);
                foreach (var c in g.comps.Skip(1))
                    sb.Append(' ').Append(c.GetType().Name).Append(c switch
                    {
                        Text x => $" \"{x.text}\"",
                        InputField x => $" \"{x.text}\"",
                        Image x => $" <{x.sprite?.name}>",
                        Behaviour { enabled: false } => " (disabled)",
                        _ => ""
                    });
                sb.AppendLine();
                foreach (var k in g.transform.kids) D(k.gameObject, d + 1);
            }
            foreach (var g in all.Where(g => g.transform.parent == null && !g.asset)) D(g, 0);
            return sb.ToString();
        }

        public static void Clear()
        {
            InContext(() => { foreach (var g in all.Where(g => g.transform.parent == null).ToArray()) Safe(() => Kill(g)); });
            all.Clear(); kills.Clear(); timers.Clear(); routines.Clear(); DG.Tweening.DOTween.tweens.Clear();
            lock (posts) posts.Clear();
            t = 0;
            Time.frameCount = 0;
            Input.held.Clear();
            Input.axes.Clear();
            Application.quitRequested = Photon.Pun.PhotonNetwork.connected = Photon.Pun.PhotonNetwork.inRoom = false;
            Photon.Pun.PhotonNetwork.mine.Clear();
        }
    }
}
