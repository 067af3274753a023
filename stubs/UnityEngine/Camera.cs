// Stand-in for Unity's Camera (plain screen/world math), Canvas (the root canvas's RectTransform is driven to the
// screen as Unity does), CanvasGroup, RectTransformUtility, Renderer/SpriteRenderer, ParticleSystem(+Renderer),
// Ray and Plane. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        Vector3 dir;
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }
    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, normal), ndot = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
            enter = ndot / vdot; return enter > 0f;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.SceneObjects().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera")).SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.destroyed);
        internal static void Reset() { }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height);
        public Rect pixelRect { get => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        public float aspect { get => aspectField > 0 ? aspectField : pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; set => aspectField = value; }
        float aspectField;
        Matrix4x4? projection;
        public Matrix4x4 projectionMatrix
        {
            get => projection ?? (orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => projection = value;
        }
        /// <summary>
        /// Render does nothing here. Unity draws the camera's view into its target or the screen.
        /// </summary>
        public void Render() { }

        float HalfHeightAt(float dist) => orthographic ? orthographicSize : dist * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeightAt(v.z), hw = hh * aspect;
            return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2 * hw, (v.y - 0.5f) * 2 * hh, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3((p.x - pixelRect.x) / pixelWidth, (p.y - pixelRect.y) / pixelHeight, p.z);
        public Ray ViewportPointToRay(Vector3 v)
        {
            if (orthographic) { var o = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)); return new Ray(o, transform.forward); }
            var far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f)); return new Ray(transform.position, far - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        RenderMode mode;
        float scale = 1f;
        public RenderMode renderMode { get => mode; set { mode = value; Drive(); } }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get => scale; set { scale = value <= 0 ? 1 : value; Drive(); } }
        public float planeDistance { get; set; } = 100f;
        public bool isRootCanvas => go == null || transform.parentField == null || transform.parentField.go.GetComponentInParent<Canvas>(true) == null;

        /// <summary>As Unity does for a root canvas in screen space: its RectTransform sits on the screen (overlay) or in front of the camera.</summary>
        internal void Drive()
        {
            if (go == null || destroyed || !isRootCanvas || !(transform is RectTransform rt)) return;
            if (mode == RenderMode.ScreenSpaceOverlay || (mode == RenderMode.ScreenSpaceCamera && worldCamera == null))
            {
                rt.lr = Quaternion.identity; rt.ls = new Vector3(scale, scale, scale);
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
            }
            else if (mode == RenderMode.ScreenSpaceCamera)
            {
                var cam = worldCamera; float hh = cam.orthographic ? cam.orthographicSize : planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float s = cam.pixelHeight == 0 ? 1 : 2 * hh / cam.pixelHeight * scale;
                rt.rotation = cam.transform.rotation; rt.ls = new Vector3(s, s, s);
                rt.position = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, planeDistance));
            }
            if (mode != RenderMode.WorldSpace) rt.sd = new Vector2(Screen.width, Screen.height) / scale;
        }
    }

    public class CanvasGroup : Behaviour
    {
        float a = 1f;
        public float alpha { get => a; set => a = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            if (cam == null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z); return true; }
            var ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float d) && d == 0) return false;
            worldPoint = ray.GetPoint(d); return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var w)) return false;
            localPoint = rect.InverseTransformPoint(w); return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
    }

    public class Renderer : Component
    {
        Material shared; bool instanced;
        public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }
        public Material material
        {
            get { if (!instanced && shared != null) { shared = new Material(shared); instanced = true; } return shared; }
            set { shared = value; instanced = true; }
        }
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public class ParticleSystemRenderer : Renderer
    {
        public Material trailMaterial { get; set; }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constantMin = constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = colorMin = colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        bool playing, paused;
        /// <summary>
        /// No particles are ever emitted. particleCount starts at 0 and is only written back to 0
        /// by a clearing Stop. In Unity it counts the live particles.
        /// </summary>
        public int particleCount { get; private set; }
        IEnumerable<ParticleSystem> Tree(bool withChildren) => withChildren && go != null ? go.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Tree(withChildren)) { p.playing = true; p.paused = false; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (var p in Tree(withChildren)) { p.playing = false; p.paused = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particleCount = 0; } }
    }
}
