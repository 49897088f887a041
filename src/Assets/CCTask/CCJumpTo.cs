/*
 * Jumps a GameObject to an absolute position by reusing CCJumpBy's hop motion, turning the
 * destination into an offset from the position recorded when the action starts.
 */
using System;
using UnityEngine;

public class CCJumpTo : CCJumpBy
{
    protected Vector3 m_dest;
    
    protected CCJumpTo(GameObject target, float duration, UnityEngine.Vector3 position, float height, int jumps, CCCoordinate coord)
        : base(target, duration, position, height, jumps, coord)
    {
        this.m_dest = position;
    }

    public static CCJumpTo Create(float duration, Vector3 position, float height, int jumps, CCCoordinate coord = CCCoordinate.Local)
    {
        return CCJumpTo.Create(null, duration, position, height, jumps, coord);
    }
    
    public static CCJumpTo Create(GameObject target, float duration, Vector3 position, float height, int jumps, CCCoordinate coord = CCCoordinate.Local)
    {
        return new CCJumpTo(target, duration, position, height, jumps, coord);
    }
    
    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        // Runs after the base has set m_startPosition. Example: destination (5, 0, 0) from (1, 0,
        // 0) gives delta (4, 0, 0).
        m_delta = m_dest - m_startPosition;
    }

    /// <summary>
    /// The second int chooses the destination: 0 uses the first vector, otherwise the first
    /// GameObject's world or local position by coord, or zero when it is null. The first int is the
    /// jump count.
    /// </summary>
    public static new CCJumpTo Create(CCTask.Action actionData)
    {
        return Create(actionData.target, actionData.duration,
            actionData.getInt(2)[1] == 0 ? actionData.getVector3(1)[0] :
            actionData.getGameObject(1)[0] == null ? Vector3.zero :
            actionData.coord == CCCoordinate.World ? actionData.getGameObject(1)[0].transform.position :
            actionData.getGameObject(1)[0].transform.localPosition, actionData.getFloat(1)[0], 
            actionData.getInt(2)[0], actionData.coord);
    }
}
