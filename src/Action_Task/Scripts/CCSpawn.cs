/*
 * Runs finite actions side by side on one target, for as long as the longest of them. Each update
 * converts progress into elapsed time and gives every unfinished child its own fraction. A child
 * whose duration has passed gets update(1) and stop exactly once, which m_bDone tracks.
 */
using System;
using UnityEngine;

public class CCSpawn : CCActionInterval
{
    protected CCFiniteTimeAction[] m_pActions;
    protected bool[] m_bDone;

    protected CCSpawn(CCFiniteTimeAction[] actions)
    {
        m_pActions = Array.FindAll(actions, a => a != null);
        m_bDone = new bool[m_pActions.Length];
        float longest = 0.0f;

        for (int i = 0; i < m_pActions.Length; i++)
        {
            longest = Mathf.Max(longest, m_pActions[i].duration);
        }

        initWithDuration(longest);
    }

    public static CCSpawn Create(params CCFiniteTimeAction[] actions)
    {
        return new CCSpawn(actions);
    }

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);

        for (int i = 0; i < m_pActions.Length; i++)
        {
            m_bDone[i] = false;
            m_pActions[i].startWithTarget(pTarget);
        }
    }

    public override void update(float time)
    {
        float now = time * m_fDuration;

        for (int i = 0; i < m_pActions.Length; i++)
        {
            if (m_bDone[i])
            {
                continue;
            }

            // With durations 1 and 3, time 0.5 means now is 1.5: the first child finishes and the
            // second gets update(0.5). A zero-length child finishes on the first update.
            if (time < 1.0f && now < m_pActions[i].duration)
            {
                m_pActions[i].update(now / m_pActions[i].duration);
            }
            else
            {
                m_bDone[i] = true;
                m_pActions[i].update(1.0f);
                m_pActions[i].stop();
            }
        }
    }

    public override void stop()
    {
        for (int i = 0; i < m_pActions.Length; i++)
        {
            if (!m_bDone[i])
            {
                // Marking these children done keeps any later update from touching them.
                m_bDone[i] = true;
                m_pActions[i].stop();
            }
        }
    }

    public static CCSpawn Create(CCTask.Action actionData)
    {
        return Create(actionData.children.ConvertAll(child => (CCFiniteTimeAction)CCTask.Create(child)).ToArray());
    }
}
