// Stand-in for Unity's Transform and RectTransform: hierarchy (parent, children, siblings, Find) and positions,
// rotations, scales and rect sizes kept as plain values; world values are the parent chain composed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] internal Vector3 lp, ls = Vector3.one;
        [NonSerialized] internal Quaternion lr = Quaternion.identity;
        internal Transform() { }
        public Transform parent { get => parentField; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int hierarchyCount => 1 + children.Sum(c => c.hierarchyCount);
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public Transform Find(string path)
        {
            if (path == null) return null;
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part == "") continue;
                t = part == ".." ? t.parentField : t.children.FirstOrDefault(c => c.go.objectName == part);
                if (t == null) return null;
            }
            return t;
        }
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.parentField) if (t == parent) return true; return false; }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentField) || destroyed) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform its own descendant"); return; }
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays) { rotation = wr; SetLossyScale(ws); position = wp; }
            Engine.ParentChanged(go, was);
        }
        void SetLossyScale(Vector3 ws)
        {
            var ps = parentField == null ? Vector3.one : parentField.lossyScale;
            ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        List<Transform> Siblings => parentField?.children ?? Engine.RootList(this);
        public int GetSiblingIndex() => Math.Max(0, Siblings.IndexOf(this));
        public void SetSiblingIndex(int index)
        {
            var s = Siblings; s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public virtual Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        /// <summary>
        /// Scales multiply axis by axis and rotations are ignored. Under a rotated parent with
        /// non-uniform scale, this differs from Unity, which derives lossyScale from the world
        /// matrix.
        /// </summary>
        public Vector3 lossyScale => parentField == null ? ls : Vector3.Scale(parentField.lossyScale, ls);
        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentField == null ? lr : parentField.rotation * lr;
            set => lr = parentField == null ? value.normalized : (Quaternion.Inverse(parentField.rotation) * value).normalized;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = FromTo(Vector3.up, value) * Quaternion.identity; }
        static Quaternion FromTo(Vector3 a, Vector3 b)
        {
            a = a.normalized; b = b.normalized; var c = Vector3.Cross(a, b); float d = Vector3.Dot(a, b);
            if (d < -0.999999f) return Quaternion.AngleAxis(180, Math.Abs(a.x) < 0.9f ? Vector3.Cross(a, Vector3.right) : Vector3.Cross(a, Vector3.up));
            return new Quaternion(c.x, c.y, c.z, 1 + d).normalized;
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale; var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(Vector3 euler, Space relativeTo)
        {
            var q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = lr * q; else rotation = q * rotation;
        }
    }

    public class RectTransform : Transform
    {

        [NonSerialized] internal Vector2 ap, sd = new Vector2(100, 100), amin = new Vector2(0.5f, 0.5f), amax = new Vector2(0.5f, 0.5f), pv = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal float z;
        internal RectTransform() { }

        Rect ParentRect => parentField is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorRef { get { var pr = ParentRect; var a = amin + Vector2.Scale(amax - amin, pv); return pr.position + Vector2.Scale(pr.size, a); } }
        public override Vector3 localPosition
        {
            get { var r = AnchorRef + ap; return new Vector3(r.x, r.y, z); }
            set { ap = (Vector2)value - AnchorRef; z = value.z; }
        }
        public Vector2 anchoredPosition { get => ap; set => ap = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(ap.x, ap.y, z); set { ap = value; z = value.z; } }
        public Vector2 sizeDelta { get => sd; set => sd = value; }
        public Vector2 anchorMin { get => amin; set => amin = value; }
        public Vector2 anchorMax { get => amax; set => amax = value; }
        public Vector2 pivot { get => pv; set => pv = value; }
        public Vector2 offsetMin
        {
            get => ap - Vector2.Scale(sd, pv);
            set { var d = value - offsetMin; sd -= d; ap += Vector2.Scale(d, Vector2.one - pv); }
        }
        public Vector2 offsetMax
        {
            get => ap + Vector2.Scale(sd, Vector2.one - pv);
            set { var d = value - offsetMax; sd += d; ap += Vector2.Scale(d, pv); }
        }
        public Rect rect
        {
            get
            {
                Vector2 size;
                var canvas = go?.GetComponent<Canvas>();
                if (canvas != null && canvas.isRootCanvas && canvas.renderMode != RenderMode.WorldSpace)
                    size = new Vector2(Screen.width, Screen.height) / (canvas.scaleFactor <= 0 ? 1 : canvas.scaleFactor);
                else size = sd + Vector2.Scale(ParentRect.size, amax - amin);
                return new Rect(-Vector2.Scale(pv, size), size);
            }
        }
    }

    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }
    public class MissingReferenceException : Exception { public MissingReferenceException() { } public MissingReferenceException(string message) : base(message) { } }
}
