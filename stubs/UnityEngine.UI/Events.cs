// Stand-in for UnityEngine.Events (Unity engine): UnityEvent, UnityEvent<T>, UnityAction.
// Listeners are held as one immutable delegate: Invoke calls those present when it starts, and a
// cloned object's event never shares a list with the original's.
// Persistent listeners (a scene's or prefab's wiring, e.g. Button.onClick -> GuiItem.onClicked: an object and a method
// name) are called first, as Unity does; Instantiate keeps them, with targets inside the clone pointing at the clone.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;
        internal System.Collections.Generic.List<(Object target, string method)> persistent = new System.Collections.Generic.List<(Object, string)>();
        /// <summary>The host's scene data: wires the event to target's method (no arguments).</summary>
        public void AddPersistentListener(Object target, string method)
        {
            if (!persistent.Contains((target, method))) persistent.Add((target, method));
        }
        public void AddListener(UnityAction call) => calls += call;
        public void RemoveListener(UnityAction call) => calls -= call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke()
        {
            foreach (var (target, method) in persistent.ToArray())
                if (target) target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(target, null);
            calls?.Invoke();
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
