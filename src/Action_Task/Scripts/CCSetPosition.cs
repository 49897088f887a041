/*
 * An instant action that, when updated, moves a GameObject to a fixed position, either in world
 * space or relative to its parent.
 */
using System;
using UnityEngine;

public class CCSetPosition : CCActionInstant
{
    protected GameObject actualTarget;
    protected CCCoordinate m_Coord;
    protected Vector3 m_position;

    public static CCSetPosition Create(GameObject target, Vector3 position, CCCoordinate coord)
    {
        CCSetPosition ret = new CCSetPosition();
        ret.actualTarget = target;
        ret.m_position = position;
        ret.m_Coord = coord;
        return ret;
    }

    public override void update(float time)
    {
        // The target falls back to the run target in the same way as in CCSetActive.
        GameObject m_target = (actualTarget == null) ? m_pTarget : actualTarget;

        if (m_target == null)
        {
            return;
        }

        // Only World writes the world position; Local and Transform both write localPosition.
        if (m_Coord == CCCoordinate.World)
        {
            m_target.transform.position = m_position;
        }
        else
        {
            m_target.transform.localPosition = m_position;
        }
    }

    public static CCSetPosition Create(CCTask.Action actionData)
    {
        return Create(actionData.target, actionData.getVector3(1)[0], actionData.coord);
    }
}
