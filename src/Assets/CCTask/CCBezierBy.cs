/*
 * Moves a GameObject along a cubic Bezier curve. The curve starts at the object's position when
 * the action starts, and its two control points and end point are offsets from that start.
 * startWithTarget records the start position and, in lerp mode, turns the control points into
 * per-axis fractions of the end offset. update then evaluates the curve on each axis at the given
 * time and writes start plus offset back to the target. Before writing, update shifts the start by
 * any movement made to the target since its last write, so motion from other code is kept.
 */
using System;
using UnityEngine;

public class CCBezierBy : CCActionInterval
{
    /// <summary>
    /// When set at construction, this object is moved instead of whichever target startWithTarget
    /// receives.
    /// </summary>
    protected GameObject actualTarget;
    protected CCCoordinate m_Coord;
    
    /// <summary>
    /// Working offsets read by update; in lerp mode its control points are recomputed on every
    /// start.
    /// </summary>
    protected ccBezierConfig m_sConfig;
    protected Vector3 m_startPosition;
    /// <summary>
    /// Position this action last wrote, compared with the current position to detect movement made
    /// by other code between updates.
    /// </summary>
    protected Vector3 m_previousPosition;
    protected bool m_bLerp;
    /// <summary>
    /// Unchanged copy of the construction config. Lerp mode reads its control points as per-axis
    /// factors, so a restart scales from the original values rather than from already scaled ones.
    /// </summary>
    protected ccBezierConfig m_sLerpConfig;
    
    protected CCBezierBy(GameObject target, float duration, ccBezierConfig config, bool isLerp, CCCoordinate coord)
    {
        initWithDuration(duration);
        this.actualTarget = target;

        this.m_Coord = coord;
        this.m_sConfig = this.m_sLerpConfig = config;
        this.m_bLerp = isLerp;
    }
    
    /// <summary>
    /// Overloads without a target leave actualTarget null, so the target passed to startWithTarget
    /// is moved.
    /// </summary>
    public static CCBezierBy Create(float duration, Vector3 end, Vector3 control_1, Vector3 control_2, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCBezierBy.Create(null, duration, end, control_1, control_2, coord);
    }
    
    public static CCBezierBy Create(float duration, ccBezierConfig config, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCBezierBy.Create(null, duration, config, coord);
    }
    
    /// <summary>
    /// Lerp variants treat control_1 and control_2 as per-axis multipliers of end rather than as
    /// offsets.
    /// </summary>
    public static CCBezierBy CreateLerp(float duration, Vector3 end, Vector3 control_1, Vector3 control_2, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCBezierBy.CreateLerp(null, duration, end, control_1, control_2, coord);
    }
    
    public static CCBezierBy CreateLerp(float duration, ccBezierConfig config, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCBezierBy.CreateLerp(null, duration, config, coord);
    }
    
    public static CCBezierBy Create(GameObject target, float duration, Vector3 end, Vector3 control_1, Vector3 control_2, CCCoordinate coord = CCCoordinate.Local)
    {
        ccBezierConfig config;
        config.endPoint = end;
        config.controlPoint_1 = control_1;
        config.controlPoint_2 = control_2;
        return new CCBezierBy(target, duration, config, false, coord);
    }
    
    public static CCBezierBy Create(GameObject target, float duration, ccBezierConfig config, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCBezierBy(target, duration, config, false, coord);
    }
    
    public static CCBezierBy CreateLerp(GameObject target, float duration, Vector3 end, Vector3 control_1, Vector3 control_2, CCCoordinate coord = CCCoordinate.Local)
    {
        ccBezierConfig config;
        config.endPoint = end;
        config.controlPoint_1 = control_1;
        config.controlPoint_2 = control_2;
        return new CCBezierBy(target, duration, config, true, coord);
    }
    
    public static CCBezierBy CreateLerp(GameObject target, float duration, ccBezierConfig config, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCBezierBy(target, duration, config, true, coord);
    }
    
    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        GameObject m_target = (actualTarget == null) ? pTarget : actualTarget;

        // With no target the start positions keep their previous values, and update also returns
        // early.
        if (m_target == null)
        {
            return;
        }

        switch (m_Coord)
        {
            case CCCoordinate.Local:
                m_previousPosition = m_startPosition = m_target.transform.localPosition;
                break;
            case CCCoordinate.World:
                m_previousPosition = m_startPosition = m_target.transform.position;
                break;
            // Transform mode stores the local position too; update then applies the curve offset
            // along the target's own axes.
            case CCCoordinate.Transform:
                m_previousPosition = m_startPosition = m_target.transform.localPosition;
                break;
        }

