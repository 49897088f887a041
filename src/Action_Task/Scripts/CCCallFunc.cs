/*
 * An instant action that makes one call when updated. The call is a parameterless delegate, a
 * delegate with a stored parameter, or a Unity SendMessage by method name, and the factory used
 * decides which of these is set.
 */
using System;
using UnityEngine;

public class CCCallFunc : CCActionInstant
{
    public delegate void CallbackWithoutParam();
    public delegate void CallbackWithParam(object param);

    protected GameObject m_pCallTarget;
    protected string m_sMethod;
    protected object m_pParam;
    protected CallbackWithoutParam m_pCallback;
    protected CallbackWithParam m_pCallbackWithParam;

    public static CCCallFunc Create(GameObject target, string method)
    {
        return Create(target, method, null);
    }

    public static CCCallFunc Create(GameObject target, string method, object param)
    {
        CCCallFunc ret = new CCCallFunc();
        ret.m_pCallTarget = target;
        ret.m_sMethod = method;
        ret.m_pParam = param;
        return ret;
    }

    public static CCCallFunc Create(CallbackWithoutParam callback)
    {
        CCCallFunc ret = new CCCallFunc();
        ret.m_pCallback = callback;
        return ret;
    }

    public static CCCallFunc Create(CallbackWithParam callback, object param)
    {
        CCCallFunc ret = new CCCallFunc();
        ret.m_pCallbackWithParam = callback;
        ret.m_pParam = param;
        return ret;
    }

    public override void update(float time)
    {
        // The three are checked in this order, although each factory sets only one of them.
        if (m_pCallback != null)
        {
            m_pCallback();
        }
        else if (m_pCallbackWithParam != null)
        {
            m_pCallbackWithParam(m_pParam);
        }
        else if (!string.IsNullOrEmpty(m_sMethod))
        {
            // Without a call target, the message goes to the object the action runs on; if both
            // are null, nothing happens.
            GameObject receiver = (m_pCallTarget == null) ? m_pTarget : m_pCallTarget;

            if (receiver != null)
            {
                // DontRequireReceiver raises no error when no component has the method, and the
                // parameter may be null.
                receiver.SendMessage(m_sMethod, m_pParam, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public static CCCallFunc Create(CCTask.Action actionData)
    {
        return Create(actionData.target, actionData.getString(1)[0]);
    }
}
