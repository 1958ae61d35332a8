// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour, EventSystem, EventTrigger, pointer events.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; the engine calls these life-cycle methods by reflection.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        /// <summary>The enabled EventSystem of the scene (set when one is enabled, else found).</summary>
        public static EventSystem current
        {
            get { if (s_current == null) s_current = Object.FindObjectOfType<EventSystem>(); return s_current; }
            set => s_current = value;
        }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        protected override void OnEnable() => s_current = this;
        protected override void OnDisable() { if (s_current == this) s_current = null; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public class EventTrigger : MonoBehaviour { }
}
