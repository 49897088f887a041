/*
 * Moves a GameObject by a fixed offset over the action's duration while adding a number of
 * parabolic hops on the y axis. startWithTarget records the start position in the chosen
 * coordinate space. update moves x and z linearly with time, adds a hop arc to the linear y, and
 * writes start plus offset back to the target. Movement made by other code between updates is
 * folded into the start position so it is kept.
 */
using System;
using UnityEngine;

public class CCJumpBy : CCActionInterval
{
    protected GameObject actualTarget;
    protected CCCoordinate m_Coord;
    
    protected Vector3 m_startPosition;
    protected Vector3 m_delta;
    /// <summary>
    /// Peak height of each hop above the straight path.
    /// </summary>
    protected float m_height;
    protected int m_nJumps;
    
    protected Vector3 m_previousPos;
    
    protected CCJumpBy(GameObject target, float duration, UnityEngine.Vector3 deltaPosition, float height, int jumps, CCCoordinate coord)
    {
        initWithDuration(duration);
        this.actualTarget = target;
        this.m_Coord = coord;
        this.m_delta = deltaPosition;
        this.m_height = height;
        this.m_nJumps = jumps;
    }
    
    public static CCJumpBy Create(float duration, UnityEngine.Vector3 deltaPosition, float height, int jumps, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCJumpBy.Create(null, duration, deltaPosition, height, jumps, coord);
    }
    
    public static CCJumpBy Create(GameObject target, float duration, UnityEngine.Vector3 deltaPosition, float height, int jumps, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCJumpBy(target, duration, deltaPosition, height, jumps, coord);
    }
    
    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        GameObject m_target = (actualTarget == null) ? pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        switch (m_Coord)
        {
            case CCCoordinate.Local:
                m_previousPos = m_startPosition = m_target.transform.localPosition;
                break;
            case CCCoordinate.World:
                m_previousPos = m_startPosition = m_target.transform.position;
                break;
            case CCCoordinate.Transform:
                m_previousPos = m_startPosition = m_target.transform.localPosition;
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

        // frac is the progress inside the current hop. Example: 2 jumps at time 0.25 gives frac
        // 0.5 and an arc of exactly m_height; at 0.5 and 1.0 frac is 0, so the target touches the
        // straight path between hops and ends at m_delta. Zero jumps gives no arc.
        float frac = (time * m_nJumps) % 1.0f;
        float y = m_height * 4f * frac * (1 - frac);
        y += m_delta.y * time;
        
        float x = m_delta.x * time;
        float z = m_delta.z * time;

        Vector3 temp = Vector3.zero;
        
        switch (m_Coord)
        {
            case CCCoordinate.Local:
                temp = m_target.transform.localPosition;
                break;
            case CCCoordinate.World:
                temp = m_target.transform.position;
                break;
            case CCCoordinate.Transform:
                temp = m_target.transform.localPosition;
                break;
        }

        // Shift the start by any movement made since the last write, so other motion adds to this
        // one.
        Vector3 diff = temp - m_previousPos;
        m_startPosition = diff + m_startPosition;
        
        Vector3 newPos = new Vector3(x, y, z);
        
        switch (m_Coord)
        {
            case CCCoordinate.Local:
                m_target.transform.localPosition = (m_startPosition + newPos);
                m_previousPos = m_target.transform.localPosition;
                break;
            case CCCoordinate.World:
                m_target.transform.position = (m_startPosition + newPos);
                m_previousPos = m_target.transform.position;
                break;
            // The offset is applied along the target's own axes, so the hops follow its rotation.
            case CCCoordinate.Transform:
                m_target.transform.localPosition = m_startPosition;
                m_target.transform.Translate(newPos);
                m_previousPos = m_target.transform.localPosition;
                break;
        }
    }

    /// <summary>
    /// Reads the delta from the first vector, the height from the first float and the jump count
    /// from the first int.
    /// </summary>
    public static CCJumpBy Create(CCTask.Action actionData)
    {
        return Create(actionData.target, actionData.duration, actionData.getVector3(1)[0], actionData.getFloat(1)[0], actionData.getInt(2)[0], actionData.coord);
    }
}
