/*
 * Wraps an interval action and reshapes its progress. The wrapper copies the inner duration and
 * advances its own elapsed time through the inherited step, and in update it passes ease(time) to
 * the inner action in place of the linear fraction. The inner action is started and stopped along
 * with the wrapper but never stepped, so only the wrapper's clock decides when the pair is done.
 * Some curves, such as back and elastic, return values below 0 or above 1 partway through, and
 * these reach the inner update unclamped.
 */
using System;
using UnityEngine;

public abstract class CCActionEase : CCActionInterval
{
    protected CCActionInterval m_pInner;
    protected float m_fRate;

    protected CCActionEase(CCActionInterval action, float rate)
    {
        // The duration is copied once, at construction.
        initWithDuration(action.duration);
        m_pInner = action;
        // Only the power curves read the rate; every other subclass passes 0.
        m_fRate = rate;
    }

    protected abstract float ease(float t);

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        m_pInner.startWithTarget(pTarget);
    }

    public override void update(float time)
    {
        m_pInner.update(ease(time));
    }

    public override void stop()
    {
        m_pInner.stop();
    }

    /// <summary>
    /// Piecewise parabolas running from 0 to 1. The first piece reaches 1 at t = 1/2.75. Each later
    /// piece starts at 1, dips to 0.75, 0.9375 and then 0.984375 at its middle, and returns to 1.
    /// At t = 1 the last piece gives 7.5625 × (0.125/2.75)² + 0.984375 = 0.015625 + 0.984375 = 1.
    /// </summary>
    protected static float bounceTime(float t)
    {
        if (t < 1.0f / 2.75f)
        {
            return 7.5625f * t * t;
        }
        else if (t < 2.0f / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return 7.5625f * t * t + 0.75f;
        }
        else if (t < 2.5f / 2.75f)
        {
            t -= 2.25f / 2.75f;
            return 7.5625f * t * t + 0.9375f;
        }

        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}

public class CCEaseIn : CCActionEase
{
    protected CCEaseIn(CCActionInterval action, float rate) : base(action, rate)
    {
    }

    public static CCEaseIn Create(CCActionInterval action, float rate)
    {
        return new CCEaseIn(action, rate);
    }

    protected override float ease(float t)
    {
        // Rate 2 at t = 0.5 gives 0.25, so progress starts slowly.
        return Mathf.Pow(t, m_fRate);
    }

    public static CCEaseIn Create(CCTask.Action actionData)
    {
        // Builds the inner action from the first child and takes element 0 of getFloat(1) as the
        // rate. The explicit cast throws if the built action is not a CCActionInterval; the other
        // factories below follow the same pattern.
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]), actionData.getFloat(1)[0]);
    }
}

public class CCEaseOut : CCActionEase
{
    protected CCEaseOut(CCActionInterval action, float rate) : base(action, rate)
    {
    }

    public static CCEaseOut Create(CCActionInterval action, float rate)
    {
        return new CCEaseOut(action, rate);
    }

    protected override float ease(float t)
    {
        // The inverse power: rate 2 at t = 0.5 gives √0.5 ≈ 0.707, so progress starts quickly.
        return Mathf.Pow(t, 1.0f / m_fRate);
    }

    public static CCEaseOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]), actionData.getFloat(1)[0]);
    }
}

public class CCEaseInOut : CCActionEase
{
    protected CCEaseInOut(CCActionInterval action, float rate) : base(action, rate)
    {
    }

    public static CCEaseInOut Create(CCActionInterval action, float rate)
    {
        return new CCEaseInOut(action, rate);
    }

    protected override float ease(float t)
    {
        t *= 2.0f;
        // Each half is the power curve scaled into half of the range. Rate 2 gives 0.125 at t =
        // 0.25, 0.5 at the midpoint and 0.875 at t = 0.75.
        return (t < 1.0f) ? 0.5f * Mathf.Pow(t, m_fRate) : 1.0f - 0.5f * Mathf.Pow(2.0f - t, m_fRate);
    }

    public static CCEaseInOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]), actionData.getFloat(1)[0]);
    }
}

