/*
 * Interpolates a number between two bounds over a duration and reports each value either by
 * SendMessage to a GameObject or to a delegate. With the double overloads, every update reports
 * the current value. With the long overloads, each whole number passed is reported in order, so no
 * integer is skipped when a frame covers several. startWithTarget must run before update, because
 * it computes the delta and the first integer to report.
 */
using System;
using UnityEngine;

public class CCActionTween : CCActionInterval
{
	/// <summary>
	/// When set, the target and the method name in m_tweenUpdate take precedence over both
	/// delegates in notify.
	/// </summary>
	protected GameObject m_tweenTarget;
    protected string m_tweenUpdate;
	protected object m_parameter;

	protected double m_dFrom;
	protected double m_dTo;
	protected bool m_bInteger;
	protected double m_dDelta;
	/// <summary>
	/// The next integer to report in integer mode. It starts at the truncated from value and moves
	/// one step past each value reported.
	/// </summary>
	protected long m_longValueStamp;

	protected CCActionTween(float duration, double from, double to, bool isInteger)
	{
		this.initWithDuration(duration);

		// Every overload leaves exactly one reporting route set, and notify checks them in a fixed
		// order.
		m_tweenWithoutParam = null;
		m_tweenWithParam = null;
		m_tweenTarget = null;
		m_tweenUpdate = null;
		m_parameter = null;
		m_dFrom = from;
		m_dTo = to;
		m_bInteger = isInteger;
	}

	public static CCActionTween Create(float duration, GameObject target, string update, double from, double to)
	{
		CCActionTween tween = new CCActionTween(duration, from, to, false);
		tween.m_tweenTarget = target;
		tween.m_tweenUpdate = update;
		tween.m_parameter = null;
		return tween;
	}

	public static CCActionTween Create(float duration, GameObject target, string update, long from, long to)
	{
		CCActionTween tween = new CCActionTween(duration, from, to, true);
		tween.m_tweenTarget = target;
		tween.m_tweenUpdate = update;
		tween.m_parameter = null;
		return tween;
	}
	
	public static CCActionTween Create(float duration, GameObject target, string update, object parameter, double from, double to)
	{
		CCActionTween tween = new CCActionTween(duration, from, to, false);
		tween.m_tweenTarget = target;
        tween.m_tweenUpdate = update;
        tween.m_parameter = parameter;
		return tween;
	}

	public static CCActionTween Create(float duration, GameObject target, string update, object parameter, long from, long to)
	{
		CCActionTween tween = new CCActionTween(duration, from, to, true);
		tween.m_tweenTarget = target;
        tween.m_tweenUpdate = update;
        tween.m_parameter = parameter;
		return tween;
	}

	protected event TweenWithoutParam m_tweenWithoutParam;
	protected event TweenWithParam m_tweenWithParam;

	public static CCActionTween Create(float duration, TweenWithoutParam tweenUpdate, double from, double to)
	{
		CCActionTween tween = new CCActionTween(duration, from, to, false);
		tween.m_tweenWithoutParam = tweenUpdate;
		return tween;
	}

	public static CCActionTween Create(float duration, TweenWithoutParam tweenUpdate, long from, long to)
	{
		CCActionTween tween = new CCActionTween(duration, from, to, true);
		tween.m_tweenWithoutParam = tweenUpdate;
		return tween;
	}
	
	public static CCActionTween Create(float duration, TweenWithParam tweenUpdate, object parameter, double from, double to)
	{
		CCActionTween tween = new CCActionTween(duration, from, to, false);
		tween.m_tweenWithParam = tweenUpdate;
        tween.m_parameter = parameter;
		return tween;
	}

	public static CCActionTween Create(float duration, TweenWithParam tweenUpdate, object parameter, long from, long to)
	{
		CCActionTween tween = new CCActionTween(duration, from, to, true);
		tween.m_tweenWithParam = tweenUpdate;
        tween.m_parameter = parameter;
		return tween;
	}
	
	public delegate void TweenWithoutParam(double value);
	public delegate void TweenWithParam(double value, object parameter);

	public override void startWithTarget(GameObject pTarget)
	{
		base.startWithTarget(pTarget);
		// The delta is taken here rather than in the constructor; it and the stamp are recomputed
		// whenever the action is started.
		m_dDelta = m_dTo - m_dFrom;
		m_longValueStamp = (long)m_dFrom;
	}
	
	public override void update(float dt)
	{
		// This gives from at time 0 and to at time 1. For example, from 10 to 20 at time 0.25
		// gives 20 - 10 * 0.75 = 12.5.
		double value = m_dTo - m_dDelta * (1.0f - dt);

		if (m_bInteger)
		{
			long longValue = (long)value;

			// For example, going from 0 to 3, an update at time 0.5 gives 1.5, so it reports 0 and
			// 1 and leaves the stamp at 2; time 1 then reports 2 and 3. A descending tween mirrors
			// this with the stamp counting down.
			if (m_dFrom <= m_dTo)
			{
				while (m_longValueStamp <= longValue)
				{
					this.notify(m_longValueStamp);
					m_longValueStamp++;
				}
			}
			else
			{
				while (m_longValueStamp >= longValue)
				{
					this.notify(m_longValueStamp);
					m_longValueStamp--;
				}
			}
		}
		else
		{
			this.notify(value);
		}
	}
	
	private void notify(double value)
	{
		if (m_tweenTarget != null)
		{
			if (m_parameter == null)
			{
				// The value goes as the single message argument. DontRequireReceiver suppresses
				// the error when no component has the method.
				m_tweenTarget.SendMessage(m_tweenUpdate, value, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				// The value and the parameter travel together in one object array, which the
				// receiving method gets as its single argument.
				m_tweenTarget.SendMessage(m_tweenUpdate, new object[] { value, m_parameter }, SendMessageOptions.DontRequireReceiver);
			}
		}
		else if (m_tweenWithoutParam != null)
		{
			m_tweenWithoutParam(value);
		}
		else if (m_tweenWithParam != null)
		{
			m_tweenWithParam(value, m_parameter);
		}
	}

	/// <summary>
	/// Sends the message named in strings[0] to actionData.target, with bounds from floats[0] and
	/// floats[1]. Because floats don't convert implicitly to long, the double overload is chosen,
	/// so data-built tweens always report fractional values.
	/// </summary>
	public static CCActionTween Create(CCTask.Action actionData) {
		return CCActionTween.Create(actionData.duration, actionData.target, 
                                    actionData.getString(1)[0],
		                            actionData.getFloat(2)[0], 
                                    actionData.getFloat(2)[1]);
	}
}
