/*
 * Tints an NGUI UIWidget's colour from a start colour to an end colour over a duration, through
 * startWithTarget and repeated update calls. The from-current mode is held in an explicit flag
 * rather than a sentinel value. The data-driven Create chooses the mode from the serialized
 * integers[0] flag.
 */
using System;
using UnityEngine;

public class CCNGUIColorTo : CCActionInterval
{
	protected UIWidget widgetTarget;
	protected Color fromColor;
	protected Color toColor;
	
	protected bool useCurrentFrom;

	protected CCNGUIColorTo(float duration, UIWidget widget, bool useCurrent, Color from, Color to)
	{
		this.initWithDuration(duration);
		
		this.widgetTarget = widget;
		this.fromColor = from;
		this.toColor = to;

		this.useCurrentFrom = useCurrent;
	}

	public static CCNGUIColorTo Create(float duration, UIWidget widget, Color to)
	{		
		// The target is also passed as the start colour. When a widget is present, startWithTarget
		// replaces it with the widget's colour.
		return new CCNGUIColorTo(duration, widget, true, to, to);
	}

	public static CCNGUIColorTo Create(float duration, UIWidget widget, Color from, Color to)
	{		
		return new CCNGUIColorTo(duration, widget, false, from, to);
	}
	
	public override void startWithTarget(GameObject pTarget)
	{
		base.startWithTarget(pTarget);

		if (widgetTarget != null)
		{
			if (useCurrentFrom)
			{
				fromColor = widgetTarget.color;
			}
			else
			{
				widgetTarget.color = fromColor;
			}
		}
	}
	
	public override void update(float time)
	{
		// Color.Lerp clamps time to 0..1 and blends all four channels, alpha included.
		Color color = Color.Lerp(fromColor, toColor, time);

		if (widgetTarget != null)
		{
			widgetTarget.color = color;
		}
	}

	public static CCNGUIColorTo Create(CCTask.Action actionData)
	{
		// 0 means start from the widget's current colour and use colors[1] only. getColor pads
		// missing slots with white, so unset colours are white.
		if (actionData.getInt(1)[0] == 0)
		{
			return CCNGUIColorTo.Create(actionData.duration,
			                             (UIWidget)actionData.getObject(1)[0], 
			                             actionData.getColor(2)[1]);
		}
		else
		{
			return CCNGUIColorTo.Create(actionData.duration,
			                             (UIWidget)actionData.getObject(1)[0], 
			                             actionData.getColor(2)[0], 
			                             actionData.getColor(2)[1]);
		}
	}
}
