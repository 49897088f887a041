/*
 * An instant action that activates or deactivates a GameObject when updated.
 */
using System;
using UnityEngine;

public class CCSetActive : CCActionInstant
{
    protected GameObject actualTarget;
    protected bool m_bActive;

    public static CCSetActive Create(GameObject target, bool active)
    {
        CCSetActive ret = new CCSetActive();
        ret.actualTarget = target;
        ret.m_bActive = active;
        return ret;
    }

    public override void update(float time)
    {
        // The object given at creation is used first; otherwise the run target is used, and with
        // neither, nothing changes.
        GameObject m_target = (actualTarget == null) ? m_pTarget : actualTarget;

        if (m_target != null)
        {
            m_target.SetActive(m_bActive);
        }
    }

    public static CCSetActive Create(CCTask.Action actionData)
    {
        return Create(actionData.target, actionData.getBool(1)[0]);
    }
}
