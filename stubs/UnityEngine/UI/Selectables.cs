// Stand-in for UnityEngine.UI's selectables (real: selection state, explicit navigation, values and their change events).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial struct Navigation
    {
        public enum Mode { Explicit }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public partial class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        bool m_Interactable = true;
        Graphic m_TargetGraphic;
        bool isPointerInside, isPointerDown, hasSelection;

        /// <summary>
        /// With nothing set, the mode here is Explicit with no targets, so each FindSelectableOn
        /// call gives null; Unity's Selectable defaults to Automatic and picks neighbours by
        /// position.
        /// </summary>
        public Navigation navigation { get; set; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public Image image
        {
            get
            {
                if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic as Image;
            }
            set => m_TargetGraphic = value;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        // Interactable unless switched off here or by an enabled CanvasGroup above it.
        internal bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Every ancestor's group is checked here; Unity stops climbing at a CanvasGroup whose
            // ignoreParentGroups is set.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
        }

        protected override void OnDisable()
        {
            isPointerInside = isPointerDown = hasSelection = false;
            base.OnDisable();
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnLeft : null;
        public Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnRight : null;
        public Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnUp : null;
        public Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnDown : null;

        /// <summary>
        /// Any mouse button selects here; Unity's Selectable ignores all but the left one.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData) => isPointerDown = false;
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
    }

    public partial class Button : Selectable
    {
        public partial class ButtonClickedEvent : UnityEvent { }

        /// <summary>
        /// Nothing in this stub raises it on a pointer click or submit, unlike Unity's Button,
        /// which does both.
        /// </summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public partial class Toggle : Selectable { }

    public partial class Slider : Selectable
    {
        public partial class SliderEvent : UnityEvent<float> { }

        float m_Value, m_MinValue = 0f, m_MaxValue = 1f;

        public RectTransform handleRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => m_Value;
            set
            {
                float clamped = Math.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public partial class Scrollbar : Selectable
    {
        public partial class ScrollEvent : UnityEvent<float> { }

        float m_Value;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get => m_Value;
            set
            {
                float clamped = Math.Clamp(value, 0f, 1f);
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        public enum MovementType { Clamped }
        public partial class ScrollRectEvent : UnityEvent<Vector2> { }

        float m_VerticalNormalizedPosition;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public MovementType movementType { get; set; }
        public bool inertia { get; set; } = true;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public float verticalNormalizedPosition
        {
            get => m_VerticalNormalizedPosition;
            set
            {
                // Only stored, unclamped, with the event's x fixed at 0; Unity's setter moves the
                // content and the getter reads the position back from it.
                if (m_VerticalNormalizedPosition == value) return;
                m_VerticalNormalizedPosition = value;
                onValueChanged.Invoke(new Vector2(0f, value));
            }
        }
    }
}
