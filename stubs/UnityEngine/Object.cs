// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject,
// TextAsset and the coroutine yield types (Unity engine). The life cycle is driven by Engine (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        string _name;
        public virtual string name { get => _name ?? ""; set => _name = value; }
        public int GetInstanceID() => id;
        internal Object shallowCopy() { var o = (Object)MemberwiseClone(); o.id = ++nextId; o.destroyed = false; return o; }
        internal static bool alive(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object x, Object y) { bool a = alive(x), b = alive(y); return a && b ? ReferenceEquals(x, y) : a == b; }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => alive(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static Object Instantiate(Object original) => Engine.instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Engine.instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool worldStays) => Engine.instantiate(original, parent, worldStays, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Engine.instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldStays) where T : Object => (T)Instantiate((Object)original, parent, worldStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Engine.destroyLater(obj, 0);
        public static void Destroy(Object obj, float t) => Engine.destroyLater(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.destroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var g = target is Component c ? c.gameObject : target as GameObject;
            if (alive(g)) g.transform.root.gameObject.keep = true;
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.liveComponents().OfType<T>().ToArray();
        public static Object FindObjectOfType(Type t) => Engine.liveComponents().FirstOrDefault(t.IsInstanceOfType);
        public static Object[] FindObjectsOfType(Type t) => Engine.liveComponents().Where(t.IsInstanceOfType).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform _transform;
        internal bool _active = true, template, keep;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] types) : this(name, false) { foreach (var t in types) AddComponent(t); }
        internal GameObject(string name, bool isTemplate)
        {
            this.name = name; template = isTemplate;
            _transform = new RectTransform(); _transform.go = this; components.Add(_transform);
            Engine.objects.Add(this);
        }
        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        /// <summary>Active in the running scene (templates outside the scene never are).</summary>
        public bool activeInHierarchy => _active && (_transform.parent is null ? !template : _transform.parent.go.activeInHierarchy);
        internal bool activeChain => _active && (_transform.parent is null || _transform.parent.go.activeChain);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (_active == value || destroyed) return;
            bool was = activeInHierarchy; _active = value;
            Engine.activationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = addRaw(t);
            if (activeInHierarchy && !(c is Transform)) Engine.awaken(c);
            return c;
        }
        internal Component addRaw(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return _transform;
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (r != null && getComponent(r) == null && !r.IsAbstract) addRaw(r);
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this; components.Add(c);
            Engine.register(c);
            return c;
        }

        internal Component getComponent(Type t) { foreach (var c in components) if (t.IsInstanceOfType(c)) return c; return null; }
        internal IEnumerable<GameObject> tree(bool includeInactive)
        {
            if (!includeInactive && !activeChain) yield break;
            yield return this;
            foreach (var ch in _transform.children.ToArray()) foreach (var g in ch.go.tree(includeInactive)) yield return g;
        }
        public T GetComponent<T>() => (T)(object)getComponent(typeof(T));
        public Component GetComponent(Type t) => getComponent(t);
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => tree(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => tree(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t is not null; t = t.parent) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            for (var t = _transform; t is not null; t = t.parent) r.AddRange(t.go.components.OfType<T>());
            return r.ToArray();
        }
        public static GameObject Find(string name)
        {
            foreach (var g in Engine.roots())
            {
                if (!g.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    var p = name.TrimStart('/'); int i = p.IndexOf('/');
                    if (g.name == p.Substring(0, i)) { var t = g.transform.Find(p.Substring(i + 1)); if (t is not null && t.go.activeInHierarchy) return t.go; }
                }
                else foreach (var x in g.tree(false)) if (x.name == name) return x;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => Engine.roots().SelectMany(g => g.tree(false)).FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.roots().SelectMany(g => g.tree(false)).Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;
        public GameObject gameObject => go;
        public Transform transform => go?._transform;
        public override string name { get => go?.name ?? base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => go.TryGetComponent(out c);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public override string ToString() => $"{name} ({GetType().FullName})";
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (alive(go) && go.activeInHierarchy && awoken) Engine.send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => _enabled && alive(go) && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.findMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started: no such method on {GetType().Name}"); return null; }
            var r = m.Invoke(this, value == null ? null : new[] { value }) as IEnumerator;
            return r == null ? null : Engine.startCoroutine(this, r, methodName);
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
        public void StopCoroutine(IEnumerator r) { foreach (var c in Engine.coroutines) if (c.owner == this && c.stack.Count > 0 && c.stack.ToArray()[^1] == r) c.done = true; }
        public void StopCoroutine(string methodName) { foreach (var c in Engine.coroutines) if (c.owner == this && c.method == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == this && !c.invoke) c.done = true; }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var co = Engine.startCoroutine(this, invoker(methodName, time, repeatRate), methodName, true);
            if (co != null) co.invoke = true;
        }
        IEnumerator invoker(string methodName, float time, float rate)
        {
            var m = Engine.findMethod(GetType(), methodName, 0);
            if (time > 0) yield return new WaitForSeconds(time);
            do { m?.Invoke(this, null); if (rate >= 0) yield return new WaitForSeconds(MathF.Max(rate, 0.0001f)); } while (rate >= 0);
        }
        public void CancelInvoke() { foreach (var c in Engine.coroutines) if (c.owner == this && c.invoke) c.done = true; }
        public void CancelInvoke(string methodName) { foreach (var c in Engine.coroutines) if (c.owner == this && c.invoke && c.method == methodName) c.done = true; }
        public bool IsInvoking(string methodName) => Engine.coroutines.Any(c => c.owner == this && c.invoke && !c.done && c.method == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t) { var o = (ScriptableObject)Activator.CreateInstance(t, true); o.name = ""; return o; }
    }

    /// <summary>Text read from a file under Resources/ (.csv, .txt, .bytes, .json).</summary>
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text
        {
            get
            {
                var s = System.Text.Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal string method;
        internal bool done, invoke;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        bool _done;
        public bool isDone => _done;
        public float progress => _done ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void finish() { _done = true; completed?.Invoke(this); }
        internal static AsyncOperation done() { var a = new AsyncOperation(); a._done = true; return a; }
    }
}
