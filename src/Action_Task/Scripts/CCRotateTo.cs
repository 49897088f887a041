using System;
using UnityEngine;

/// <summary>
/// Rotates to absolute Euler angles, taking each axis the shorter way round.
/// </summary>
public class CCRotateTo : CCActionInterval
{
    protected GameObject actualTarget;
    protected CCCoordinate m_Coord;
    protected Vector3 m_fDstAngle;
    protected Vector3 m_fStartAngle;
    protected Vector3 m_fDiffAngle;

    protected CCRotateTo(GameObject actualTarget, float fDuration, Vector3 angles, CCCoordinate coord)
    {
        initWithDuration(fDuration);
        this.actualTarget = actualTarget;
        this.m_Coord = coord;
        m_fDstAngle = angles;
    }

    public static CCRotateTo Create(float fDuration, float fAngleX, float fAngleY, float fAngleZ, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCRotateTo(null, fDuration, new Vector3(fAngleX, fAngleY, fAngleZ), coord);
    }

    public static CCRotateTo Create(GameObject target, float fDuration, Vector3 angles, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCRotateTo(target, fDuration, angles, coord);
    }

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        // A target given to Create overrides the one the action is run on.
        GameObject m_target = (actualTarget == null) ? pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        m_fStartAngle = (m_Coord == CCCoordinate.World) ? m_target.transform.eulerAngles : m_target.transform.localEulerAngles;
        // DeltaAngle gives the signed difference within -180..180, so going from 350 to 10 is a
        // change of +20, not -340.
        m_fDiffAngle = new Vector3(Mathf.DeltaAngle(m_fStartAngle.x, m_fDstAngle.x),
                                   Mathf.DeltaAngle(m_fStartAngle.y, m_fDstAngle.y),
                                   Mathf.DeltaAngle(m_fStartAngle.z, m_fDstAngle.z));
    }

    public override void update(float time)
    {
        GameObject m_target = (actualTarget == null) ? m_pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        if (m_Coord == CCCoordinate.World)
        {
            // At time 1 the angle is start plus diff, which equals the destination up to a
            // multiple of 360.
            m_target.transform.eulerAngles = m_fStartAngle + m_fDiffAngle * time;
        }
        else
        {
            m_target.transform.localEulerAngles = m_fStartAngle + m_fDiffAngle * time;
        }
    }

    public static CCRotateTo Create(CCTask.Action actionData)
    {
        // The angles come from the first entry that getVector3(1) returns.
        return Create(actionData.target, actionData.duration, actionData.getVector3(1)[0], actionData.coord);
    }
}
