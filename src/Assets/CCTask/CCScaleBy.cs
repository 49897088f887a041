/*
 * Scales a GameObject by a multiplier rather than to a fixed size, reusing CCScaleTo's fields and
 * update. The factor is stored as the end scale. After the base start logic records the start
 * scale, startWithTarget replaces the delta so the animation ends at start times factor. The
 * Create methods hide the base ones so they return CCScaleBy.
 */
using System;
using UnityEngine;

public class CCScaleBy : CCScaleTo
{
    protected CCScaleBy(GameObject target, float duration, Vector3 scale) : base(target, duration, scale)
    {
        
    }
    
    public new static CCScaleBy Create(float duration, float deltaScale)
    {
        return CCScaleBy.Create(null, duration, new Vector3(deltaScale, deltaScale, deltaScale));
    }
    
    public new static CCScaleBy Create(float duration, Vector3 deltaScale)
    {
        return CCScaleBy.Create(null, duration, deltaScale);
    }
    
    public new static CCScaleBy Create(float duration, float deltaScaleX, float deltaScaleY, float deltaScaleZ)
    {
        return CCScaleBy.Create(null, duration, new Vector3(deltaScaleX, deltaScaleY, deltaScaleZ));
    }
    
    public new static CCScaleBy Create(GameObject target, float duration, float deltaScale)
    {
        return new CCScaleBy(target, duration, new Vector3(deltaScale, deltaScale, deltaScale));
    }
    
    public new static CCScaleBy Create(GameObject target, float duration, Vector3 deltaScale)
    {
        return new CCScaleBy(target, duration, deltaScale);
    }
    
    public new static CCScaleBy Create(GameObject target, float duration, float deltaScaleX, float deltaScaleY, float deltaScaleZ)
    {
        return new CCScaleBy(target, duration, new Vector3(deltaScaleX, deltaScaleY, deltaScaleZ));
    }
    
    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        // Per axis, delta = start*factor - start; for example, a start of 2 and a factor of 1.5
        // give a delta of 1, so at time 1 the scale is 3. A factor of 1 leaves the scale
        // unchanged.
        m_fDelta.x = m_fStartScale.x * m_fEndScale.x - m_fStartScale.x;
        m_fDelta.y = m_fStartScale.y * m_fEndScale.y - m_fStartScale.y;
        m_fDelta.z = m_fStartScale.z * m_fEndScale.z - m_fStartScale.z;
    }

    public new static CCScaleBy Create(CCTask.Action actionData)
    {
        // Unlike CCScaleTo, slot 1 is read only as a vector factor, with no reference-object mode.
        return Create(actionData.target, actionData.duration, actionData.getVector3(1)[0]);
    }
}
