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
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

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
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public static Camera main => Engine.SceneObjects().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera")).SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.destroyed);
        public static Camera current => main;
        public static Camera[] allCameras => Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Camera>()).Where(c => c.enabled && !c.destroyed).ToArray();
        public static int allCamerasCount => allCameras.Length;
        internal static void Reset() { }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public int pixelWidth => targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height);
        public Rect pixelRect { get => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;
        public float aspect { get => aspectField > 0 ? aspectField : pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; set => aspectField = value; }
        float aspectField;
        public void ResetAspect() => aspectField = 0;
        Matrix4x4? projection;
        public Matrix4x4 projectionMatrix
        {
            get => projection ?? (orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => projection = value;
        }
        public void ResetProjectionMatrix() => projection = null;
        public void Render() { }

        float HalfHeightAt(float dist) => orthographic ? orthographicSize : dist * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeightAt(v.z), hw = hh * aspect;
            return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2 * hw, (v.y - 0.5f) * 2 * hh, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float hh = HalfHeightAt(l.z), hw = hh * aspect;
            if (hh == 0 || hw == 0) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(l.x / (2 * hw) + 0.5f, l.y / (2 * hh) + 0.5f, l.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3((p.x - pixelRect.x) / pixelWidth, (p.y - pixelRect.y) / pixelHeight, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth + pixelRect.x, v.y * pixelHeight + pixelRect.y, v.z);
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));
        public Vector3 WorldToScreenPoint(Vector3 w, MonoOrStereoscopicEye eye) => WorldToScreenPoint(w);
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
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overridePixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int targetDisplay { get; set; }
        public int renderOrder => 0;
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas => go == null || transform.parentField == null || transform.parentField.go.GetComponentInParent<Canvas>(true) == null;
        public Canvas rootCanvas { get { Canvas r = this; if (go == null) return r; foreach (var c in go.GetComponentsInParent<Canvas>(true)) r = c; return r; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public static void ForceUpdateCanvases() { foreach (var g in Engine.SceneObjects()) foreach (var c in g.components.OfType<Canvas>()) c.Drive(); }
        public static event WillRenderCanvases willRenderCanvases;
        public delegate void WillRenderCanvases();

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
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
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
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset) => RectangleContainsScreenPoint(rect, screenPoint, cam);
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive) { }
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4]; var b = new Bounds(); bool first = true;
            foreach (var rt in child.GetComponentsInChildren<RectTransform>())
            {
                rt.GetWorldCorners(corners);
                foreach (var c in corners) { var l = root.InverseTransformPoint(c); if (first) { b = new Bounds(l, Vector3.zero); first = false; } else b.Encapsulate(l); }
            }
            return b;
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
    }

    public class Renderer : Component
    {
        Material shared; bool instanced;
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && go != null && go.activeInHierarchy;
        public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }
        public Material material
        {
            get { if (!instanced && shared != null) { shared = new Material(shared); instanced = true; } return shared; }
            set { shared = value; instanced = true; }
        }
        public Material[] sharedMaterials { get => shared == null ? new Material[0] : new[] { shared }; set => sharedMaterial = value != null && value.Length > 0 ? value[0] : null; }
        public Material[] materials { get => material == null ? new Material[0] : new[] { material }; set => material = value != null && value.Length > 0 ? value[0] : null; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public class ParticleSystemRenderer : Renderer
    {
        public Material trailMaterial { get; set; }
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    public class ParticleSystem : Component
    {
        public enum MinMaxCurveState { Constant, Curve, TwoCurves, TwoConstants }
        public struct MinMaxCurve
        {
            public MinMaxCurveState mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { constantMin = min; constantMax = max; constant = max; mode = MinMaxCurveState.TwoConstants; }
            public float Evaluate(float time) => constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; color = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        [Serializable] internal sealed class State
        {
            public float duration = 5f, simulationSpeed = 1f, emissionRate = 10f; public bool loop = true, playOnAwake = true, emissionEnabled = true;
            public MinMaxCurve startLifetime = 5f, startSize = 1f, startSpeed = 5f, startDelay = 0f, startRotation = 0f; public MinMaxGradient startColor = Color.white; public int maxParticles = 1000;
        }
        public struct MainModule
        {
            readonly State s; internal MainModule(State s) { this.s = s; }
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public float simulationSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startDelay { get => s.startDelay; set => s.startDelay = value; }
            public MinMaxCurve startRotation { get => s.startRotation; set => s.startRotation = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
        }
        public struct EmissionModule
        {
            readonly State s; internal EmissionModule(State s) { this.s = s; }
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.emissionRate; set => s.emissionRate = value.constant; }
        }
        State state = new State();
        bool playing, paused;
        public MainModule main => new MainModule(state);
        public EmissionModule emission => new EmissionModule(state);
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing && !paused;
        public bool isEmitting => isPlaying;
        public float time { get; set; }
        public int particleCount { get; private set; }
        IEnumerable<ParticleSystem> Tree(bool withChildren) => withChildren && go != null ? go.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Tree(withChildren)) { p.playing = true; p.paused = false; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (var p in Tree(withChildren)) { p.playing = false; p.paused = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particleCount = 0; } }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Tree(withChildren)) if (p.playing) p.paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var p in Tree(withChildren)) p.particleCount = 0; }
        public void Emit(int count) => particleCount += count;
        public void Simulate(float t) => time += t;
        public void Simulate(float t, bool withChildren) => Simulate(t);
        public void Simulate(float t, bool withChildren, bool restart) { if (restart) time = 0; Simulate(t); }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => Tree(withChildren).Any(p => p.playing || p.particleCount > 0);
    }
}
