// Plain stand-in for the Unity engine (not Unity's code): objects, components, the MonoBehaviour
// lifecycle, coroutines, Invoke, SendMessage, Instantiate/Destroy, and the host's frame loop (Engine).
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
        string _name;
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }
        internal virtual bool IsDestroyed => destroyed;

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object o) => Engine.doomed.Add(o);

        public static void DestroyImmediate(Object o)
        {
            if (o == null) return;
            // Unity refuses to destroy a Transform on its own. Here any component is removed, the
            // Transform at index 0 included, and after that `transform` reads whichever component
            // comes first.
            if (o is GameObject g) { g.Kill(); g.transform.SetParent(null); }
            else if (o is Component c) { c.Kill(); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }

        /// <summary>Clones the hierarchy of original, with every reference inside it pointed at the copy.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = true) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var src = original as GameObject ?? (original as Component).gameObject;
            var g = src.Clone(map);
            foreach (var c in map.Values.OfType<Component>().ToList()) c.Remap(map);
            g.name = src.name + "(Clone)";
            g.transform.SetParent(parent, worldPositionStays);
            if (g.activeInHierarchy) g.Each(b => b.Wake());
            return (T)map[original];
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every GameObject here starts with a RectTransform, where Unity's `new GameObject`
            // gets a plain Transform.
            components.Add(new RectTransform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (activeInHierarchy) Each(b => b.Wake());
            else if (was) Each(b => b.Sleep());
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && activeInHierarchy) b.Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Self and descendants in hierarchy order, active ones only unless asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool all)
        {
            if (!all && !activeInHierarchy) return;
            list.AddRange(components.OfType<T>());
            foreach (var t in transform.children) t.gameObject.Collect(list, all);
        }

        /// <summary>Calls the named method, private ones too, on every script of this object.</summary>
        public void SendMessage(string method, object value = null)
        {
            // A message that no script answers is dropped silently, unlike Unity, whose default
            // RequireReceiver option logs an error.
            foreach (var b in components.OfType<MonoBehaviour>().ToArray()) b.Call(method, value);
        }

        internal void Each(Action<MonoBehaviour> f)
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToArray()) f(b);
            foreach (var t in transform.children.ToArray())
                if (t.gameObject.activeSelf) t.gameObject.Each(f);
        }

        internal void Kill()
        {
            foreach (var c in components.ToArray()) c.Kill();
            foreach (var t in transform.children.ToArray()) t.gameObject.Kill();
            destroyed = true;
        }

        internal GameObject Clone(Dictionary<Object, Object> map)
        {
            var g = new GameObject(name) { activeSelf = activeSelf };
            g.components.Clear();
            foreach (var c in components)
            {
                var k = c.Copy(g);
                g.components.Add(k);
                map[c] = k;
            }
            map[this] = g;
            foreach (var t in transform.children) t.gameObject.Clone(map).transform.SetParent(g.transform);
            return g;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool IsDestroyed => destroyed || gameObject.destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string method, object value = null) => gameObject.SendMessage(method, value);

        internal Component Copy(GameObject g)
        {
            // MemberwiseClone copies every field, including private and unserialized ones, and the
            // copy shares lists and other reference fields with the original. Unity's Instantiate
            // copies only serialized fields and builds new instances of them.
            var c = (Component)MemberwiseClone();
            c.gameObject = g;
            c.ResetState();
            return c;
        }

        internal virtual void ResetState() { }
        internal virtual void Kill() => destroyed = true;

        /// <summary>Points fields (and arrays) that name an original of map at its copy.</summary>
        internal void Remap(Dictionary<Object, Object> map)
        {
            for (var t = GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(this);
                    if (v is Object o && map.TryGetValue(o, out var n)) f.SetValue(this, n);
                    else if (v is Object[] a && a.Any(x => x is not null && map.ContainsKey(x)))
                    {
                        var b = (Object[])a.Clone();
                        for (int i = 0; i < b.Length; i++)
                            if (b[i] is not null && map.TryGetValue(b[i], out n)) b[i] = n;
                        f.SetValue(this, b);
                    }
                }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        // Plain stored values: no parent maths, no layout.
        public Vector3 position, localPosition, localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => children.Count;
        /// <summary>
        /// This is a fixed axis that rotation never turns, unlike Unity's forward.
        /// </summary>
        public Vector3 forward => new Vector3(0, 0, 1);

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Add(this);
        }

        /// <summary>
        /// Euler angles are only summed and never wrapped into 0 to 360 as Unity reports them. An
        /// axis that is not along x, y or z gives other angles than Unity's turn about it.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) => localEulerAngles += axis * angle;

        internal override void ResetState()
        {
            _parent = null;
            children = new List<Transform>();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy) m.Call(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine
    {
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal bool done;
        internal int frame = Engine.frame;

        internal Coroutine(IEnumerator routine)
        {
            root = routine;
            stack.Push(routine);
        }

        /// <summary>Runs to the next yield unless still waiting; true once finished.</summary>
        internal bool Step()
        {
            if (wait is CustomYieldInstruction y && y.keepWaiting || wait is Coroutine c && !c.done) return false;
            while (stack.Count > 0)
            {
                var e = stack.Peek();
                if (!e.MoveNext()) { stack.Pop(); continue; }
                wait = e.Current;
                if (wait is IEnumerator inner) { stack.Push(inner); continue; }
                return false;
            }
            return done = true;
        }
    }

    public class YieldInstruction { }
    /// <summary>
    /// Yielding this resumes in the next frame's coroutine pass, not at the end of the current
    /// frame as in Unity.
    /// </summary>
    public class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float seconds) => until = Time.realtimeSinceStartup + seconds;
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal bool Running => !IsDestroyed && awoken && enabled && gameObject.activeInHierarchy;

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Engine.live.Add(this);
                Call("Awake");
            }
            if (enabled) Call("OnEnable");
        }

        internal void Sleep()
        {
            if (awoken && enabled) Call("OnDisable");
            routines.Clear();
        }

        internal void Tick()
        {
            if (!started)
            {
                started = true;
                if (Call("Start") is IEnumerator e) StartCoroutine(e);
            }
            // Only Start and Update run each frame here. LateUpdate and FixedUpdate, which Unity
            // calls, are never called.
            Call("Update");
        }

        internal override void ResetState()
        {
            awoken = started = false;
            routines = new List<Coroutine>();
        }

        internal override void Kill()
        {
            if (awoken && enabled && gameObject.activeInHierarchy) Call("OnDisable");
            if (awoken) Call("OnDestroy");
            destroyed = true;
            routines.Clear();
            Engine.live.Remove(this);
            Engine.invokes.RemoveAll(i => i.target == this);
        }

        /// <summary>Calls a method of this script by name, private ones too, with value when it takes one.</summary>
        internal object Call(string method, object value = null)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var mi))
            {
                for (var t = GetType(); mi == null && t != null; t = t.BaseType)
                    mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length <= 1);
                methods[key] = mi;
            }
            if (mi == null) return null;
            try { return mi.Invoke(this, mi.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine);
            if (!c.Step()) routines.Add(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine) => routines.RemoveAll(c => c.root == routine);
        public void StopCoroutine(Coroutine routine) => routines.Remove(routine);
        public void StopAllCoroutines() => routines.Clear();
        public void Invoke(string method, float time) => Engine.invokes.Add((this, method, Time.time + time));
        public void CancelInvoke(string method) => Engine.invokes.RemoveAll(i => i.target == this && i.method == method);
    }

    /// <summary>The host's frame loop (not Unity API): the start calls Frame in real time, tests with a fixed step.</summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static int frame;
        /// <summary>Keys held during the next frames; Input.GetKeyDown is true in the frame they go down.</summary>
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysBefore = new HashSet<KeyCode>();

        public static void Frame(float step)
        {
            frame++;
            Time.deltaTime = step;
            Time.time += step;
            Time.realtimeSinceStartup += step;
            foreach (var b in live.ToArray())
                if (b.Running) Guard(b.Tick);
            foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
                if (invokes.Remove(i)) Guard(() => i.target.Call(i.method));
            foreach (var b in live.ToArray())
                foreach (var c in b.routines.ToArray())
                    if (b.Running && c.frame != frame && b.routines.Contains(c)) Guard(() => { if (c.Step()) b.routines.Remove(c); });
            foreach (var o in doomed.ToArray()) Object.DestroyImmediate(o);
            doomed.Clear();
            keysBefore.Clear();
            keysBefore.UnionWith(keys);
        }

        /// <summary>Destroys every scripted object, so a new scene can be built.</summary>
        public static void Reset()
        {
            foreach (var b in live.ToArray()) Object.DestroyImmediate(b.gameObject);
            live.Clear();
            invokes.Clear();
            doomed.Clear();
            keys.Clear();
            keysBefore.Clear();
        }

        // As in Unity, an exception in one script is printed and the frame goes on.
        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.Log("Exception: " + e); }
        }
    }
}
