// Stand-in for Unity UI's layout and canvas helpers (UnityEngine.UI.LayoutGroup and its horizontal
// and vertical kinds, LayoutElement, LayoutRebuilder, CanvasScaler,
// GraphicRaycaster, ScrollRect): they hold their values; no layout pass runs and nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout pass runs in the stand-in: this does nothing.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        [SerializeField] ScaleMode m_UiScaleMode;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] float m_MatchWidthOrHeight;
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
    }

    [RequireComponent(typeof(Canvas))]
    /// <summary>Nothing is drawn, so nothing is hit; it is only switched on and off.</summary>
    public class GraphicRaycaster : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true;
        [SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        /// <summary>
        /// The position is only stored, starting at (0, 1), and content never moves. Unity derives
        /// normalizedPosition from where the content sits in the viewport, and raises
        /// onValueChanged from LateUpdate rather than inside the setter.
        /// </summary>
        Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        [field: NonSerialized] public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                if (m_NormalizedPosition == value) return;
                m_NormalizedPosition = value;
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.value = value.x;
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.value = value.y;
                m_OnValueChanged.Invoke(value);
            }
        }

        public void StopMovement() => velocity = Vector2.zero;
    }
}
