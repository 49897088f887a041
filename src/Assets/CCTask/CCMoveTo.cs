/*
 * Moves a GameObject in a straight line to an absolute position by reusing CCMoveBy's update. When
 * the action starts, the delta is set to the distance from the target's current position to the
 * destination in the chosen space.
 */
using UnityEngine;

public class CCMoveTo : CCMoveBy
{
    /// <summary>
    /// Destination as given, kept so each start recomputes the delta from the current position.
    /// </summary>
    protected Vector3 m_endPosition;
    
    protected CCMoveTo(GameObject target, float duration, Vector3 position, CCCoordinate coord) :
        base(target, duration, position, coord)
    {
        initWithDuration(duration);
        actualTarget = target;
        m_Coord = coord;
        m_endPosition = position;
    }
    
    public static CCMoveTo Create(float duration, Vector3 position, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCMoveTo.Create(null, duration, position, coord);
    }
    
    public static CCMoveTo Create(float duration, float positionX, float positionY, float positionZ, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCMoveTo.Create(null, duration, positionX, positionY, positionZ, coord);
    }
    
    public static CCMoveTo Create(GameObject target, float duration, Vector3 position, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCMoveTo(target, duration, position, coord);
    }
    
    public static CCMoveTo Create(GameObject target, float duration, float positionX, float positionY, float positionZ, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCMoveTo(target, duration, new Vector3(positionX, positionY, positionZ), coord);
    }
    
    public override void startWithTarget(GameObject pTarget)
    {
        // The base records the start and previous positions first, and the delta computed below
        // then drives the inherited update. Example: destination (3, 0, 0) from (1, 0, 0) gives
        // delta (2, 0, 0).
        base.startWithTarget(pTarget);
        GameObject m_target = (actualTarget == null) ? pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        switch (m_Coord)
        {
        case CCCoordinate.Local:
            m_positionDelta = m_endPosition - m_target.transform.localPosition;
            break;
        case CCCoordinate.World:
            m_positionDelta = m_endPosition - m_target.transform.position;
            break;
        case CCCoordinate.Transform:
            m_positionDelta = m_endPosition - m_target.transform.localPosition;
            break;
        }
    }

    /// <summary>
    /// The first int chooses the destination: 0 uses the first vector, otherwise the first
    /// GameObject's world or local position by coord, or zero when that object is null.
    /// </summary>
    public static new CCMoveTo Create(CCTask.Action actionData)
    {
        return Create(actionData.target, actionData.duration,
            actionData.getInt(1)[0] == 0 ? actionData.getVector3(1)[0] :
            actionData.getGameObject(1)[0] == null ? Vector3.zero :
            actionData.coord == CCCoordinate.World ? actionData.getGameObject(1)[0].transform.position :
            actionData.getGameObject(1)[0].transform.localPosition, actionData.coord);
    }
}
