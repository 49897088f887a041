/*
 * Fades an NGUI UIWidget's alpha from a start value to an end value over a duration. The action
 * system calls startWithTarget once and then update with normalized time. A start of -1 means the
 * widget's alpha at start time is used, and the data-driven Create reads these options from a
 * serialized CCTask.Action.
 */
using System;
using UnityEngine;

public class CCNGUIAlphaTo : CCActionInterval
{
	protected UIWidget widgetTarget;
	protected float fromAlpha;
	protected float toAlpha;
	
	protected bool useCurrentFrom;
	
	protected CCNGUIAlphaTo(float duration, UIWidget widget, float from, float to)
	{
		this.initWithDuration(duration);
		
		this.widgetTarget = widget;
		this.fromAlpha = from;
		this.toAlpha = to;
		
		// -1 is a sentinel, so a caller that explicitly fades from -1 gets the widget's current
		// alpha instead.
		this.useCurrentFrom = from == -1;
	}
	
	public static CCNGUIAlphaTo Create(float duration, UIWidget widget, float to)
	{		
		return new CCNGUIAlphaTo(duration, widget, -1, to);
	}
	
	public static CCNGUIAlphaTo Create(float duration, UIWidget widget, float from, float to)
	{		
		return new CCNGUIAlphaTo(duration, widget, from, to);
	}
	
	public override void startWithTarget(GameObject pTarget)
	{
		base.startWithTarget(pTarget);
		
		if (widgetTarget != null)
		{
			if (useCurrentFrom)
			{
				fromAlpha = widgetTarget.alpha;
			}
			else
			{
				widgetTarget.alpha = fromAlpha;
			}
		}
	}
	
	public override void update(float time)
	{
		// Mathf.Lerp clamps time to 0..1; fading 0.2 to 1 at time 0.5 gives 0.6.
		float alpha = Mathf.Lerp(fromAlpha, toAlpha, time);
		
		if (widgetTarget != null)
		{
			widgetTarget.alpha = alpha;
		}
	}

	public static CCNGUIAlphaTo Create(CCTask.Action actionData)
	{
		// An integers[0] of 0 selects from-current and uses only floats[1]. These reads also
		// resize the stored arrays to the requested lengths.
		if (actionData.getInt(1)[0] == 0)
		{
			return CCNGUIAlphaTo.Create(actionData.duration,
			                             (UIWidget)actionData.getObject(1)[0], 
			                             actionData.getFloat(2)[1]);
		}
		else
		{
			return CCNGUIAlphaTo.Create(actionData.duration,
			                             (UIWidget)actionData.getObject(1)[0], 
			                             actionData.getFloat(2)[0], 
			                             actionData.getFloat(2)[1]);
		}
	}
}
