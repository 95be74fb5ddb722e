// Stand-in for the LeanTween tweening library (LeanTween, LTDescr, LeanTweenType): move, scale and
// alpha tweens advanced by the player loop, each ending exactly on its target.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tweens live in one static list that PlayerLoop.Frame advances once per frame. When a tween's
/// delay runs out, it reads its start value, then writes eased values. It is dropped once it lands
/// or its object is null. The enum holds only part of LeanTween's ease types.
/// </summary>
public enum LeanTweenType { notUsed, linear, easeOutQuad, easeInOutQuad, easeOutCubic, easeOutQuart, easeOutExpo, easeInOutExpo, easeOutBack, easeInBounce, easeOutBounce }

public class LTDescr
{
    internal GameObject target;
    internal Func<Vector3> read;
    internal Action<Vector3> write;
    internal Vector3 from, to;
    internal float delay, passed;
    internal bool started;
    LeanTweenType ease = LeanTweenType.linear;
    float overshoot = 1f;
    Action onStart, onComplete;
    public float time;

    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }
    public LTDescr setOvershoot(float amount) { overshoot = amount; return this; }
    public LTDescr setOnStart(Action action) { onStart = action; return this; }
    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }

    /// <summary>Returns true once the tween has reached its target.</summary>
    internal bool Advance(float dt)
    {
        passed += dt;
        if (passed < delay) return false;
        if (!started) { started = true; from = read(); onStart?.Invoke(); }
        float t = time <= 0 ? 1f : Math.Min(1f, (passed - delay) / time);
        write(t >= 1f ? to : Vector3.LerpUnclamped(from, to, Ease(t)));
        if (t < 1f) return false;
        onComplete?.Invoke();
        return true;
    }

    float Ease(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeOutQuad: return 1 - (1 - t) * (1 - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
            case LeanTweenType.easeOutCubic: return 1 - (float)Math.Pow(1 - t, 3);
            case LeanTweenType.easeOutQuart: return 1 - (float)Math.Pow(1 - t, 4);
            case LeanTweenType.easeOutExpo: return 1 - (float)Math.Pow(2, -10 * t);
            case LeanTweenType.easeInOutExpo: return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2 : (2 - (float)Math.Pow(2, -20 * t + 10)) / 2;
            case LeanTweenType.easeOutBack:
                float c1 = 1.70158f * overshoot, c3 = c1 + 1;
                return 1 + c3 * (float)Math.Pow(t - 1, 3) + c1 * (float)Math.Pow(t - 1, 2);
            case LeanTweenType.easeOutBounce: return Bounce(t);
            case LeanTweenType.easeInBounce: return 1 - Bounce(1 - t);
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1 / d) return n * t * t;
        if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5 / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(GameObject target, Func<Vector3> read, Action<Vector3> write, Vector3 to, float time)
    {
        var d = new LTDescr { target = target, read = read, write = write, to = to, time = time };
        tweens.Add(d);
        return d;
    }

    public static LTDescr move(RectTransform rect, Vector3 to, float time) =>
        Add(rect.gameObject, () => rect.anchoredPosition3D, v => rect.anchoredPosition3D = v, to, time);

    public static LTDescr scale(RectTransform rect, Vector3 to, float time) => scale(rect.gameObject, to, time);
    public static LTDescr scale(GameObject go, Vector3 to, float time) =>
        Add(go, () => go.transform.localScale, v => go.transform.localScale = v, to, time);

    public static LTDescr alpha(RectTransform rect, float to, float time) => Alpha<Graphic>(rect.gameObject, to, time);
    public static LTDescr alphaText(RectTransform rect, float to, float time) => Alpha<Text>(rect.gameObject, to, time);

    static LTDescr Alpha<T>(GameObject go, float to, float time) where T : Graphic =>
        Add(go, () => new Vector3(go.GetComponent<T>()?.color.a ?? 1f, 0, 0), v =>
        {
            foreach (T g in go.GetComponentsInChildren<T>(true))
                if (g.gameObject == go) { Color c = g.color; c.a = v.x; g.color = c; }
        }, new Vector3(to, 0, 0), time);

    /// <summary>Drops the object's tweens without their completion.</summary>
    public static void cancel(GameObject go) => tweens.RemoveAll(t => t.target == go);

    internal static void Advance(float dt)
    {
        foreach (LTDescr t in tweens.ToArray())
            if (tweens.Contains(t) && (t.target == null || t.Advance(dt))) tweens.Remove(t);
    }

}
