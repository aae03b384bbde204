// Stand-in for LeanTween: tweens and delayed calls driven by the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every tween sits in one static list that Tick advances by Time.deltaTime each frame. A delay
/// counts down first, and whatever is left over carries into the first step. The start value is
/// read once, when the tween starts. Each frame applies the eased fraction of elapsed over time. At
/// 1, a looping tween restarts, and ping-pong flips direction. Any other tween is removed before
/// its onComplete runs, and an exception from that callback goes to Engine.ReportException.
/// </summary>
public enum LeanTweenType { notUsed, linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInSine, easeOutSine, easeOutBounce }

public class LTDescr
{
    static int s_nextId;
    public readonly int uniqueId = ++s_nextId;
    internal float time, delay, elapsed;
    internal Func<float> from;
    internal float start;
    internal Action<float, float> apply;
    internal Action onComplete;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal int loop; // 0 none, 1 clamp, 2 ping-pong
    internal bool started, reversed;

    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setEaseInQuad() { return setEase(LeanTweenType.easeInQuad); }
    public LTDescr setEaseOutQuad() { return setEase(LeanTweenType.easeOutQuad); }
    public LTDescr setEaseInSine() { return setEase(LeanTweenType.easeInSine); }
    public LTDescr setEaseOutBounce() { return setEase(LeanTweenType.easeOutBounce); }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setLoopClamp() { loop = 1; return this; }
    public LTDescr setLoopPingPong() { loop = 2; return this; }

    internal float Eased(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return t * (2 - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
            case LeanTweenType.easeInSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case LeanTweenType.easeOutBounce:
                if (t < 1 / 2.75f) return 7.5625f * t * t;
                if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                if (t < 2.5 / 2.75) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
            default: return t;
        }
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> s_tweens = new List<LTDescr>();

    static LTDescr Add(float time, Func<float> from, Action<float, float> apply)
    {
        var d = new LTDescr { time = time, from = from, apply = apply };
        s_tweens.Add(d);
        return d;
    }

    static LTDescr Value(float to, float time, Func<float> get, Action<float> set)
    {
        return Add(time, get, (start, t) => set(start + (to - start) * t));
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(delayTime, null, null).setOnComplete(callback);
    }

    public static LTDescr moveLocalX(GameObject go, float to, float time)
    {
        var t = go.transform;
        return Value(to, time, () => t.localPosition.x, v => t.localPosition = new Vector3(v, t.localPosition.y, t.localPosition.z));
    }

    public static LTDescr moveLocalY(GameObject go, float to, float time)
    {
        var t = go.transform;
        return Value(to, time, () => t.localPosition.y, v => t.localPosition = new Vector3(t.localPosition.x, v, t.localPosition.z));
    }

    /// <summary>
    /// moveX, moveY and moveZ here tween the RectTransform's localPosition, whereas real
    /// LeanTween's RectTransform overloads tween anchoredPosition3D.
    /// </summary>
    public static LTDescr moveX(RectTransform rect, float to, float time) { return moveLocalX(rect.gameObject, to, time); }
    public static LTDescr moveY(RectTransform rect, float to, float time) { return moveLocalY(rect.gameObject, to, time); }

    public static LTDescr moveZ(RectTransform rect, float to, float time)
    {
        return Value(to, time, () => rect.localPosition.z, v => rect.localPosition = new Vector3(rect.localPosition.x, rect.localPosition.y, v));
    }

    public static LTDescr alpha(RectTransform rect, float to, float time)
    {
        var g = rect.GetComponent<Graphic>();
        return Value(to, time, () => g.color.a, v => g.color = new Color(g.color.r, g.color.g, g.color.b, v));
    }

    public static LTDescr textAlpha(RectTransform rect, float to, float time) { return alpha(rect, to, time); }

    public static LTDescr scale(RectTransform rect, Vector3 to, float time)
    {
        Vector3 from = rect.localScale;
        return Add(time, () => { from = rect.localScale; return 0; }, (s, t) => rect.localScale = Vector3.Lerp(from, to, t));
    }

    public static LTDescr rotateAround(RectTransform rect, Vector3 axis, float add, float time)
    {
        Quaternion from = rect.localRotation;
        return Add(time, () => { from = rect.localRotation; return 0; }, (s, t) => rect.localRotation = from * Quaternion.AngleAxis(add * t, axis));
    }

    public static void cancel(int uniqueId) { s_tweens.RemoveAll(d => d.uniqueId == uniqueId); }
    public static void cancelAll() { s_tweens.Clear(); }

    /// <summary>Advances every tween by one frame of game time.</summary>
    internal static void Tick()
    {
        foreach (var d in s_tweens.ToArray())
        {
            if (!s_tweens.Contains(d)) continue;
            float dt = Time.deltaTime;
            if (d.delay > 0)
            {
                d.delay -= dt;
                if (d.delay > 0) continue;
                dt = -d.delay;
            }
            if (!d.started)
            {
                d.started = true;
                if (d.from != null) d.start = d.from();
            }
            d.elapsed += dt;
            float t = d.time <= 0 ? 1 : Math.Min(1, d.elapsed / d.time);
            if (d.apply != null) d.apply(d.start, d.Eased(d.reversed ? 1 - t : t));
            if (t < 1) continue;
            if (d.loop > 0)
            {
                d.elapsed = 0;
                if (d.loop == 2) d.reversed = !d.reversed;
                continue;
            }
            s_tweens.Remove(d);
            try { if (d.onComplete != null) d.onComplete(); }
            catch (Exception ex) { Engine.ReportException(ex); }
        }
    }
}
