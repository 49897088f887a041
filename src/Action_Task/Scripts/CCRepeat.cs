/*
 * Repeats a finite action either a fixed number of times or endlessly. CCRepeat maps its own 0 to
 * 1 progress onto passes of the inner action, finishing and restarting that action at each pass
 * boundary. CCRepeatForever skips the fraction and steps the inner action with raw time,
 * restarting it whenever it reports done.
 */
using System;
using UnityEngine;

public class CCRepeat : CCActionInterval
{
    protected CCFiniteTimeAction m_pInnerAction;
    protected int m_uTimes;
    protected int m_uTotal;

    protected CCRepeat(CCFiniteTimeAction action, int times)
    {
        // A count of 0 or less gives a total duration of 0.
        initWithDuration(action.duration * times);
        m_pInnerAction = action;
        m_uTimes = times;
    }

    public static CCRepeat Create(CCFiniteTimeAction action, int times)
    {
        return new CCRepeat(action, times);
    }

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        m_uTotal = 0;

        // With a count of 0, the inner action is never started, and both update and stop leave it
        // alone.
        if (m_uTimes > 0)
        {
            m_pInnerAction.startWithTarget(pTarget);
        }
    }

    public override void update(float time)
    {
        float now = time * m_uTimes;

        // Each finished pass gets update(1) and stop before the restart. With 3 passes at time
        // 0.5, now is 1.5: one pass completes, the second restarts and then receives update(0.5).
        // At time 1, every remaining pass is completed.
        while (m_uTotal < m_uTimes && (time >= 1.0f || m_uTotal + 1 <= now))
        {
            m_pInnerAction.update(1.0f);
            m_pInnerAction.stop();
            m_uTotal++;

            if (m_uTotal < m_uTimes)
            {
                m_pInnerAction.startWithTarget(m_pTarget);
            }
        }

        if (m_uTotal < m_uTimes)
        {
            m_pInnerAction.update(now - m_uTotal);
        }
    }

    public override void stop()
    {
        if (m_uTotal < m_uTimes)
        {
            m_pInnerAction.stop();
        }
    }

    public static CCRepeat Create(CCTask.Action actionData)
    {
        return Create((CCFiniteTimeAction)CCTask.Create(actionData.children[0]), actionData.getInt(1)[0]);
    }
}

public class CCRepeatForever : CCActionInterval
{
    protected CCActionInterval m_pInnerAction;

    protected CCRepeatForever(CCActionInterval action)
    {
        m_pInnerAction = action;
    }

    public static CCRepeatForever Create(CCActionInterval action)
    {
        return new CCRepeatForever(action);
    }

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        m_pInnerAction.startWithTarget(pTarget);
    }

    public override void step(float dt)
    {
        m_pInnerAction.step(dt);

        if (m_pInnerAction.isDone())
        {
            // Time past the inner end carries into the restarted run: inner duration 1, elapsed
            // 0.9 and dt 0.3 leave 0.2, which is stepped at once.
            float left = m_pInnerAction.elapsed - m_pInnerAction.duration;
            m_pInnerAction.stop();
            m_pInnerAction.startWithTarget(m_pTarget);

            if (left > 0.0f && m_pInnerAction.duration > 0.0f)
            {
                m_pInnerAction.step(left);
            }
        }
    }

    public override bool isDone()
    {
        return false;
    }

    public override void stop()
    {
        m_pInnerAction.stop();
    }

    public static CCRepeatForever Create(CCTask.Action actionData)
    {
        return Create((CCActionInterval)CCTask.Create(actionData.children[0]));
    }
}