public class CCEaseSineIn : CCActionEase
{
    protected CCEaseSineIn(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseSineIn Create(CCActionInterval action)
    {
        return new CCEaseSineIn(action);
    }

    protected override float ease(float t)
    {
        // Quarter cosine: 0 at t = 0, about 0.293 at t = 0.5 and 1 at t = 1.
        return 1.0f - Mathf.Cos(t * Mathf.PI / 2.0f);
    }

    public static CCEaseSineIn Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseSineOut : CCActionEase
{
    protected CCEaseSineOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseSineOut Create(CCActionInterval action)
    {
        return new CCEaseSineOut(action);
    }

    protected override float ease(float t)
    {
        // Quarter sine: about 0.707 at t = 0.5, ending at 1.
        return Mathf.Sin(t * Mathf.PI / 2.0f);
    }

    public static CCEaseSineOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseSineInOut : CCActionEase
{
    protected CCEaseSineInOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseSineInOut Create(CCActionInterval action)
    {
        return new CCEaseSineInOut(action);
    }

    protected override float ease(float t)
    {
        // Half cosine mapped onto 0..1: 0 at t = 0, 0.5 at t = 0.5 and 1 at t = 1.
        return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1.0f);
    }

    public static CCEaseSineInOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseExponentialIn : CCActionEase
{
    protected CCEaseExponentialIn(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseExponentialIn Create(CCActionInterval action)
    {
        return new CCEaseExponentialIn(action);
    }

    protected override float ease(float t)
    {
        // Both ends are returned as given, because the formula alone yields 2^-10 - 0.001,
        // slightly below 0, at t = 0 and 1 - 0.001 = 0.999 at t = 1. At t = 0.5 it gives 0.03125 -
        // 0.001 = 0.03025.
        return (t == 0.0f || t == 1.0f) ? t : Mathf.Pow(2.0f, 10.0f * (t - 1.0f)) - 0.001f;
    }

    public static CCEaseExponentialIn Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseExponentialOut : CCActionEase
{
    protected CCEaseExponentialOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseExponentialOut Create(CCActionInterval action)
    {
        return new CCEaseExponentialOut(action);
    }

    protected override float ease(float t)
    {
        // Only t = 1 needs the guard: the formula already gives exactly 0 at t = 0, but 1 - 2^-10
        // ≈ 0.999 at t = 1.
        return (t == 1.0f) ? 1.0f : 1.0f - Mathf.Pow(2.0f, -10.0f * t);
    }

    public static CCEaseExponentialOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseExponentialInOut : CCActionEase
{
    protected CCEaseExponentialInOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseExponentialInOut Create(CCActionInterval action)
    {
        return new CCEaseExponentialInOut(action);
    }

    protected override float ease(float t)
    {
        if (t == 0.0f || t == 1.0f)
        {
            return t;
        }

        t *= 2.0f;
        // t = 0.25 doubles to 0.5 and gives 0.5 × 2^-5 = 0.015625; t = 0.75 doubles to 1.5 and
        // gives 0.5 × (2 - 2^-5) = 0.984375.
        return (t < 1.0f) ? 0.5f * Mathf.Pow(2.0f, 10.0f * (t - 1.0f)) : 0.5f * (2.0f - Mathf.Pow(2.0f, -10.0f * (t - 1.0f)));
    }

    public static CCEaseExponentialInOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseElasticIn : CCActionEase
{
    protected CCEaseElasticIn(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseElasticIn Create(CCActionInterval action)
    {
        return new CCEaseElasticIn(action);
    }

    protected override float ease(float t)
    {
        // A sine with period 0.3 under a growing 2^(10(t-1)) envelope. The 0.075 shift is a
        // quarter of that period, so at t = 1 the result is -sin(-π/2) = 1. The guard keeps t = 0
        // at exactly 0, since the formula leaves a small nonzero tail there.
        return (t == 0.0f || t == 1.0f) ? t : -Mathf.Pow(2.0f, 10.0f * (t - 1.0f)) * Mathf.Sin((t - 1.0f - 0.075f) * Mathf.PI * 2.0f / 0.3f);
    }

    public static CCEaseElasticIn Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseElasticOut : CCActionEase
{
    protected CCEaseElasticOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseElasticOut Create(CCActionInterval action)
    {
        return new CCEaseElasticOut(action);
    }

    protected override float ease(float t)
    {
        // The mirror of the in curve, under a decaying 2^(-10t) envelope. At t = 0 the formula
        // gives sin(-π/2) + 1 = 0, and the guard keeps t = 1 at exactly 1 instead of about 1.0005.
        return (t == 0.0f || t == 1.0f) ? t : Mathf.Pow(2.0f, -10.0f * t) * Mathf.Sin((t - 0.075f) * Mathf.PI * 2.0f / 0.3f) + 1.0f;
    }

    public static CCEaseElasticOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseElasticInOut : CCActionEase
{
    protected CCEaseElasticInOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseElasticInOut Create(CCActionInterval action)
    {
        return new CCEaseElasticInOut(action);
    }

    protected override float ease(float t)
    {
        if (t == 0.0f || t == 1.0f)
        {
            return t;
        }

        // t is remapped to -1..1. The period is 0.45 and the 0.1125 shift is a quarter of it, so
        // at t = 0.5 (remapped to 0) wave is -1 and the result is -0.5 + 1 = 0.5.
        t = t * 2.0f - 1.0f;
        float wave = Mathf.Sin((t - 0.1125f) * Mathf.PI * 2.0f / 0.45f);
        // The negative half uses a growing envelope and the positive half a decaying one, each
        // scaled by 0.5 into its own half of the range.
        return (t < 0.0f) ? -0.5f * Mathf.Pow(2.0f, 10.0f * t) * wave : Mathf.Pow(2.0f, -10.0f * t) * wave * 0.5f + 1.0f;
    }

    public static CCEaseElasticInOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseBounceIn : CCActionEase
{
    protected CCEaseBounceIn(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseBounceIn Create(CCActionInterval action)
    {
        return new CCEaseBounceIn(action);
    }

    protected override float ease(float t)
    {
        // The bounce played backward, so the bounces come at the start and the value ends at 1 -
        // bounceTime(0) = 1.
        return 1.0f - bounceTime(1.0f - t);
    }

    public static CCEaseBounceIn Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseBounceOut : CCActionEase
{
    protected CCEaseBounceOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseBounceOut Create(CCActionInterval action)
    {
        return new CCEaseBounceOut(action);
    }

    protected override float ease(float t)
    {
        return bounceTime(t);
    }

    public static CCEaseBounceOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseBounceInOut : CCActionEase
{
    protected CCEaseBounceInOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseBounceInOut Create(CCActionInterval action)
    {
        return new CCEaseBounceInOut(action);
    }

    protected override float ease(float t)
    {
        // The first half is the in-bounce squeezed into 0..0.5 and the second half the out-bounce
        // shifted into 0.5..1; both branches give 0.5 at t = 0.5.
        return (t < 0.5f) ? (1.0f - bounceTime(1.0f - t * 2.0f)) * 0.5f : bounceTime(t * 2.0f - 1.0f) * 0.5f + 0.5f;
    }

    public static CCEaseBounceInOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseBackIn : CCActionEase
{
    protected CCEaseBackIn(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseBackIn Create(CCActionInterval action)
    {
        return new CCEaseBackIn(action);
    }

    protected override float ease(float t)
    {
        // Dips below 0 before rising: t = 0.5 gives 0.25 × (1.35079 - 1.70158) ≈ -0.088, and t = 1
        // gives 1.
        return t * t * (2.70158f * t - 1.70158f);
    }

    public static CCEaseBackIn Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseBackOut : CCActionEase
{
    protected CCEaseBackOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseBackOut Create(CCActionInterval action)
    {
        return new CCEaseBackOut(action);
    }

    protected override float ease(float t)
    {
        t -= 1.0f;
        // After t is shifted by -1, the curve overshoots past 1: t = 0.5 gives about 1.088,
        // settling at 1 for t = 1.
        return t * t * (2.70158f * t + 1.70158f) + 1.0f;
    }

    public static CCEaseBackOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}

public class CCEaseBackInOut : CCActionEase
{
    protected CCEaseBackInOut(CCActionInterval action) : base(action, 0.0f)
    {
    }

    public static CCEaseBackInOut Create(CCActionInterval action)
    {
        return new CCEaseBackInOut(action);
    }

    protected override float ease(float t)
    {
        // The one-sided back curves use 1.70158; this curve scales that value by 1.525, to about
        // 2.595.
        const float overshoot = 1.70158f * 1.525f;
        t *= 2.0f;

        if (t < 1.0f)
        {
            return t * t * ((overshoot + 1.0f) * t - overshoot) / 2.0f;
        }

        t -= 2.0f;
        // t = 0.5 doubles to 1 and takes this branch. t becomes -1, giving (-3.595 + 2.595) / 2 +
        // 1 = 0.5.
        return t * t * ((overshoot + 1.0f) * t + overshoot) / 2.0f + 1.0f;
    }

    public static CCEaseBackInOut Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}
