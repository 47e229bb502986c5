// Stand-in for UnityEngine.GameObject, Component, Behaviour, MonoBehaviour and coroutines (Unity is not on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true, _assetRoot;
        internal SceneData _scene;

        public int layer { get; set; }
        public bool isStatic { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            _name = name;
            _transform = new Transform { _go = this };
            _components.Add(_transform);
            _scene = Host.s_active;
            Host.s_objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform._parent is null || _transform._parent._go.activeInHierarchy);
        GameObject rootObject { get { var t = _transform; while (t._parent != null) t = t._parent; return t._go; } }
        // Prefabs (Host.NewPrefab, Resources) and everything under them: no messages, in no scene.
        internal bool isAsset => rootObject._assetRoot;
        public Scene scene { get { var r = rootObject; return r._assetRoot ? default : new Scene(r._scene); } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Host.SetTreeActive(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform)) { MakeRect(); return _transform; }
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + ": it already has a Transform");
                return null;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("Can't add component of abstract or non-component type " + componentType.Name);
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!rc.m_Type0.IsAbstract && GetComponent(rc.m_Type0) is null) AddComponent(rc.m_Type0);
            var c = NewComponent(componentType);
            Host.Activate(c);
            return c;
        }

        internal Component NewComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            Serializer.InitNulls(c);
            _components.Add(c);
            if (c is Collider col) Host.s_colliders.Add(col);
            return c;
        }

        // Unity swaps a GameObject's Transform for a RectTransform when one is added.
        internal void MakeRect()
        {
            var o = _transform;
            var r = new RectTransform { _go = this, _lp = o._lp, _lr = o._lr, _ls = o._ls, _parent = o._parent };
            r._children.AddRange(o._children);
            foreach (var c in r._children) c._parent = r;
            if (o._parent != null) o._parent._children[o._parent._children.IndexOf(o)] = r;
            _components[0] = _transform = r;
            o._destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in _components) if (c is T t) r.Add(t);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            includeInactive || activeInHierarchy ? InChildren<T>(includeInactive) : default;
        T InChildren<T>(bool includeInactive)
        {
            foreach (var c in _components) if (c is T t) return t;
            foreach (var ch in _transform._children)
                if (includeInactive || ch._go._activeSelf)
                {
                    var r = ch._go.InChildren<T>(includeInactive);
                    if (r != null) return r;
                }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(r, includeInactive);
            return r.ToArray();
        }
        void Collect<T>(List<T> r, bool includeInactive)
        {
            foreach (var c in _components) if (c is T t) r.Add(t);
            foreach (var ch in _transform._children)
                if (includeInactive || ch._go._activeSelf) ch._go.Collect(r, includeInactive);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = _transform; t != null; t = t._parent)
                if (includeInactive || t._go.activeInHierarchy)
                {
                    var c = t._go.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        // Calls the method on every MonoBehaviour of this object and its active children.
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var b in GetComponentsInChildren<MonoBehaviour>())
            {
                var m = Host.FindMethod(b.GetType(), methodName, parameter?.GetType());
                if (m == null) continue;
                received = true;
                Host.Call(b, m, parameter);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        internal bool _awoken;

        public GameObject gameObject => _go;
        public Transform transform => _go._transform;
        internal override string GetName() => _go._name;
        internal override void SetName(string value) => _go._name = value;
        public bool CompareTag(string tag) => _go.tag == tag;

        public T GetComponent<T>() => _go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _go.GetComponentInParent<T>(includeInactive);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => _go.BroadcastMessage(methodName, null, options);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true, _onEnabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!value) Host.Disable(this);
                else if (_awoken && !_destroyed && _go.activeInHierarchy) Host.Enable(this);
            }
        }
        // True once OnEnable has run and until OnDisable, as in Unity.
        public bool isActiveAndEnabled => _onEnabled;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _started;
        Host.TypeInfo _info;
        internal Host.TypeInfo info => _info ??= Host.Info(GetType());

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, routine = routine };
            Host.Step(co);
            if (!co.done) Host.s_coroutines.Add(co);
            return co;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int frame;
        internal double until;
        internal Coroutine waitFor;
    }

    // Waits in scaled time, so it stalls while Time.timeScale is 0.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
}
