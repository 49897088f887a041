/*
 * Animates a GameObject's local scale from its value at start to a fixed end scale over a
 * duration. The Create overloads store the end scale and an optional explicit target.
 * startWithTarget reads the current local scale and precomputes the difference, and each update
 * applies start plus difference times the time value. CCScaleBy derives from this class and
 * changes only the delta.
 */
using System;
using UnityEngine;

public class CCScaleTo : CCActionInterval
{
    /// <summary>
    /// Overrides the target passed to startWithTarget when non-null.
    /// </summary>
    protected GameObject actualTarget;
    protected Vector3 m_fStartScale;
    protected Vector3 m_fEndScale;
    protected Vector3 m_fDelta;
    
    protected CCScaleTo(GameObject target, float duration, Vector3 scale)
    {
        initWithDuration(duration);
        this.actualTarget = target;
        this.m_fEndScale = scale;
    }
    
    public static CCScaleTo Create(float duration, float scale)
    {
        return CCScaleTo.Create(null, duration, new Vector3(scale, scale, scale));
    }
    
    public static CCScaleTo Create(float duration, Vector3 scale)
    {
        return CCScaleTo.Create(null, duration, scale);
    }
    
    public static CCScaleTo Create(float duration, float scaleX, float scaleY, float scaleZ)
    {
        return CCScaleTo.Create(null, duration, new Vector3(scaleX, scaleY, scaleZ));
    }
    
    public static CCScaleTo Create(GameObject target, float duration, float scale)
    {
        return new CCScaleTo(target, duration, new Vector3(scale, scale, scale));
    }
    
    public static CCScaleTo Create(GameObject target, float duration, Vector3 scale)
    {
        return new CCScaleTo(target, duration, scale);
    }
    
    public static CCScaleTo Create(GameObject target, float duration, float scaleX, float scaleY, float scaleZ)
    {
        return new CCScaleTo(target, duration, new Vector3(scaleX, scaleY, scaleZ));
    }

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        GameObject m_target = (actualTarget == null) ? pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        m_fStartScale = m_target.transform.localScale;
        // Example: a start of (1,1,1) and an end of (3,3,3) give a delta of (2,2,2); at time 0.5
        // the scale is (2,2,2).
        m_fDelta = m_fEndScale - m_fStartScale;
    }
    
    public override void update(float time)
    {
        GameObject m_target = (actualTarget == null) ? m_pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        m_target.transform.localScale = m_fStartScale + m_fDelta * time;
    }

    public static CCScaleTo Create(CCTask.Action actionData)
    {
        // A zero int in slot 1 selects the literal vector. Otherwise the end scale copies the
        // referenced object's local scale at creation time, or (1,1,1) if that object is null.
        return Create(actionData.target, actionData.duration,
            actionData.getInt(1)[0] == 0 ? actionData.getVector3(1)[0] :
            actionData.getGameObject(1)[0] == null ? Vector3.one :
            actionData.getGameObject(1)[0].transform.localScale);
    }
}
