// Stand-in for UnityEngine.Events (Unity engine): UnityEvent, UnityEvent<T>, UnityAction.
// Listeners are held as one immutable delegate: Invoke calls those present when it starts, and a
// cloned object's event never shares a list with the original's. Persistent calls (the inspector's wiring, set by the
// host's scene table: a component and a method name) are called before the runtime listeners; Instantiate carries them
// to the clone, pointed at the clone's component.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;
        internal System.Collections.Generic.List<(Object target, string method, object arg)> persistent;
        public void AddListener(UnityAction call) => calls += call;
        public void RemoveListener(UnityAction call) => calls -= call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke()
        {
            if (persistent != null)
                foreach (var (target, method, arg) in persistent.ToArray())
                    if (Object.alive(target))
                    {
                        var args = arg == null ? System.Type.EmptyTypes : new[] { arg.GetType() };
                        target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, args, null)
                            ?.Invoke(target, arg == null ? null : new[] { arg });
                    }
            calls?.Invoke();
        }
        /// <summary>Host only (scene table): wires `method` of `target` (with the inspector's argument, if any) as the inspector would.</summary>
        public void addPersistentListener(Object target, string method, object arg = null) => (persistent ??= new System.Collections.Generic.List<(Object, string, object)>()).Add((target, method, arg));
        internal UnityEvent cloneFor(System.Collections.Generic.Dictionary<Object, Object> map)
        {
            var e = (UnityEvent)System.Activator.CreateInstance(GetType());
            if (persistent != null) e.persistent = persistent.ConvertAll(p => (map.TryGetValue(p.target, out var m) ? m : p.target, p.method, p.arg));
            return e;
        }
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void RemoveListener(UnityAction<T0> call) => calls -= call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}
