// Stand-in for LeanTween's LTDescr (one tween and its fluent setters), LeanTweenType (ease curves) and
// the runner that advances every tween once per frame on the engine stand-in's clock.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public enum LeanTweenType { linear, easeOutQuad, easeInOutQuad, easeInExpo, easeOutExpo, easeInOutExpo, easeOutSine, easeInOutSine, easeOutCirc }

public class LTDescr
{
    const float Eps = 1e-5f;
    static int nextId = 1;

    /// <summary>
    /// Here id is a plain counter that starts at 1, and uniqueId is the same number. In LeanTween,
    /// id names the tween's slot in a pooled array, and uniqueId packs that slot together with a
    /// reuse counter.
    /// </summary>
    public int id { get; } = nextId++;
    public int uniqueId => id;

    internal GameObject target;        // tween is dropped once this is destroyed (null: not tied to an object)
    internal Object component;         // the component tweened (CanvasGroup, RectTransform...), also checked
    internal float time, delay, elapsed;
    internal bool removed;
    internal Func<float[]> get;        // reads the start value when the tween starts (after its delay)
    internal Action<float[]> set;      // writes the current value
    internal float[] from, to, end;
    internal bool angles;              // rotate by the shortest way to the end angle
    LeanTweenType ease = LeanTweenType.linear;
    Action onComplete;
    Action<float> onUpdateFloat;
    Action<Color> onUpdateColor;
    bool destroyOnComplete, started, pingPong, loop;
    int loopCount;                     // loops (round trips for ping-pong); 0 = for ever

    internal LTDescr(GameObject target, Object component, float time, float[] to)
    {
        this.target = target; this.component = component; this.time = time;
        this.to = to; end = (float[])to.Clone();
        TweenRunner.Add(this);
    }

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);
    public LTDescr setEaseInOutQuad() => setEase(LeanTweenType.easeInOutQuad);
    public LTDescr setEaseInExpo() => setEase(LeanTweenType.easeInExpo);
    public LTDescr setEaseOutExpo() => setEase(LeanTweenType.easeOutExpo);
    public LTDescr setEaseInOutExpo() => setEase(LeanTweenType.easeInOutExpo);
    public LTDescr setEaseInOutSine() => setEase(LeanTweenType.easeInOutSine);
    public LTDescr setEaseOutCirc() => setEase(LeanTweenType.easeOutCirc);
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Color> onUpdate) { onUpdateColor = onUpdate; return this; }
    public LTDescr setDestroyOnComplete(bool doesDestroy) { destroyOnComplete = doesDestroy; return this; }
    public LTDescr setLoopPingPong() => setLoopPingPong(0);
    public LTDescr setLoopPingPong(int loops) { pingPong = true; loop = false; loopCount = Math.Max(loops, 0); return this; }
    public LTDescr setLoopClamp() { loop = true; pingPong = false; loopCount = 0; return this; }

    internal bool TargetGone =>
        (!ReferenceEquals(target, null) && target == null) || (!ReferenceEquals(component, null) && component == null);

    internal void Step(float dt)
    {
        if (TargetGone) { removed = true; return; }
        elapsed += dt;
        if (elapsed + Eps < delay) return;
        if (!started)
        {
            started = true;
            from = get != null ? get() : (float[])to.Clone();
            if (angles) for (int i = 0; i < to.Length; i++) to[i] = from[i] + DeltaAngle(from[i], to[i]);
        }
        float t = elapsed - delay;
        int legs = pingPong ? 2 * loopCount : loop ? loopCount : 1;
        bool forever = (pingPong || loop) && loopCount == 0 && time > 0f;
        if (!forever && t + Eps >= legs * time)
        {
            Finish(pingPong ? 0f : 1f);
            return;
        }
        float ratio;
        if (pingPong || loop)
        {
            int leg = (int)Math.Floor(t / time);
            float frac = Math.Min(t / time - leg, 1f);
            ratio = pingPong && leg % 2 == 1 ? 1f - frac : frac;
        }
        else ratio = Math.Clamp(t / time, 0f, 1f);
        Apply(Ease(ease, ratio), false);
    }

    void Finish(float ratio)
    {
        removed = true;
        Apply(ratio, true);
        onComplete?.Invoke();
        if (destroyOnComplete && target != null) Object.Destroy(target);
    }

    void Apply(float r, bool exact)
    {
        var cur = new float[to.Length];
        for (int i = 0; i < cur.Length; i++)
            cur[i] = exact ? (r == 1f ? end[i] : from[i]) : from[i] + (to[i] - from[i]) * r;
        set?.Invoke(cur);
        if (cur.Length == 1) onUpdateFloat?.Invoke(cur[0]);
        if (cur.Length == 4) onUpdateColor?.Invoke(new Color(cur[0], cur[1], cur[2], cur[3]));
    }

    internal void Cancel(bool callOnComplete)
    {
        if (removed) return;
        removed = true;
        if (callOnComplete) onComplete?.Invoke();
    }

    static float DeltaAngle(float a, float b)
    {
        float d = (b - a) % 360f;
        if (d > 180f) d -= 360f;
        if (d < -180f) d += 360f;
        return d;
    }

    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
            case LeanTweenType.easeInOutExpo:
                if (t <= 0f || t >= 1f) return t;
                return t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, -20f * t + 10f)) / 2f;
            case LeanTweenType.easeOutSine: return MathF.Sin(t * MathF.PI / 2f);
            case LeanTweenType.easeInOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
            case LeanTweenType.easeOutCirc: return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
            default: return t;
        }
    }
}

// Advances all tweens once per frame (Engine.Ticking) and forgets them all on Engine.Reset.
internal static class TweenRunner
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static TweenRunner()
    {
        Engine.Ticking += Tick;
        Engine.Resetting += () => tweens.Clear();
    }

    internal static void Add(LTDescr d) => tweens.Add(d);

    internal static void Cancel(Func<LTDescr, bool> match, bool callOnComplete)
    {
        foreach (var d in tweens.ToArray())
            if (!d.removed && match(d)) d.Cancel(callOnComplete);
        tweens.RemoveAll(d => d.removed);
    }

    static void Tick()
    {
        float dt = Time.deltaTime;
        // Tweens started during this tick (e.g. from a completion) first advance on the next one.
        foreach (var d in tweens.ToArray())
        {
            if (d.removed) continue;
            try { d.Step(dt); }
            catch (Exception e) { d.removed = true; Debug.LogException(e); }
        }
        tweens.RemoveAll(d => d.removed);
    }
}
