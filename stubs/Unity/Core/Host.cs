// Stand-in for Unity's player loop (Unity is not on this machine): the host API, message dispatch, activation, destruction, scenes and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// A fixed length for every Frame call, so deltaTime stays the same from frame to frame
        /// unless this is changed. Unity instead measures the real time that passed between frames.
        /// </summary>
        public static float frameTime = 1f / 60f;

        internal enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy,
            OnTriggerEnter, OnTriggerStay, OnTransformParentChanged, OnTransformChildrenChanged }
        internal sealed class TypeInfo { public readonly MethodInfo[] msgs = new MethodInfo[13]; public int order; }

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Collider> s_colliders = new List<Collider>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static SceneData s_active = new SceneData { name = "Default", loaded = true };
        internal static int s_frame;
        // One list per looped message (FixedUpdate, Update, LateUpdate, OnGUI), in execution order.
        static readonly List<MonoBehaviour>[] s_loop = { new List<MonoBehaviour>(), new List<MonoBehaviour>(), new List<MonoBehaviour>(), new List<MonoBehaviour>() };
        static readonly List<MonoBehaviour> s_starts = new List<MonoBehaviour>();
        static readonly List<Component> s_deferred = new List<Component>();
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        static readonly Dictionary<Type, TypeInfo> s_types = new Dictionary<Type, TypeInfo>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_methods = new Dictionary<(Type, string, Type), MethodInfo>();
        internal static int s_defer;
        static string s_pendingScene;
        static bool s_inFrame, s_loading;

        public static void RegisterScene(string name, Action build) => s_builders[name] = build;

        public static GameObject NewPrefab(string name) => new GameObject(name) { _assetRoot = true };

        public static void Frame()
        {
            UnityEngine.InputSystem.InputSystem.Update();
            if (s_pendingScene != null) { var n = s_pendingScene; s_pendingScene = null; Load(n); }
            s_inFrame = true;
            try
            {
                s_frame++;
                Time.unscaledDeltaTime = frameTime;
                Time.s_deltaTime = Math.Min(frameTime, Time.maximumDeltaTime) * Time.timeScale;
                Time.s_time += Time.s_deltaTime;
                RunStarts();
                while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6)
                {
                    Time.s_fixedTime += Time.fixedDeltaTime;
                    Time.s_inFixed = true;
                    try { RunStarts(); CallAll(0, Msg.FixedUpdate); Physics.Pass(); }
                    finally { Time.s_inFixed = false; }
                }
                RunStarts();
                CallAll(1, Msg.Update);
                RunCoroutines();
                CallAll(2, Msg.LateUpdate);
                GUI.s_labels.Clear();
                // OnGUI runs once per frame here. Unity calls it several times a frame, once for
                // each GUI event, such as Layout and Repaint.
                CallAll(3, Msg.OnGUI);
                while (s_pendingDestroy.Count > 0)
                {
                    var a = s_pendingDestroy.ToArray();
                    s_pendingDestroy.Clear();
                    foreach (var o in a) DestroyNow(o);
                }
                foreach (var l in s_loop) l.RemoveAll(b => b._destroyed);
            }
            finally { s_inFrame = false; }
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }

        public static void Reset()
        {
            s_pendingScene = null;
            s_defer = 0;
            s_deferred.Clear();
            var roots = s_objects.FindAll(g => !g._destroyed && g._transform._parent is null && !g._assetRoot);
            for (int i = roots.Count - 1; i >= 0; i--) DestroyNow(roots[i]);
            foreach (var g in s_objects) { g._destroyed = true; foreach (var c in g._components) c._destroyed = true; }
            s_objects.Clear(); s_colliders.Clear(); s_coroutines.Clear(); s_starts.Clear(); s_pendingDestroy.Clear(); s_builders.Clear();
            foreach (var l in s_loop) l.Clear();
            s_active = new SceneData { name = "Default", loaded = true };
            s_frame = 0;
            s_inFrame = s_loading = false;
            frameTime = 1f / 60f;
            Time.Reset();
            PlayerPrefs.s_values.Clear();
            Resources.s_cache.Clear();
            Physics.Reset();
            Application.targetFrameRate = -1;
        }

        // ---- scenes
        internal static void LoadScene(string name)
        {
            if (!s_builders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered"); return; }
            // Unity, by contrast, never finishes a LoadScene call before it returns: the load
            // always completes in the next frame, even when called outside the player loop.
            if (s_inFrame || s_loading || s_defer > 0) s_pendingScene = name;
            else Load(name);
        }

        // Unloads the active scene, then builds the named one; Awake/OnEnable wait until the builder returns.
        static void Load(string name)
        {
            s_loading = true;
            try
            {
                var old = s_active;
                var roots = s_objects.FindAll(g => !g._destroyed && g._transform._parent is null && !g._assetRoot && g._scene == old);
                for (int i = roots.Count - 1; i >= 0; i--) DestroyNow(roots[i]);
                old.loaded = false;
                s_active = new SceneData { name = name };
                s_defer++;
                try { s_builders[name](); }
                finally { s_defer--; }
                FlushDeferred();
                s_active.loaded = true;
            }
            finally { s_loading = false; }
        }

        // ---- messages
        internal static TypeInfo Info(Type t)
        {
            if (s_types.TryGetValue(t, out var ti)) return ti;
            ti = new TypeInfo { order = t.GetCustomAttribute<DefaultExecutionOrder>(false)?.order ?? 0 };
            var names = Enum.GetNames(typeof(Msg));
            for (int i = 0; i < names.Length; i++)
                ti.msgs[i] = FindMethod(t, names[i], i >= (int)Msg.OnTriggerEnter && i <= (int)Msg.OnTriggerStay ? typeof(Collider) : null);
            return s_types[t] = ti;
        }

        // A method of that name, private ones and base classes' included, taking nothing or an argType.
        internal static MethodInfo FindMethod(Type type, string name, Type argType)
        {
            if (s_methods.TryGetValue((type, name, argType), out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 || ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType)) { found = m; break; }
                }
            return s_methods[(type, name, argType)] = found;
        }

        internal static object Call(MonoBehaviour b, MethodInfo m, object arg = null)
        {
            if (m == null) return null;
            try { return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }
        static object Send(MonoBehaviour b, Msg msg, object arg = null) => Call(b, b.info.msgs[(int)msg], arg);

        // To the awake MonoBehaviours of an active object (transform and physics messages).
        internal static void SendGO(GameObject go, Msg msg, object arg = null)
        {
            if (go._destroyed || !go.activeInHierarchy) return;
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour b && b._awoken && !b._destroyed) Send(b, msg, arg);
        }
        internal static void SendTree(GameObject go, Msg msg)
        {
            if (!go.activeInHierarchy) return;
            SendGO(go, msg);
            foreach (var t in go._transform._children.ToArray()) SendTree(t._go, msg);
        }

        static int Order(Component c) => c is MonoBehaviour m ? m.info.order : 0;
        static int Compare(Component a, Component b)
        {
            int c = Order(a).CompareTo(Order(b));
            return c != 0 ? c : a.GetInstanceID().CompareTo(b.GetInstanceID());
        }

        static void CallAll(int list, Msg msg)
        {
            foreach (var b in s_loop[list].ToArray())
                if (b._onEnabled && b._started && !b._destroyed) Send(b, msg);
        }

        static void RunStarts()
        {
            while (s_starts.Count > 0)
            {
                var a = s_starts.ToArray();
                s_starts.Clear();
                Array.Sort(a, Compare);
                foreach (var m in a)
                {
                    if (m._started || m._destroyed || !m._onEnabled) continue;
                    m._started = true;
                    if (Send(m, Msg.Start) is IEnumerator e) m.StartCoroutine(e);
                }
            }
        }

        // ---- activation
        internal static void Activate(Component c) { if (s_defer > 0) s_deferred.Add(c); else DoActivate(c); }

        internal static void FlushDeferred()
        {
            var a = s_deferred.ToArray();
            s_deferred.Clear();
            Array.Sort(a, Compare);
            foreach (var c in a) DoActivate(c);
        }

        static void DoActivate(Component c)
        {
            if (c._destroyed || !c._go.activeInHierarchy || c._go.isAsset) return;
            if (!c._awoken)
            {
                c._awoken = true;
                if (c is MonoBehaviour m)
                {
                    for (int i = 0; i < 4; i++)
                        if (m.info.msgs[(int)Msg.FixedUpdate + i] != null)
                        {
                            var l = s_loop[i];
                            int k = l.Count;
                            while (k > 0 && Compare(l[k - 1], m) > 0) k--;
                            l.Insert(k, m);
                        }
                    Send(m, Msg.Awake);
                }
            }
            if (c is Behaviour b && b._enabled && !b._destroyed && b._go.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b._onEnabled) return;
            b._onEnabled = true;
            if (b is MonoBehaviour m)
            {
                if (!m._started) s_starts.Add(m);
                Send(m, Msg.OnEnable);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b._onEnabled) return;
            b._onEnabled = false;
            if (b is MonoBehaviour m) Send(m, Msg.OnDisable);
        }

        // The object's activeInHierarchy became `active`: walk it and its children that follow it.
        internal static void SetTreeActive(GameObject go, bool active)
        {
            foreach (var c in go._components.ToArray())
                if (active) Activate(c);
                else if (c is Behaviour b)
                {
                    Disable(b);
                    if (b is MonoBehaviour m) StopCoroutines(m);
                }
            foreach (var t in go._transform._children.ToArray())
                if (t._go._activeSelf) SetTreeActive(t._go, active);
        }

        // ---- destruction
        internal static void Destroy(Object o)
        {
            if (o is null || o._destroyed || s_pendingDestroy.Contains(o)) return;
            s_pendingDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o._destroyed || o._dying) return;
            o._dying = true;
            if (o is GameObject go)
            {
                var all = new List<GameObject>();
                void Gather(GameObject g) { all.Add(g); g._dying = true; foreach (var t in g._transform._children) Gather(t._go); }
                Gather(go);
                foreach (var g in all) foreach (var c in g._components.ToArray()) if (c is Behaviour b) Disable(b);
                foreach (var g in all)
                    foreach (var c in g._components.ToArray())
                        if (c is MonoBehaviour m && m._awoken && !m._destroyed) Send(m, Msg.OnDestroy);
                foreach (var g in all) { g._destroyed = true; foreach (var c in g._components) c._destroyed = true; }
                var p = go._transform._parent;
                if (p != null)
                {
                    p._children.Remove(go._transform);
                    go._transform._parent = null;
                    SendGO(p._go, Msg.OnTransformChildrenChanged);
                }
                s_objects.RemoveAll(g => g._destroyed);
            }
            else if (o is Component c)
            {
                if (c is Transform) { o._dying = false; Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour m && m._awoken) Send(m, Msg.OnDestroy);
                c._destroyed = true;
                c._go._components.Remove(c);
            }
            else o._destroyed = true;
        }

        // ---- coroutines (resumed after Update)
        internal static void Step(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { co.done = true; return; }
            co.frame = s_frame;
            co.until = 0;
            co.waitFor = null;
            // Any other yielded value, null included, resumes after Update on the next frame. In
            // Unity, yield instructions such as WaitForFixedUpdate or WaitForEndOfFrame resume at
            // other points in the frame.
            switch (co.routine.Current)
            {
                case WaitForSeconds w: co.until = Time.s_time + w.seconds; break;
                case Coroutine c: co.waitFor = c; break;
                case IEnumerator e: co.waitFor = co.owner.StartCoroutine(e); break;
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner._destroyed) { co.done = true; continue; }
                if (co.waitFor != null ? !co.waitFor.done : s_frame <= co.frame || Time.s_time < co.until) continue;
                Step(co);
            }
            s_coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(MonoBehaviour m) { foreach (var co in s_coroutines) if (co.owner == m) co.done = true; }
    }

    public static class Time
    {
        static float s_fixedDeltaTime = 0.02f;
        internal static double s_time, s_fixedTime;
        internal static float s_deltaTime;
        internal static bool s_inFixed;

        // Inside FixedUpdate deltaTime is the fixed step, as in Unity.
        public static float deltaTime => s_inFixed ? s_fixedDeltaTime : s_deltaTime;
        public static float time => (float)(s_inFixed ? s_fixedTime : s_time);
        public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = Math.Max(value, 0.0001f); }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float unscaledDeltaTime { get; internal set; }

        internal static void Reset()
        {
            s_time = s_fixedTime = 0;
            s_deltaTime = 0;
            s_inFixed = false;
            s_fixedDeltaTime = 0.02f;
            timeScale = 1f;
            maximumDeltaTime = 1f / 3f;
            unscaledDeltaTime = 0;
        }
    }

    internal sealed class SceneData { public string name; public bool loaded; }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData d;
        internal Scene(SceneData d) => this.d = d;
        public string name => d?.name;
        public bool isLoaded => d != null && d.loaded;
        public GameObject[] GetRootGameObjects()
        {
            var d = this.d;
            return Host.s_objects.FindAll(g => d != null && !g._destroyed && g._transform._parent is null && !g._assetRoot && g._scene == d).ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Host.s_active);
        // Performed at the start of the next Host.Frame(), or at once outside a frame.
        public static void LoadScene(string sceneName) => Host.LoadScene(sceneName);
    }
}
