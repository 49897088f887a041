/*
 * Actions are driven by startWithTarget, then by step with each frame's delta until isDone turns
 * true, then by stop. Composite actions instead call update and stop on their children directly.
 * Interval actions turn the time they have accumulated into a 0 to 1 fraction for update, while
 * instant actions call update(1) on their first step.
 */
using System;
using UnityEngine;

public enum CCCoordinate
{
    Local,
    World,
    Transform
}

public struct ccBezierConfig
{
    public Vector3 endPoint;
    public Vector3 controlPoint_1;
    public Vector3 controlPoint_2;
}

public class CCAction
{
    public GameObject target;
    protected GameObject m_pTarget;
    public int tag = -1;
    public bool ignoreTimeScale;

    public virtual void startWithTarget(GameObject pTarget)
    {
        // Both fields hold the same object, and subclasses read m_pTarget.
        target = m_pTarget = pTarget;
    }

    public virtual void step(float dt)
    {
    }

    public virtual void update(float time)
    {
    }

    public virtual bool isDone()
    {
        return true;
    }

    public virtual void stop()
    {
    }
}

public class CCFiniteTimeAction : CCAction
{
    protected float m_fDuration;

    public float duration
    {
        get { return m_fDuration; }
    }
}

public class CCActionInterval : CCFiniteTimeAction
{
    protected float m_elapsed;

    public float elapsed
    {
        get { return m_elapsed; }
    }

    protected void initWithDuration(float d)
    {
        // A negative duration becomes 0.
        m_fDuration = Mathf.Max(d, 0.0f);
        m_elapsed = 0.0f;
    }

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        m_elapsed = 0.0f;
    }

    public override void step(float dt)
    {
        m_elapsed += dt;
        // Duration 2 with elapsed 0.5 gives update(0.25). The cap holds the value at 1 once
        // elapsed passes duration, and a zero duration jumps straight to 1 instead of dividing by
        // zero.
        update(m_fDuration > 0.0f ? Mathf.Min(1.0f, m_elapsed / m_fDuration) : 1.0f);
    }

    public override bool isDone()
    {
        return m_elapsed >= m_fDuration;
    }
}

public class CCActionInstant : CCFiniteTimeAction
{
    protected bool m_bDone;

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        m_bDone = false;
    }

    public override void step(float dt)
    {
        m_bDone = true;
        update(1.0f);
    }

    public override bool isDone()
    {
        return m_bDone;
    }
}
