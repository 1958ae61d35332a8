// Stand-in-only driver of the Unity player loop (no Unity counterpart): frames, the reflective life cycle
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause; OnRenderImage on a camera), coroutines,
// Instantiate (deep clone with references remapped into the clone), deferred Destroy and scene roots.
// Stand-in components (other folders of stubs/) may declare these methods too; they are called alike.
#pragma warning disable SYSLIB0050 // the [Serializable]/[NonSerialized] flags are what Unity's serializer reads
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public static event Action onUpdate, onLateUpdate, onEndOfFrame;
        /// <summary>Set by the host: builds the scene of that name (called by SceneManager.LoadScene).</summary>
        public static Action<string> sceneLoader;
        /// <summary>Exceptions thrown by game code inside life-cycle calls (logged and skipped, as Unity does).</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> live = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        internal static bool inFrame;
        internal static string pendingScene;
        internal static AsyncOperation pendingOp;

        // ---------- frames ----------
        public static void step()
        {
            if (inFrame) return;
            inFrame = true;
            var old = enter();
            try
            {
                for (int round = 0; round < 20; round++)
                {
                    var starting = ordered(live.Where(c => !c.started && c.awoken && enabledLive(c)));
                    if (starting.Length == 0) break;
                    foreach (var c in starting)
                        if (!c.started && enabledLive(c)) { c.started = true; var r = send(c, "Start"); if (r is IEnumerator e && c is MonoBehaviour mb) startCoroutine(mb, e, "Start"); }
                }
                foreach (var c in ordered(live)) if (c.started && enabledLive(c)) send(c, "Update");
                guard(onUpdate);
                context.drain();
                runCoroutines(false);
                foreach (var c in ordered(live)) if (c.started && enabledLive(c)) send(c, "LateUpdate");
                guard(onLateUpdate);
                render();
                runCoroutines(true);
                // Destroy takes effect only here, after LateUpdate, OnRenderImage and the
                // end-of-frame coroutines, so a component destroyed during Update still gets this
                // frame's LateUpdate. Unity destroys after the Update loop but before rendering.
                endOfFrame();
                guard(onEndOfFrame);
            }
            finally { inFrame = false; leave(old); }
            Input.endFrame();
            Time.advance();
        }
        /// <summary>Host: the project's script execution order (Unity keeps it in the project settings): Start, Update
        /// and LateUpdate of a class (or its subclasses) with a lower number run first; others count 0, in creation order.</summary>
        public static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
        static Component[] ordered(IEnumerable<Component> cs)
        {
            if (executionOrder.Count == 0) return cs.ToArray();
            return cs.OrderBy(c => { for (var t = c.GetType(); t != null; t = t.BaseType) if (executionOrder.TryGetValue(t, out var n)) return n; return 0; }).ToArray();
        }
        static void guard(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
                try { h(); } catch (Exception ex) { report(ex); }
        }
        static void report(Exception ex)
        {
            if (ex is TargetInvocationException t && t.InnerException != null) ex = t.InnerException;
            errors.Add(ex); Debug.LogError(ex.ToString());
        }
        static bool enabledLive(Component c) => !c.destroyed && (c is Behaviour b ? b.isActiveAndEnabled : c.go.activeInHierarchy);
        static void endOfFrame()
        {
            for (int guardN = 0; guardN < 100 && (doomed.Count > 0 || pendingScene != null); guardN++)
            {
                var now = doomed.Where(d => d.at <= Time.time).ToList();
                doomed.RemoveAll(d => d.at <= Time.time);
                foreach (var d in now) destroyNow(d.obj);
                if (now.Count == 0 && pendingScene == null) break;
                if (pendingScene != null) { var s = pendingScene; pendingScene = null; loadScene(s); }
            }
            objects.RemoveAll(g => g.destroyed);
            live.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        // ---------- life cycle ----------
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo findMethod(Type t, string name, int args)
        {
            if (methods.TryGetValue((t, name, args), out var m)) return m;
            for (var k = t; k != null && k != typeof(Component) && m == null; k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
            return methods[(t, name, args)] = m;
        }
        // Rendering: the scripts on an enabled camera's object get OnRenderImage(source, destination) once a frame
        // (no pixels here: both textures are null).
        static void render()
        {
            foreach (var c in ordered(live))
            {
                if (!c.started || !enabledLive(c) || !(c.gameObject.GetComponent<Camera>() is Camera cam) || !cam.enabled) continue;
                var m = c.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null || m.GetParameters().Length != 2) continue;
                var old = enter();
                // Both the source and destination textures are null here. Unity passes the
                // camera's rendered image and the target to draw into, so a script that reads or
                // blits them gets nulls in this stub.
                try { m.Invoke(c, new object[] { null, null }); }
                catch (Exception ex) { report(ex); }
                finally { leave(old); }
            }
        }

        internal static object send(Component c, string msg, object arg = null)
        {
            var m = findMethod(c.GetType(), msg, arg == null ? 0 : 1);
            if (m == null) return null;
            var old = enter();
            try { return m.Invoke(c, arg == null ? null : new[] { arg }); }
            catch (Exception ex) { report(ex); return null; }
            finally { leave(old); }
        }

        // The game's async code (async void Start, awaited Tasks) continues inside frames, after Update, as in Unity;
        // an exception of an async void method is reported like any other. A thread without a context keeps this one.
        static readonly FrameContext context = new FrameContext();
        static SynchronizationContext enter()
        {
            var old = SynchronizationContext.Current;
            if (old != context) SynchronizationContext.SetSynchronizationContext(context);
            return old;
        }
        static void leave(SynchronizationContext old) { if (old != null && old != context) SynchronizationContext.SetSynchronizationContext(old); }
        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            /// <summary>
            /// The callback runs at once on the calling thread, even when that is not the frame
            /// thread. Unity's context queues a Send from another thread and waits until the main
            /// thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            internal void clear() { lock (queue) queue.Clear(); }
            internal void drain()
            {
                int n; lock (queue) n = queue.Count;
                for (int i = 0; i < n; i++)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                    try { item.d(item.state); } catch (Exception ex) { report(ex); }
                }
            }
        }
        internal static void register(Component c) { if (!(c is Transform)) live.Add(c); }
        /// <summary>First activation of a component in an active object: Awake, then OnEnable.</summary>
        internal static void awaken(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken) { c.awoken = true; send(c, "Awake"); }
            if (!c.destroyed && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) send(c, "OnEnable");
        }
        /// <summary>After SetActive/SetParent: run Awake/OnEnable or OnDisable where activeInHierarchy changed.</summary>
        internal static void activationChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (was == now) return;
            foreach (var x in changed(g).ToList())
                foreach (var c in x.components.ToArray())
                {
                    if (c is Transform || c.destroyed || x.activeInHierarchy != now) continue;   // a handler changed it again
                    if (now) awaken(c);
                    else if (c.awoken && (!(c is Behaviour b) || b.enabled)) send(c, "OnDisable");
                }
            if (!now) foreach (var co in coroutines) if (!alive(co.owner) || !co.owner.gameObject.activeInHierarchy) co.done = true;
        }
        static bool alive(Object o) => Object.alive(o);
        static IEnumerable<GameObject> changed(GameObject g)
        {   // g and the descendants whose own activeSelf lets the change through
            yield return g;
            foreach (var ch in g.transform.children.ToArray()) if (ch.go._active) foreach (var x in changed(ch.go)) yield return x;
        }

        /// <summary>Host: tells every live component OnApplicationPause(paused).</summary>
        public static void applicationPause(bool paused) { foreach (var c in live.ToArray()) if (!c.destroyed && c.awoken) send(c, "OnApplicationPause", paused); }

        // ---------- coroutines ----------
        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator r, string method, bool quiet = false)
        {
            if (r == null) return null;
            if (!alive(owner) || !owner.gameObject.activeInHierarchy)
            {
                if (!quiet) Debug.LogWarning($"Coroutine couldn't be started because the game object '{owner?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, method = method };
            co.stack.Push(r);
            coroutines.Add(co);
            advance(co);
            return co;
        }
        static void runCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!alive(co.owner) || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if ((co.wait is WaitForEndOfFrame) != endOfFrame || !endOfFrame && co.frame == Time.frameCount) continue;
                bool ready = co.wait switch
                {
                    WaitForSeconds _ => Time.time >= co.until,
                    Coroutine c => c.done,
                    AsyncOperation a => a.isDone,
                    _ => true,
                };
                if (ready) advance(co);
            }
        }
        static void advance(Coroutine co)
        {
            co.wait = null; co.frame = Time.frameCount;
            while (!co.done && co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { report(ex); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = cur;
                if (cur is WaitForSeconds w) co.until = Time.time + w.seconds;
                return;
            }
            co.done = true;
        }

        // ---------- destroy ----------
        internal static void destroyLater(Object o, float t)
        {
            if (!alive(o)) return;
            if (o is Transform) { Debug.LogError("Destroying the Transform component of a GameObject is not permitted."); return; }
            doomed.Add((o, Time.time + Math.Max(0, t)));
        }
        internal static void destroyNow(Object o)
        {
            if (!alive(o)) return;
            if (o is GameObject g)
            {
                var all = g.tree(true).ToList();
                if (g.activeInHierarchy) foreach (var x in all) foreach (var c in x.components.ToArray())
                    if (!(c is Transform) && c.awoken && (!(c is Behaviour b) || b.enabled) && x.activeInHierarchy) send(c, "OnDisable");
                foreach (var x in all) foreach (var c in x.components.ToArray()) if (!(c is Transform) && c.awoken) send(c, "OnDestroy");
                g.transform._parent?.children.Remove(g.transform);
                g.transform._parent = null;
                foreach (var x in all) { x.destroyed = true; foreach (var c in x.components) c.destroyed = true; }
            }
            else if (o is Component c)
            {
                if (c is Transform) return;
                if (c.awoken && (!(c is Behaviour b) || b.enabled) && c.go.activeInHierarchy) send(c, "OnDisable");
                if (c.awoken) send(c, "OnDestroy");
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
            foreach (var co in coroutines) if (!alive(co.owner)) co.done = true;
        }

        // ---------- scenes ----------
        internal static void requestScene(string name, AsyncOperation op)
        {
            pendingScene = name; pendingOp = op;
            if (inFrame || loading) return;
            while (pendingScene != null) { var s = pendingScene; pendingScene = null; loadScene(s); }
        }
        static bool loading;
        static void loadScene(string name)
        {
            var op = pendingOp; pendingOp = null;
            loading = true;
            try { buildScene(name); } finally { loading = false; }
            op?.finish();
        }
        static void buildScene(string name)
        {
            foreach (var g in roots()) if (!g.keep) destroyNow(g);
            objects.RemoveAll(g => g.destroyed);
            live.RemoveAll(c => c.destroyed);
            SceneManagement.SceneManager.active = name;
            if (sceneLoader != null) { try { sceneLoader(name); } catch (Exception ex) { report(ex); } }
            else Debug.LogWarning($"No Engine.sceneLoader to build scene '{name}'.");
        }

        /// <summary>Host: a scene root with those components. Null serialized references get default objects
        /// (Resources.cs, "Default references"), then beforeAwake(go) runs, then Awake/OnEnable.</summary>
        public static GameObject buildRoot(string name, Type[] components, Action<GameObject> beforeAwake = null)
        {
            var g = new GameObject(name); g._active = false;
            foreach (var t in components) Resources.withImplied(g, t);
            Resources.budget = 2000;
            foreach (var c in g.components.ToArray()) Resources.fillDefaults(c, 0, g);
            beforeAwake?.Invoke(g);
            g.SetActive(true);
            return g;
        }
        /// <summary>Live root objects of the scene (active or not), in creation order.</summary>
        public static List<GameObject> roots() => objects.Where(g => !g.destroyed && !g.template && g.transform._parent is null).ToList();
        internal static IEnumerable<Component> liveComponents() => objects.ToArray().Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.ToArray()).Where(c => !c.destroyed);

        /// <summary>Tests: destroy everything (OnDisable/OnDestroy run), clear the frame events, time back to 0.</summary>
        public static void reset()
        {
            foreach (var g in objects.ToArray()) if (g.transform._parent is null) destroyNow(g);
            objects.Clear(); live.Clear(); coroutines.Clear(); doomed.Clear(); errors.Clear(); context.clear();
            onUpdate = onLateUpdate = onEndOfFrame = null;
            pendingScene = null; pendingOp = null; inFrame = loading = false;
            SceneManagement.SceneManager.active = "";
            Time.reset(); Input.reset(); Resources.reset(); Screen.reset(); Random.InitState(0);   // every launch alike
            Application.openedUrls.Clear();
            Social.reset(); GooglePlayGames.PlayGamesPlatform.reset(); Advertisements.Advertisement.reset(); AndroidJavaObject.reset();
        }

        // ---------- Instantiate ----------
        internal static Object instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject || !(original is GameObject || original is Component))
            {
                var copy = original.shallowCopy();
                copyFields(copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcGo = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var root = cloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map) if (kv.Value is Component c && !(c is Transform)) copyFields(c, map, 0);
            if (parent is not null) root.transform.link(parent, worldStays);
            else if (srcGo.transform.parent is not null) { root.transform.position = srcGo.transform.position; root.transform.rotation = srcGo.transform.rotation; }
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            if (root.activeInHierarchy) activationChanged(root, false);
            return map[original];
        }
        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            g._active = src._active;
            map[src] = g;
            var t = g.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            if (src.transform is RectTransform sr && t is RectTransform tr) { tr.sizeDelta = sr.sizeDelta; tr.anchorMin = sr.anchorMin; tr.anchorMax = sr.anchorMax; tr.pivot = sr.pivot; }
            map[src.transform] = t;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var k = (Component)c.shallowCopy();
                k.go = g; k.awoken = k.started = false;
                g.components.Add(k); register(k);
                map[c] = k;
            }
            foreach (var ch in src.transform.children) cloneTree(ch.go, map).transform.link(t, false);
            return g;
        }
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static bool stop(Type k) => k == null || k == typeof(object) || k == typeof(Object) || k == typeof(Component) || k == typeof(Behaviour) || k == typeof(MonoBehaviour) || k == typeof(ScriptableObject) || k == typeof(Transform);
        internal static bool serialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField)));
        /// <summary>Mends the fields of a memberwise clone: references into the cloned tree go to the clone; lists and
        /// arrays of Objects (and every serialized list, array and [Serializable] class) are copied. In the game's own
        /// classes a non-serialized field holding another object (a collection, a state machine, a delegate) takes the
        /// value of the field initialiser instead, as in Unity, so that clones never share such state.</summary>
        static void copyFields(object o, Dictionary<Object, Object> map, int depth)
        {
            object fresh = null; bool triedFresh = depth > 0;
            for (var k = o.GetType(); !stop(k); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
                    var v = f.GetValue(o);
                    bool ser = serialized(f);
                    if (!ser && k.Assembly != typeof(Object).Assembly && !(v is Object) && !holdsObjects(v?.GetType()))
                    {
                        if (!triedFresh) { triedFresh = true; try { fresh = o is ScriptableObject ? ScriptableObject.CreateInstance(o.GetType()) : Activator.CreateInstance(o.GetType(), true); } catch (Exception) { } }
                        if (fresh != null) { f.SetValue(o, f.GetValue(fresh)); continue; }
                    }
                    if (v == null) continue;
                    var nv = copyValue(v, map, ser, depth);
                    if (!ReferenceEquals(nv, v)) f.SetValue(o, nv);
                }
        }
        static bool holdsObjects(Type t) => t != null && (t.IsArray ? typeof(Object).IsAssignableFrom(t.GetElementType())
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(t.GetGenericArguments()[0]));
        static bool isEvent(Type t) { for (; t != null; t = t.BaseType) if (t.Namespace == "UnityEngine.Events") return true; return false; }
        static object copyValue(object v, Dictionary<Object, Object> map, bool ser, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object u: return map.TryGetValue(u, out var m) ? m : u;
                case string _: case Delegate _: return v;
            }
            var t = v.GetType();
            if (isEvent(t) && t.GetConstructor(Type.EmptyTypes) != null)
            {   // runtime listeners are not copied; persistent ones are, with targets inside the clone remapped
                var fresh = Activator.CreateInstance(t);
                if (v is Events.UnityEvent ue) ((Events.UnityEvent)fresh).persistent = ue.persistent
                    .Select(p => (p.target != null && map.TryGetValue(p.target, out var m) ? m : p.target, p.method)).ToList();
                return fresh;
            }
            if (depth > 6) return v;
            if (v is Array arr)
            {
                var et = t.GetElementType();
                if (!ser && !typeof(Object).IsAssignableFrom(et)) return v;
                var na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(copyValue(arr.GetValue(i), map, ser, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                if (!ser && !typeof(Object).IsAssignableFrom(et)) return v;
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(copyValue(e, map, ser, depth + 1));
                return nl;
            }
            if (ser && Resources.serializableClass(t))
            {
                var c = memberwise.Invoke(v, null);
                copyFields(c, map, depth + 1);
                return c;
            }
            return v;
        }
    }
}
