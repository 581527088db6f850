// Stand-in for UnityEngine.EventSystems (real: selection and the select/deselect handler calls; the input module is plain, raycasts answer nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        internal bool IsActive() => this != null && enabled && gameObject.activeInHierarchy;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerMoveHandler : IEventSystemHandler { void OnPointerMove(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public partial class BaseEventData
    {
        internal readonly EventSystem eventSystem;
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    // Calls a handler on every enabled component of an active object, as the engine's event dispatch does.
    internal static class ExecuteEvents
    {
        internal static void Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (var component in target.GetComponents<Component>())
            {
                if (!(component is T handler)) continue;
                if (component is Behaviour behaviour && !behaviour.enabled) continue;
                // An exception thrown by a handler escapes here and skips the handlers after it,
                // whereas Unity's dispatch logs it and goes on.
                call(handler);
            }
        }
    }

    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();
        GameObject m_Selected;
        bool m_Switching;

        public static EventSystem current => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
        public GameObject currentSelectedGameObject => m_Selected;

        // The old selection hears OnDeselect, then the new one OnSelect; a change asked for by one of those handlers
        // while the switch is under way is ignored.
        public void SetSelectedGameObject(GameObject selected)
        {
            // Unity logs an error for a change asked for during a switch; this stub ignores it
            // silently.
            if (m_Switching || selected == m_Selected) return;
            m_Switching = true;
            var data = new BaseEventData(this);
            try
            {
                ExecuteEvents.Execute<IDeselectHandler>(m_Selected, h => h.OnDeselect(data));
                m_Selected = selected;
                ExecuteEvents.Execute<ISelectHandler>(selected, h => h.OnSelect(data));
            }
            finally { m_Switching = false; }
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }

    public partial class BaseInput : UIBehaviour
    {
        /// <summary>
        /// This always gives false, and GetAxisRaw below always gives 0, where Unity's BaseInput
        /// reads the legacy Input class.
        /// </summary>
        public virtual bool GetButtonDown(string buttonName) => false;
        public virtual float GetAxisRaw(string axisName) => 0f;
    }

    public partial class BaseRaycaster : UIBehaviour { }

    public partial class BaseInputModule : UIBehaviour
    {
        public BaseInput inputOverride { get; set; }

    }

    public partial class PointerInputModule : BaseInputModule { }

    public partial class StandaloneInputModule : PointerInputModule { }
}
