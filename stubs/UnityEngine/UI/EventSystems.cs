// Stand-in for UnityEngine.EventSystems (real: selection, handler calls, submit/move from the input module; raycasts answer nothing).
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
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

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
                call(handler);
            }
        }
    }

    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        internal bool alreadySelecting => m_SelectionGuard;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_SelectionGuard) return;
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                var eventData = new BaseEventData(this);
                ExecuteEvents.Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(eventData));
                m_CurrentSelected = selected;
                ExecuteEvents.Execute<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(eventData));
            }
            finally { m_SelectionGuard = false; }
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

        protected virtual void Update()
        {
            if (current != this) return;
            var module = GetComponent<BaseInputModule>();
            if (module != null && module.IsActive()) module.Process();
        }
    }

    public partial class BaseInput : UIBehaviour
    {
        public virtual bool GetButtonDown(string buttonName) => false;
        public virtual float GetAxisRaw(string axisName) => 0f;
    }

    public partial class BaseRaycaster : UIBehaviour { }

    public partial class BaseInputModule : UIBehaviour
    {
        BaseInput m_DefaultInput;
        public BaseInput inputOverride { get; set; }

        internal BaseInput input
        {
            get
            {
                if (inputOverride != null) return inputOverride;
                if (m_DefaultInput == null) m_DefaultInput = gameObject.AddComponent<BaseInput>();
                return m_DefaultInput;
            }
        }

        internal virtual void Process() { }
    }

    public partial class PointerInputModule : BaseInputModule { }

    // Keyboard/gamepad part of the module: moves the selection along the selectables' navigation and submits it.
    public partial class StandaloneInputModule : PointerInputModule
    {
        const float RepeatDelay = 0.5f, ActionsPerSecond = 10f;
        float m_PrevActionTime;
        Vector2 m_LastMoveVector;
        int m_ConsecutiveMoveCount;

        internal override void Process()
        {
            var eventSystem = GetComponent<EventSystem>();
            if (eventSystem == null) return;
            var selected = eventSystem.currentSelectedGameObject;
            if (selected == null) return;
            SendMove(selected);
            selected = eventSystem.currentSelectedGameObject;
            if (selected != null && input.GetButtonDown("Submit"))
            {
                var eventData = new BaseEventData(eventSystem);
                ExecuteEvents.Execute<ISubmitHandler>(selected, h => h.OnSubmit(eventData));
            }
        }

        void SendMove(GameObject selected)
        {
            float x = input.GetAxisRaw("Horizontal"), y = input.GetAxisRaw("Vertical");
            if (Math.Abs(x) < 1e-6f && Math.Abs(y) < 1e-6f) { m_ConsecutiveMoveCount = 0; return; }
            var movement = new Vector2(x, y);
            float time = Time.unscaledTime;
            bool similarDir = x * m_LastMoveVector.x + y * m_LastMoveVector.y > 0;
            if (similarDir && m_ConsecutiveMoveCount == 1) { if (time <= m_PrevActionTime + RepeatDelay) return; }
            else if (time <= m_PrevActionTime + 1f / ActionsPerSecond) return;
            int dir = x * x + y * y < 0.36f ? -1 : Math.Abs(x) > Math.Abs(y) ? (x > 0 ? 1 : 0) : (y > 0 ? 2 : 3);
            if (dir < 0) { m_ConsecutiveMoveCount = 0; return; }
            foreach (var selectable in selected.GetComponents<UnityEngine.UI.Selectable>())
                if (selectable.enabled) selectable.Move(dir);
            if (!similarDir) m_ConsecutiveMoveCount = 0;
            m_ConsecutiveMoveCount++;
            m_PrevActionTime = time;
            m_LastMoveVector = movement;
        }
    }
}
