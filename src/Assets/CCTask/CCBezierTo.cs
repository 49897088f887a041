/*
 * Moves a GameObject along a cubic Bezier curve to an absolute end point, reusing CCBezierBy's
 * per-frame update. The constructor keeps the absolute config. After the base records the start
 * position, startWithTarget rewrites the working config as offsets from that start, so the
 * inherited update can evaluate it unchanged. In lerp mode the control points become per-axis
 * fractions of the new relative end instead.
 */
using System;
using UnityEngine;

public class CCBezierTo : CCBezierBy
{
    /// <summary>
    /// Absolute end and control points (or lerp factors) as given, kept so each start can recompute
    /// offsets from a fresh start position.
    /// </summary>
    protected ccBezierConfig m_sToConfig;
    
    protected CCBezierTo(GameObject target, float duration, ccBezierConfig config, bool isLerp, CCCoordinate coord)
        : base(target, duration, config, isLerp, coord)
    {
        m_Coord = coord;
        m_sToConfig = config;
    }
    
    public new static CCBezierTo Create(float duration, Vector3 end, Vector3 control_1, Vector3 control_2, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCBezierTo.Create(null, duration, end, control_1, control_2, coord);
    }
    
    public new static CCBezierTo Create(float duration, ccBezierConfig config, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCBezierTo.Create(null, duration, config, coord);
    }
    
    public new static CCBezierTo CreateLerp(float duration, Vector3 end, Vector3 control_1, Vector3 control_2, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCBezierTo.CreateLerp(null, duration, end, control_1, control_2, coord);
    }
    
    public new static CCBezierTo CreateLerp(float duration, ccBezierConfig config, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCBezierTo.CreateLerp(null, duration, config, coord);
    }
    
    public new static CCBezierTo Create(GameObject target, float duration, Vector3 end, Vector3 control_1, Vector3 control_2, CCCoordinate coord = CCCoordinate.Local)
    {
        ccBezierConfig config;
        config.endPoint = end;
        config.controlPoint_1 = control_1;
        config.controlPoint_2 = control_2;
        return new CCBezierTo(target, duration, config, false, coord);
    }
    
    public new static CCBezierTo Create(GameObject target, float duration, ccBezierConfig config, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCBezierTo(target, duration, config, false, coord);
    }
    
    public new static CCBezierTo CreateLerp(GameObject target, float duration, Vector3 end, Vector3 control_1, Vector3 control_2, CCCoordinate coord = CCCoordinate.Local)
    {
        ccBezierConfig config;
        config.endPoint = end;
        config.controlPoint_1 = control_1;
        config.controlPoint_2 = control_2;
        return new CCBezierTo(target, duration, config, true, coord);
    }
    
    public new static CCBezierTo CreateLerp(GameObject target, float duration, ccBezierConfig config, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCBezierTo(target, duration, config, true, coord);
    }
    
    public override void startWithTarget(GameObject pTarget)
    {
        // Must run first because it sets m_startPosition, which the subtractions below need; the
        // lerp scaling done in the base is overwritten here.
        base.startWithTarget(pTarget);
        // Example: end (10, 5, 0) from start (2, 1, 0) gives offset (8, 4, 0), and a lerp factor
        // (0.5, 0.5, 0.5) then gives control point (4, 2, 0).
        this.m_sConfig.endPoint = m_sToConfig.endPoint - m_startPosition;
        this.m_sConfig.controlPoint_1 = m_bLerp ? Vector3.Scale(m_sConfig.endPoint, m_sToConfig.controlPoint_1) : m_sToConfig.controlPoint_1 - m_startPosition;
        this.m_sConfig.controlPoint_2 = m_bLerp ? Vector3.Scale(m_sConfig.endPoint, m_sToConfig.controlPoint_2) : m_sToConfig.controlPoint_2 - m_startPosition;
    }

    /// <summary>
    /// The first int chooses the end: 0 uses the first vector, and any other value uses the first
    /// GameObject's world or local position according to coord, or zero when that object is null.
    /// Control points always come from the second and third vectors, and the first bool picks lerp
    /// mode.
    /// </summary>
    public new static CCBezierTo Create(CCTask.Action actionData)
    {
        return actionData.getBool(1)[0] ? CreateLerp(actionData.target, actionData.duration,
            actionData.getInt(1)[0] == 0 ? actionData.getVector3(3)[0] :
            actionData.getGameObject(1)[0] == null ? Vector3.zero :
            actionData.coord == CCCoordinate.World ? actionData.getGameObject(1)[0].transform.position :
            actionData.getGameObject(1)[0].transform.localPosition, actionData.getVector3(3)[1], 
            actionData.getVector3(3)[2], actionData.coord) :
            Create(actionData.target, actionData.duration,
            actionData.getInt(1)[0] == 0 ? actionData.getVector3(3)[0] :
            actionData.getGameObject(1)[0] == null ? Vector3.zero :
            actionData.coord == CCCoordinate.World ? actionData.getGameObject(1)[0].transform.position :
            actionData.getGameObject(1)[0].transform.localPosition, actionData.getVector3(3)[1],
            actionData.getVector3(3)[2], actionData.coord);
    }
}