        // Example: end (10, 4, 0) with lerp control point (0.25, 1, 0.5) gives control point (2.5,
        // 4, 0).
        if (this.m_bLerp)
        {
            this.m_sConfig.controlPoint_1 = Vector3.Scale(m_sConfig.endPoint, m_sLerpConfig.controlPoint_1);
            this.m_sConfig.controlPoint_2 = Vector3.Scale(m_sConfig.endPoint, m_sLerpConfig.controlPoint_2);
        }
    }
    
    public override void update(float time)
    {
        GameObject m_target = (actualTarget == null) ? m_pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        // The curve always begins at zero offset, so at time 0 the target sits at m_startPosition.
        float xa = 0;
        float xb = this.m_sConfig.controlPoint_1.x;
        float xc = this.m_sConfig.controlPoint_2.x;
        float xd = this.m_sConfig.endPoint.x;
        
        float ya = 0;
        float yb = this.m_sConfig.controlPoint_1.y;
        float yc = this.m_sConfig.controlPoint_2.y;
        float yd = this.m_sConfig.endPoint.y;
        
        float za = 0;
        float zb = this.m_sConfig.controlPoint_1.z;
        float zc = this.m_sConfig.controlPoint_2.z;
        float zd = this.m_sConfig.endPoint.z;

        float x = CCBezierBy.bezierat(xa, xb, xc, xd, time);
        float y = CCBezierBy.bezierat(ya, yb, yc, yd, time);
        float z = CCBezierBy.bezierat(za, zb, zc, zd, time);

        Vector3 t = Vector3.zero;
        
        switch (m_Coord)
        {
            case CCCoordinate.Local:
            case CCCoordinate.Transform:
                t = m_target.transform.localPosition;
                break;
            case CCCoordinate.World:
                t = m_target.transform.position;
                break;
        }

        // Movement since the last write, for example by another action on the same target, is
        // added to the start, so both motions combine instead of this action snapping the target
        // back.
        Vector3 diff = t - m_previousPosition;
        m_startPosition = m_startPosition + diff;

        Vector3 newPos = new Vector3(x, y, z);
        
        switch (m_Coord)
        {
            case CCCoordinate.Local:
                m_target.transform.localPosition = (m_startPosition + newPos);
                m_previousPosition = m_target.transform.localPosition;
                break;
            case CCCoordinate.World:
                m_target.transform.position = (m_startPosition + newPos);
                m_previousPosition = m_target.transform.position;
                break;
            // Translate uses the target's own axes by default, so the curve offset follows the
            // target's rotation rather than its parent's axes.
            case CCCoordinate.Transform:
                m_target.transform.localPosition = m_startPosition;
                m_target.transform.Translate(newPos);
                m_previousPosition = m_target.transform.localPosition;
                break;
        }
    }
    
    /// <summary>
    /// Evaluates one axis of a cubic Bezier with weights (1-t)^3, 3t(1-t)^2, 3t^2(1-t) and t^3, so
    /// t=0 returns a and t=1 returns d. Example: a=0, b=1, c=2, d=3, t=0.5 gives 0 + 0.375 + 0.75 +
    /// 0.375 = 1.5.
    /// </summary>
    protected static float bezierat(float a, float b, float c, float d, float t)
    {
        return ((((Mathf.Pow((1.0f - t), 3)) * a +
            3.0f * t * (Mathf.Pow((1.0f - t), 2))*b +
            3.0f * Mathf.Pow(t, 2) * (1.0f - t) * c +
            Mathf.Pow(t, 3) * d)));
    }

    /// <summary>
    /// Builds the action from task data. The first bool picks lerp mode, and the three vectors are
    /// read as end, control_1 and control_2 in that order.
    /// </summary>
    public static CCBezierBy Create(CCTask.Action actionData)
    {
        return actionData.getBool(1)[0] ? CreateLerp(actionData.target, actionData.duration, actionData.getVector3(3)[0],
            actionData.getVector3(3)[1], actionData.getVector3(3)[2], actionData.coord) :
            Create(actionData.target, actionData.duration, actionData.getVector3(3)[0],
            actionData.getVector3(3)[1], actionData.getVector3(3)[2], actionData.coord);
    }
}
