// Stand-in for the ScrollRectEnsureVisible plug-in script (global namespace): CenterOnItem scrolls the
// ScrollRect on this object (or below it) so that the item sits in the middle of the viewport, at once.
// Positions are the plain local positions of the item's parents up to the scroll content.
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectEnsureVisible : MonoBehaviour
{
    public ScrollRect scrollRect;

    public void CenterOnItem(RectTransform target)
    {
        var sr = scrollRect != null ? scrollRect : GetComponent<ScrollRect>();
        if (sr == null) sr = GetComponentInChildren<ScrollRect>();
        if (sr == null || sr.content == null || target == null) return;

        Vector3 offset = Vector3.zero;
        Transform t = target;
        while (t != null && t != sr.content) { offset += t.localPosition; t = t.parent; }
        if (t == null) return;

        var view = sr.viewport != null ? sr.viewport : sr.transform as RectTransform;
        Vector2 viewSize = view != null ? view.rect.size : Vector2.zero;
        Vector2 contentSize = sr.content.rect.size;
        Vector2 pos = sr.normalizedPosition;
        float scrollX = contentSize.x - viewSize.x, scrollY = contentSize.y - viewSize.y;
        // Content is taken as anchored at its top-left: x grows rightwards, y downwards is negative.
        if (sr.horizontal) pos.x = scrollX > 0 ? Mathf.Clamp01((offset.x - viewSize.x / 2f) / scrollX) : 0f;
        if (sr.vertical) pos.y = scrollY > 0 ? 1f - Mathf.Clamp01((-offset.y - viewSize.y / 2f) / scrollY) : 1f;
        sr.StopMovement();
        sr.normalizedPosition = pos;
    }
}
