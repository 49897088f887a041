/*
 * Runs finite actions one after another on the same target. Each child's start offset is the sum
 * of the durations before it. update turns overall progress into a time, then starts, advances and
 * finishes children until it reaches one still in progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CCSequence : CCActionInterval
{
    protected CCFiniteTimeAction[] m_pActions;
    protected float[] m_fStarts;
    protected int m_nCurrent;
    protected bool m_bCurrentDone;
    protected bool m_bStopped;

    protected CCSequence(CCFiniteTimeAction[] actions)
    {
        // Null entries are dropped, so every index refers to the filtered array.
        m_pActions = Array.FindAll(actions, a => a != null);
        m_fStarts = new float[m_pActions.Length];
        float total = 0.0f;

        for (int i = 0; i < m_pActions.Length; i++)
        {
            m_fStarts[i] = total;
            total += m_pActions[i].duration;
        }

        initWithDuration(total);
    }

    public static CCSequence Create(params CCFiniteTimeAction[] actions)
    {
        return new CCSequence(actions);
    }

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        // Index -1 marked done means the first child has not started yet.
        m_nCurrent = -1;
        m_bCurrentDone = true;
        m_bStopped = false;
    }

    public override void update(float time)
    {
        float now = time * m_fDuration;

        while (!m_bStopped)
        {
            if (m_bCurrentDone)
            {
                if (m_nCurrent + 1 >= m_pActions.Length || (time < 1.0f && now < m_fStarts[m_nCurrent + 1]))
                {
                    return;
                }

                m_nCurrent++;
                m_bCurrentDone = false;
                m_pActions[m_nCurrent].startWithTarget(m_pTarget);
            }

            CCFiniteTimeAction action = m_pActions[m_nCurrent];
            // Durations 1, 0 and 2 give starts 0, 1 and 1 over a total of 3. At time 0.4, now is
            // 1.2: the first child finishes, the zero-length second child starts and finishes in
            // the same pass, and the third gets update(0.1).
            float local = now - m_fStarts[m_nCurrent];

            if (time < 1.0f && local < action.duration)
            {
                action.update(local / action.duration);
                return;
            }

            m_bCurrentDone = true;
            action.update(1.0f);
            action.stop();
        }
    }

    public override bool isDone()
    {
        return m_bStopped || base.isDone();
    }

    public override void stop()
    {
        // Only a child that has started and not finished is stopped, and after this, update does
        // nothing.
        if (!m_bStopped && !m_bCurrentDone && m_nCurrent >= 0)
        {
            m_pActions[m_nCurrent].stop();
        }

        m_bStopped = true;
    }

    public static CCSequence Create(CCTask.Action actionData)
    {
        return Create(actionData.children.ConvertAll(child => (CCFiniteTimeAction)CCTask.Create(child)).ToArray());
    }
}
