// Stand-in for Unity UI's selectables (UnityEngine.UI.Selectable, Navigation, Button, Toggle, ToggleGroup,
// Slider, Scrollbar): they hold their values, raise their events, and select through EventSystem.current.
// Nothing is drawn and no input module sends events: code or tests call the handlers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] Mode m_Mode;
        [SerializeField] bool m_WrapAround;
        [SerializeField] Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };

        public bool Equals(Navigation other) => mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown
            && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
    }

    /// <summary>
    /// No transition states or colour tints exist here. The pointer and selection flags are only
    /// recorded, where Unity's Selectable also changes its target graphic.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        static readonly List<Selectable> s_Selectables = new List<Selectable>();
        static Selectable() { Engine.Resetting += () => s_Selectables.Clear(); }

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] bool m_Interactable = true;

        [field: NonSerialized] protected bool isPointerInside { get; set; }
        [field: NonSerialized] protected bool isPointerDown { get; set; }
        [field: NonSerialized] protected bool hasSelection { get; set; }

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject && !es.alreadySelecting)
                    es.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable, and no enclosing CanvasGroup forbids interaction.</summary>
        public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction();

        bool GroupsAllowInteraction()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        protected override void OnEnable() { if (!s_Selectables.Contains(this)) s_Selectables.Add(this); }
        protected override void OnDisable() { s_Selectables.Remove(this); isPointerDown = isPointerInside = hasSelection = false; }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual Selectable FindSelectableOnLeft() => FindFor(m_Navigation.selectOnLeft, Vector3.left, Navigation.Mode.Horizontal);
        public virtual Selectable FindSelectableOnRight() => FindFor(m_Navigation.selectOnRight, Vector3.right, Navigation.Mode.Horizontal);
        public virtual Selectable FindSelectableOnUp() => FindFor(m_Navigation.selectOnUp, Vector3.up, Navigation.Mode.Vertical);
        public virtual Selectable FindSelectableOnDown() => FindFor(m_Navigation.selectOnDown, Vector3.down, Navigation.Mode.Vertical);

        Selectable FindFor(Selectable explicitTarget, Vector3 dir, Navigation.Mode axis)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            // Unity turns the direction by this object's rotation first. Here the world axes are
            // used as they are, so a rotated selectable still searches along unrotated left,
            // right, up and down.
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(dir);
            return null;
        }

        /// <summary>Nearest other active, interactable selectable whose position lies in the direction dir.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            // Measures from this pivot to each candidate's pivot. Unity starts at the point on
            // this rect's edge facing dir and aims at each candidate's rect centre, so the chosen
            // neighbour can differ when pivots are off centre.
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (var s in s_Selectables)
            {
                if (s == this || s == null || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = s.transform.position - from;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            var es = EventSystem.current;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && es != null)
                es.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A null eventData counts as a left click here. Unity's Button reads eventData.button
            // without a check and so throws on null.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            // Unity fades over 0.1 s unless the toggle transition is None. Here the duration is
            // always zero, and this stub's CrossFadeAlpha sets the graphic's color alpha to 0 or
            // 1.
            if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null) m_Group.RegisterToggle(this);
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        [NonSerialized] readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // Unity first throws an ArgumentException when toggle is not registered in this group.
            // Here any toggle is accepted, and every registered toggle except it is switched off.
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => m_Toggles.Exists(t => t != null && t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float value { get => m_Value; set => Set(value, true); }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }
}
