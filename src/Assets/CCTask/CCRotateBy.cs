/*
 * Rotates a GameObject by a fixed Euler-angle amount over a duration. The Create overloads store
 * the amount and an optional explicit target. startWithTarget records the starting angles, and
 * each update sets the rotation to those angles plus the amount times the time value, so update
 * relies on startWithTarget having run first.
 */
using System;
using UnityEngine;

public class CCRotateBy : CCActionInterval
{
    /// <summary>
    /// When non-null, this object is rotated instead of the target passed to startWithTarget.
    /// </summary>
    protected GameObject actualTarget;
    protected CCCoordinate m_Coord;
    protected Vector3 m_fAngle;
    /// <summary>
    /// Captured once at start; update rebuilds the rotation from it instead of adding to the
    /// current angles, so extra or skipped updates do not accumulate.
    /// </summary>
    protected Vector3 m_fStartAngle;
    
    protected CCRotateBy(GameObject actualTarget, float fDuration, Vector3 angles, CCCoordinate coord)
    {
        initWithDuration(fDuration);
        this.actualTarget = actualTarget;
        
        this.m_Coord = coord;
        m_fAngle = angles;
    }

    public static CCRotateBy Create(float fDuration, Vector3 angleAmount, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCRotateBy.Create(null, fDuration, angleAmount, coord);
    }

    public static CCRotateBy Create(float fDuration, float fDeltaAngleX, float fDeltaAngleY, float fDeltaAngleZ, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCRotateBy.Create(null, fDuration, new Vector3(fDeltaAngleX, fDeltaAngleY, fDeltaAngleZ), coord);
    }

    public static CCRotateBy Create(GameObject target, float fDuration, Vector3 angleAmount, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCRotateBy(target, fDuration, angleAmount, coord);
    }
    
    public static CCRotateBy Create(GameObject target, float fDuration, float fDeltaAngleX, float fDeltaAngleY, float fDeltaAngleZ, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCRotateBy(target, fDuration, new Vector3(fDeltaAngleX, fDeltaAngleY, fDeltaAngleZ), coord);
    }
    
    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        GameObject m_target = (actualTarget == null) ? pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        // World reads global angles; Local and Transform read local angles, which Transform
        // restores in update.
        switch (m_Coord)
        {
            case CCCoordinate.Local:
                m_fStartAngle = m_target.transform.localEulerAngles;
                break;
            case CCCoordinate.World:
                m_fStartAngle = m_target.transform.eulerAngles;
                break;
            case CCCoordinate.Transform:
                m_fStartAngle = m_target.transform.localEulerAngles;
                break;
        }
    }

    public override void update(float time)
    {
        GameObject m_target = (actualTarget == null) ? m_pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        switch (m_Coord)
        {
            case CCCoordinate.Local:
                // Example: start (0,90,0), amount (0,45,0), time 0.5 gives (0,112.5,0).
                m_target.transform.localEulerAngles = m_fStartAngle + m_fAngle * time;
                break;
            case CCCoordinate.World:
                m_target.transform.eulerAngles = m_fStartAngle + m_fAngle * time;
                break;
            case CCCoordinate.Transform:
                // Resetting first matters because Rotate adds to the current rotation about the
                // object's own axes; without the reset each frame would compound on the last.
                m_target.transform.localEulerAngles = m_fStartAngle;
                m_target.transform.Rotate(m_fAngle * time);
                break;
        }
    }

    public static CCRotateBy Create(CCTask.Action actionData)
    {
        // Only the first vector in slot 1 is used as the angle amount.
        return Create(actionData.target, actionData.duration, actionData.getVector3(1)[0], actionData.coord);
    }
}
