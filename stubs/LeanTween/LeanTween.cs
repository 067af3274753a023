// Stand-in for LeanTween's static API (LeanTween.*) and its extension methods (LeanTweenExt): tweens of
// transforms, RectTransforms, CanvasGroup alpha and plain values, driven by the runner in LTDescr.cs.
using System;
using UnityEngine;

/// <summary>
/// Builds tweens of local scale, position and Euler angles, RectTransform size and anchored
/// position, CanvasGroup alpha, and plain float or colour values. Each call makes an LTDescr whose
/// getter reads the start value when the tween starts and whose setter writes each frame's value.
/// TweenRunner in LTDescr.cs advances all of them. Only the calls shown exist, a small subset of
/// LeanTween's API; for example, there are no color, alpha-of-GameObject or spline tweens.
/// </summary>
public static class LeanTween
{
    static float[] F(float v) => new[] { v };
    static float[] V3(Vector3 v) => new[] { v.x, v.y, v.z };
    static float[] V2(Vector2 v) => new[] { v.x, v.y };
    static float[] C(Color c) => new[] { c.r, c.g, c.b, c.a };
    static Vector3 ToV3(float[] a) => new Vector3(a[0], a[1], a[2]);
    static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    static Vector3 With(Vector3 v, int axis, float f) { if (axis == 0) v.x = f; else if (axis == 1) v.y = f; else v.z = f; return v; }

    static LTDescr Tween(GameObject go, UnityEngine.Object comp, float time, float[] to, Func<float[]> get, Action<float[]> set, bool angles = false)
        => new LTDescr(go, comp, time, to) { get = get, set = set, angles = angles };

    // Cancelling
    public static void cancel(GameObject gameObject) => cancel(gameObject, false);
    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (ReferenceEquals(gameObject, null)) throw new NullReferenceException("LeanTween.cancel: gameObject is null");
        TweenRunner.Cancel(d => ReferenceEquals(d.target, gameObject), callOnComplete);
    }
    public static void cancel(RectTransform rect) => cancel(rect.gameObject, false);
    public static void cancel(int uniqueId) => TweenRunner.Cancel(d => d.id == uniqueId, false);

    // Calls and values
    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
        => new LTDescr(gameObject, null, delayTime, new float[0]).setOnComplete(callback);

    public static LTDescr value(float from, float to, float time) => value(null, from, to, time);
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
        => Tween(gameObject, null, time, F(to), () => F(from), null);
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
        => Tween(gameObject, null, time, C(to), () => C(from), null);

    // Alpha
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
        => Tween(canvasGroup.gameObject, canvasGroup, time, F(to), () => F(canvasGroup.alpha), v => canvasGroup.alpha = v[0]);

    // Scale (localScale)
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => scale(gameObject.transform, to, time);
    public static LTDescr scale(RectTransform rect, Vector3 to, float time) => scale((Transform)rect, to, time);
    static LTDescr scale(Transform t, Vector3 to, float time)
        => Tween(t.gameObject, t, time, V3(to), () => V3(t.localScale), v => t.localScale = ToV3(v));
    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Tween(gameObject, t, time, F(to), () => F(t.localScale.x), v => { var s = t.localScale; s.x = v[0]; t.localScale = s; });
    }

    // Size (RectTransform.sizeDelta)
    public static LTDescr size(RectTransform rect, Vector2 to, float time)
        => Tween(rect.gameObject, rect, time, V2(to), () => V2(rect.sizeDelta), v => rect.sizeDelta = new Vector2(v[0], v[1]));
    public static LTDescr move(RectTransform rect, Vector3 to, float time)
        => Tween(rect.gameObject, rect, time, V3(to), () => V3(rect.anchoredPosition3D), v => rect.anchoredPosition3D = ToV3(v));
    public static LTDescr moveX(RectTransform rect, float to, float time) => MoveAnchored(rect, 0, to, time);
    public static LTDescr moveY(RectTransform rect, float to, float time) => MoveAnchored(rect, 1, to, time);
    public static LTDescr moveZ(RectTransform rect, float to, float time) => MoveAnchored(rect, 2, to, time);
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Tween(gameObject, t, time, V3(to), () => V3(t.localPosition), v => t.localPosition = ToV3(v));
    }
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) => MoveAxis(gameObject.transform, 0, to, time, true);
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) => MoveAxis(gameObject.transform, 1, to, time, true);

    static LTDescr MoveAxis(Transform t, int axis, float to, float time, bool local)
        => Tween(t.gameObject, t, time, F(to),
            () => F(Get(local ? t.localPosition : t.position, axis)),
            v => { var p = With(local ? t.localPosition : t.position, axis, v[0]); if (local) t.localPosition = p; else t.position = p; });
    static LTDescr MoveAnchored(RectTransform rect, int axis, float to, float time)
        => Tween(rect.gameObject, rect, time, F(to), () => F(Get(rect.anchoredPosition3D, axis)),
            v => { rect.anchoredPosition3D = With(rect.anchoredPosition3D, axis, v[0]); });

    // Rotations (Euler angles, the shortest way round)
    public static LTDescr rotateX(GameObject gameObject, float to, float time) => RotateAxis(gameObject.transform, 0, to, time);
    public static LTDescr rotateY(GameObject gameObject, float to, float time) => RotateAxis(gameObject.transform, 1, to, time);
    static LTDescr RotateAxis(Transform t, int axis, float to, float time)
        => Tween(t.gameObject, t, time, F(to), () => F(Get(t.eulerAngles, axis)),
            v => { t.eulerAngles = With(t.eulerAngles, axis, v[0]); }, true);
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Tween(gameObject, t, time, V3(to), () => V3(t.localEulerAngles), v => t.localEulerAngles = ToV3(v), true);
    }
    // Turns by `add` degrees about the object's own axis, from its rotation when the tween starts.
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time) => RotateAround(gameObject.transform, axis, add, time);
    public static LTDescr rotateAround(RectTransform rect, Vector3 axis, float add, float time) => RotateAround(rect, axis, add, time);
    static LTDescr RotateAround(Transform t, Vector3 axis, float add, float time)
    {
        Quaternion start = Quaternion.identity;
        return Tween(t.gameObject, t, time, F(add), () => { start = t.localRotation; return F(0f); },
            v => t.localRotation = start * Quaternion.AngleAxis(v[0], axis));
    }
}

public static class LeanTweenExt
{
    public static void LeanCancel(this GameObject gameObject) => LeanTween.cancel(gameObject);
    public static LTDescr LeanAlpha(this CanvasGroup canvas, float to, float time) => LeanTween.alphaCanvas(canvas, to, time);
    public static LTDescr LeanScale(this GameObject gameObject, Vector3 to, float time) => LeanTween.scale(gameObject, to, time);
    public static LTDescr LeanScale(this RectTransform rect, Vector3 to, float time) => LeanTween.scale(rect, to, time);
    public static Transform LeanSetLocalPosZ(this Transform transform, float z)
    {
        var p = transform.localPosition; p.z = z; transform.localPosition = p;
        return transform;
    }
}
