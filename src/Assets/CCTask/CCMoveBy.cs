/*
 * Moves a GameObject in a straight line by a fixed offset over the action's duration.
 * startWithTarget records where the target is in the chosen space. Each update writes start plus
 * delta scaled by time, so time 0 leaves the target at the start and time 1 puts it at start plus
 * delta. Before writing, update adds any movement made to the target since its last write to the
 * start position, so other motion on the same target is kept rather than overwritten.
 */
using System;
using UnityEngine;

public class CCMoveBy : CCActionInterval
{
    protected GameObject actualTarget;
    protected CCCoordinate m_Coord;
    
    /// <summary>
    /// Whole offset covered over the action; subclasses may replace it in startWithTarget.
    /// </summary>
    protected Vector3 m_positionDelta;
    protected Vector3 m_startPosition;
    /// <summary>
    /// Position last written by update, compared with the current one to detect outside movement.
    /// </summary>
    protected Vector3 m_previousPosition;
    
    protected CCMoveBy(GameObject actualTarget, float duration, Vector3 deltaPosition, CCCoordinate coord)
    {
        initWithDuration(duration);
        this.actualTarget = actualTarget;
        
        this.m_Coord = coord;
        this.m_positionDelta = deltaPosition;
    }
    
    public static CCMoveBy Create(float duration, Vector3 deltaPosition, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCMoveBy.Create(null, duration, deltaPosition, coord);
    }
    
    public static CCMoveBy Create( float duration,float deltaPositionX,float deltaPositionY ,float deltaPositionZ, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCMoveBy.Create(null, duration, deltaPositionX, deltaPositionY, deltaPositionZ, coord);
    }
    
    public static CCMoveBy Create(GameObject target, float duration, Vector3 deltaPosition, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCMoveBy(target, duration, deltaPosition, coord);
    }
    
    public static CCMoveBy Create( GameObject target, float duration,float deltaPositionX,float deltaPositionY ,float deltaPositionZ, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCMoveBy(target, duration, new Vector3(deltaPositionX, deltaPositionY, deltaPositionZ), coord);
    }
    
    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        // A target given at construction takes precedence over the one passed here.
        GameObject m_target = (actualTarget == null) ? pTarget : actualTarget;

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
            case CCCoordinate.Transform:
                m_previousPosition = m_startPosition = m_target.transform.localPosition;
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

        Vector3 tempPosition = Vector3.zero;

        switch (m_Coord)
        {
            case CCCoordinate.Local:
                tempPosition = m_target.transform.localPosition;
                break;
            case CCCoordinate.World:
                tempPosition = m_target.transform.position;
                break;
            case CCCoordinate.Transform:
                tempPosition = m_target.transform.localPosition;
                break;
        }

        // Example: start (0,0,0), last write (1,0,0), but another script moved the target to
        // (1,2,0). The start becomes (0,2,0), and with delta (4,0,0) at time 0.5 the target goes
        // to (2,2,0).
        Vector3 diff = tempPosition - m_previousPosition;
        m_startPosition = m_startPosition + diff;
        Vector3 newPos = m_positionDelta * time;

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
            // Resets to the start, then moves the offset along the target's own axes, so the path
            // turns with the target's rotation.
            case CCCoordinate.Transform:
                m_target.transform.localPosition = m_startPosition;
                m_target.transform.Translate(newPos);
                m_previousPosition = m_target.transform.localPosition;
                break;
        }
    }

    /// <summary>
    /// Reads the delta from the first vector of the task data.
    /// </summary>
    public static CCMoveBy Create(CCTask.Action actionData)
    {
        return Create(actionData.target, actionData.duration, actionData.getVector3(1)[0], actionData.coord);
    }
}
